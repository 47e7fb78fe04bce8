// Stands in for the clinic's card acquiring (/Acquiring/*) and the bank's payment page. An order stays unpaid
// until a test calls AcquiringState.MarkPaid in-process; no HTTP call marks an order paid.
using System.Net;
using Bririvo.Acquiring.Shared.Data.Model;
using Bririvo.WebApi.Shared.Data.Model;

namespace ClinicServer
{
    public class AcquiringOrder
    {
        public Guid Id { get; set; }
        public PatientRow Patient { get; set; }
        /// <summary>Kopecks.</summary>
        public long Amount { get; set; }
        public int? GroupId { get; set; }
        public List<Guid> Bills { get; set; } = new();
        public long BillsAmount { get; set; }
        public string ReturnUrl { get; set; }
        /// <summary>This server's address as the app called it.</summary>
        public string BaseUrl { get; set; }
        public string Payer { get; set; }
        public string Email { get; set; }
        public bool IsPaid { get; set; }
    }

    public class AcquiringState
    {
        internal PatientState Patients { get; set; }
        public List<AcquiringOrder> Orders { get; } = new();

        /// <summary>Test-only: pays the order; paid bills leave the patient's orders, a top-up raises a deposit.</summary>
        public bool MarkPaid(Guid orderId)
        {
            lock (Patients.Lock)
            {
                var o = Orders.FirstOrDefault(x => x.Id == orderId);
                if (o == null || o.IsPaid) return false;
                o.IsPaid = true;
                var p = o.Patient;
                var amount = o.Amount / 100m;
                p.Orders.RemoveAll(b => o.Bills.Contains(b.Uid));
                p.Acquirings.Add(new PatientAcquiring
                {
                    Date = DateTime.Now, Amount = amount, State = PatientAcquiring.PatientAcquiringState.Completed,
                    StateText = "Оплачен", ReceiptUrl = $"/Acquiring/Receipt?orderId={o.Id}"
                });
                if (o.Bills.Count == 0 && p.Contract?.Type == "DEPOSIT")
                {
                    p.Contract.Balance += amount;
                    p.Payments.Add(new PatientPayment
                    {
                        Date = DateTime.Now, Name = "Пополнение депозита", Description = "Онлайн-оплата банковской картой",
                        Amount = amount, Balance = p.Contract.Balance, Patient = $"{p.LastName} {p.FirstName?[..1]}. {p.MiddleName?[..1]}."
                    });
                }
                return true;
            }
        }
    }

    internal static class AcquiringApi
    {
        private static IResult Page(string title, string body) =>
            Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h3>{title}</h3>{body}</body></html>", "text/html; charset=utf-8");

        public static void Map(WebApplication app, PatientState state)
        {
            var acquiring = state.Acquiring;
            AcquiringOrder Find(Guid id) { lock (state.Lock) return acquiring.Orders.FirstOrDefault(o => o.Id == id); }

            app.MapPost("/Acquiring/CreateOrder", async (HttpContext c) =>
            {
                var p = state.Who(c);
                if (p == null) return Results.Unauthorized();
                var f = await c.Request.ReadFormAsync();
                long.TryParse(f["Amount"], out var amount);
                if (amount <= 0) return Results.Json(new CreateOrderResult());
                var o = new AcquiringOrder
                {
                    Id = Guid.NewGuid(), Patient = p, Amount = amount,
                    GroupId = int.TryParse(f["BririvoGroupId"], out var g) ? g : null,
                    Bills = f["BririvoBills"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList(),
                    BillsAmount = long.TryParse(f["BririvoBillsAmount"], out var b) ? b : 0,
                    ReturnUrl = f["ReturnUrl"], Payer = f["Payer"], Email = f["Email"],
                    BaseUrl = $"{c.Request.Scheme}://{c.Request.Host}"
                };
                lock (state.Lock) acquiring.Orders.Add(o);
                return Results.Json(new CreateOrderResult { FormUrl = $"{o.BaseUrl}/Acquiring/Form?orderId={o.Id}" });
            }).DisableAntiforgery();

            // The bank's payment page: nothing is charged here; its link leads back to the app's ReturnUrl.
            app.MapGet("/Acquiring/Form", (Guid orderId) =>
            {
                var o = Find(orderId);
                if (o == null) return Results.NotFound();
                var back = WebUtility.HtmlEncode($"{o.ReturnUrl}{(o.ReturnUrl?.Contains('?') == true ? '&' : '?')}orderId={o.Id}");
                return Page("Оплата банковской картой", $"<p>Заказ {o.Id}</p><p>Сумма: {o.Amount / 100m:0.00} ₽</p><p>Тестовая платёжная страница: списание не выполняется.</p><p><a href=\"{back}\">Вернуться в приложение</a></p>");
            });

            app.MapGet("/Acquiring/AutoCompleteOrder", () => Page("Платёж обрабатывается", "<p>Вернитесь в приложение.</p>"));

            app.MapGet("/Acquiring/GetOrderState", (Guid orderId) =>
            {
                var o = Find(orderId);
                return Results.Json(o == null ? new OrderState { ErrorMessage = "Заказ не найден." }
                    : new OrderState { Amount = o.Amount, ErrorMessage = o.IsPaid ? null : "Оплата не завершена. Средства не списаны." });
            });

            app.MapGet("/Acquiring/Receipt", (Guid orderId) =>
            {
                var o = Find(orderId);
                return Page("Электронный чек", o?.IsPaid == true
                    ? $"<p>Чек № {o.Id}</p><p>Оплата медицинских услуг: {o.Amount / 100m:0.00} ₽</p><p>Плательщик: {WebUtility.HtmlEncode(o.Payer)}</p>"
                    : $"<p>Чек № {orderId}</p>");
            });
        }
    }
}
