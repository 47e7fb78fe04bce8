/*
 * Describes an Apple Pay service: whether the device can make payments, and authorizing a payment
 * for a payer's bills with the order result reported through a callback.
 */
using System;
using System.Collections.Generic;
using Bririvo.Acquiring.Shared.Data.Model;

namespace Bririvo.Security
{
    public interface IApplePay
    {
        bool CanMakePayments();
        bool AuthorizePayment(decimal amount, string payer, string email, 
            int? bririvoGroupId, List<Guid> bririvoBills, long bririvoBillsAmount, Action<CompleteOrderResult> onCompleted);
    }
}
