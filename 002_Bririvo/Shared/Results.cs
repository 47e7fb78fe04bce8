// Shared models of the clinic's Web API (call results), used by the app and by the clinic server replacement.
using System;
using System.Collections.Generic;

namespace Bririvo.WebApi.Shared.Data.Model
{
    /// <summary>
    /// Embedded in the SMS, code-verification and password results below. IsSuccess is the flag to
    /// test, and ErrorCode and ErrorMessage may be null.
    /// </summary>
    public class MethodResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class VCodeSendSmsResult
    {
        public MethodResult MethodResult { get; set; }
        public Guid SessionId { get; set; }
    }

    public class VCodeVerifyResult
    {
        public MethodResult MethodResult { get; set; }
        public string EncUid { get; set; }
    }

    public class PatientVerifyPasswordResult
    {
        public MethodResult MethodResult { get; set; }
        public string EncUid { get; set; }
    }

    /// <summary>
    /// Init is 0 and so the value of an unset State. BookingApi answers Code while an SMS code is
    /// awaited, ChangeSchedule when a chosen time is taken, Complete on acceptance, Ok with errors
    /// for a rejected form, and Init when the request is not found.
    /// </summary>
    public enum ConsultationState
    {
        Init,
        Ok,
        Code,
        ChangeSchedule,
        Complete
    }

    public class ConsultationResult
    {
        public Guid? ConsultationUid { get; set; }
        public ConsultationState State { get; set; }
        public List<string> Errors { get; set; }
        public string Message { get; set; }
    }
}
