// Shared models of the clinic's Web API (patient records), used by the app and by the clinic server replacement.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bririvo.WebApi.Shared.Data.Model
{
    /// <summary>
    /// The common name and value pair that consultations and studies attach in their Params lists;
    /// both parts are free text.
    /// </summary>
    public class PatientParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PatientConsultation
    {
        public string Name { get; set; }
        public string Specialization { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Nullable, so null means no doctor id was sent. Params, like every list in this file, has
        /// no initializer and stays null unless set.
        /// </summary>
        public Guid? DoctorUid { get; set; }
        public string Hospitalization { get; set; }
        public List<PatientParam> Params { get; set; }
    }

    public class PatientEmployeeSchedule
    {
        public Guid Id { get; set; }
        public int EmployeeId { get; set; }
        public string FullName { get; set; }
        public string Position { get; set; }
        public DateTime Date { get; set; }
    }

    public class PatientDiagnosticSchedule
    {
        public Guid Id { get; set; }
        public int DiagnosticId { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// The endoscopy, functional and ray study classes share one shape but are separate types, so a
    /// change to one does not carry over to the others.
    /// </summary>
    public class PatientEndoscopyStudy
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public DateTime Date { get; set; }
        public Guid? DoctorUid { get; set; }
        public string DeviceName { get; set; }
        public List<PatientParam> Params { get; set; }
    }

    public class PatientFuncStudy
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public DateTime Date { get; set; }
        public Guid? DoctorUid { get; set; }
        public string DeviceName { get; set; }
        public List<PatientParam> Params { get; set; }
    }

    public class PatientRayStudy
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public DateTime Date { get; set; }
        public Guid? DoctorUid { get; set; }
        public string DeviceName { get; set; }
        public List<PatientParam> Params { get; set; }
    }

    public class PatientHistologyStudy
    {
        public string ObjectName { get; set; }
        /// <summary>
        /// Date and TakeDate are non-nullable and hold DateTime.MinValue when never set, while
        /// EndDate is nullable and stays null until set.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime TakeDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int Fragments { get; set; }
        public List<PatientParam> Params { get; set; }
    }

    public class PatientLabAnalyse
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public List<PatientLabAnalyseResult> Results { get; set; }
    }

    public class PatientLabAnalyseResult
    {
        public string GroupName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Value, NormMin and NormMax are strings, so a result may be non-numeric text and any
        /// range check must parse them first.
        /// </summary>
        public string Value { get; set; }
        public string Unit { get; set; }
        public string NormMin { get; set; }
        public string NormMax { get; set; }
        public decimal PathologyIndex { get; set; }
    }

    public class PatientPrescription
    {
        public string TypeName { get; set; }
        public DateTime Date { get; set; }
        public bool IsCito { get; set; }
        public Guid? DoctorUid { get; set; }
        public List<PatientPrescriptionTitle> Titles { get; set; }
    }

    public class PatientPrescriptionTitle
    {
        public string Name { get; set; }
        public List<PatientPrescriptionService> Services { get; set; }
    }

    public class PatientPrescriptionService
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable here, unlike PatientOrderService.Price, so a service may come with no price at
        /// all.
        /// </summary>
        public decimal? Price { get; set; }
        public Guid? SpecializationId { get; set; }
    }

    public class PatientContract
    {
        /// <summary>
        /// AcquiringState.MarkPaid raises Balance on a card top-up only when Type equals "DEPOSIT"
        /// exactly, case included.
        /// </summary>
        public string Type { get; set; }
        public decimal Balance { get; set; }
        public bool IsReadyForPay { get; set; }
    }

    public class PatientPayment
    {
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Balance { get; set; }
        public string Patient { get; set; }
        public string Doctor { get; set; }
        public string ServiceCode { get; set; }
        /// <summary>
        /// Quantity is decimal here but int in PatientOrderService.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal? Price { get; set; }
    }

    public class PatientAcquiring
    {
        public enum PatientAcquiringState
        {
            /// <summary>
            /// New is the first member and so has the value 0, which is what an unset or default
            /// State reads as.
            /// </summary>
            New,
            Processing,
            Completed,
            Ok,
            Rejected
        }

        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public PatientAcquiringState State { get; set; }
        public string StateText { get; set; }
        public string ReceiptUrl { get; set; }
    }

    public class PatientOrder
    {
        /// <summary>
        /// AcquiringState.MarkPaid removes every order whose Uid is among the paid bills.
        /// </summary>
        public Guid Uid { get; set; }
        public int GroupId { get; set; }
        public DateTime Date { get; set; }
        public bool IsInPayProgress { get; set; }
        public List<PatientOrderService> Services { get; set; }

        /// <summary>
        /// Adds Price times Quantity over Services, and each product is decimal because the int
        /// Quantity widens. An empty list gives 0, and a null list makes Sum throw. For example,
        /// 1500.50 × 2 plus 300 × 1 gives 3301.00.
        /// </summary>
        public decimal GetSum()
        {
            return this.Services.Sum(o => o.Price * o.Quantity);
        }
    }

    public class PatientOrderService
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
    }
}
