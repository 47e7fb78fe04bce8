// Shared models of the clinic's acquiring (online payment) API, used by the app and by the clinic server replacement.
namespace Bririvo.Acquiring.Shared.Data.Model
{
    public class CreateOrderResult
    {
        public string FormUrl { get; set; }
    }

    public class CompleteOrderResult
    {
        public long Amount { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class OrderState
    {
        public long Amount { get; set; }
        public string ErrorMessage { get; set; }
    }
}
