// Stands in for the clinic's appointment requests at api.clinic.example (/Consultation/Add, Update, VerifyCode):
// a request by a logged-in patient (epuid) or by name and phone confirmed with an SMS code; on completion a
// non-manual request takes its slots and shows among the patient's current appointments.
using System.Globalization;
using Bririvo.WebApi.Shared.Data.Model;

namespace ClinicServer
{
    internal class ConsultationRequest
    {
        public Guid Uid { get; set; }
        /// <summary>null for a request by name and phone.</summary>
        public PatientRow Patient { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public bool IsManual { get; set; }
        public bool PhoneVerified { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public bool Done { get; set; }
        public List<(int? EmployeeId, int? DiagnosticId, DateTime From)> Items { get; } = new();
    }

    internal static class BookingApi
    {
        public static void Map(WebApplication app, PatientState state)
        {
            var data = state.Data;

            Slot FindSlot((int? EmployeeId, int? DiagnosticId, DateTime From) o) =>
                o.EmployeeId != null ? data.FindEmployeeSlot(o.EmployeeId.Value, o.From) : data.FindDiagnosticSlot(o.DiagnosticId.Value, o.From);

            string ParseItems(IFormCollection f, ConsultationRequest r)
            {
                r.Items.Clear();
                foreach (var (ids, dates, isDiagnostic) in new[] { (f["EmployeeIds"], f["EmployeeDates"], false), (f["DiagnosticIds"], f["DiagnosticDates"], true) })
                {
                    var i = ids.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                    var d = dates.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (i.Length != d.Length) return "Некорректные дата и время приёма.";
                    for (var k = 0; k < i.Length; k++)
                    {
                        if (!int.TryParse(i[k], out var id) || !DateTime.TryParseExact(d[k], "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from))
                            return "Некорректные дата и время приёма.";
                        if (isDiagnostic ? data.Diagnostic(id) == null : data.Employee(id) == null)
                            return isDiagnostic ? "Исследование не найдено." : "Специалист не найден.";
                        r.Items.Add((isDiagnostic ? null : id, isDiagnostic ? id : null, from));
                    }
                }
                return null;
            }

            // Moves a recorded request on: busy slots, then the SMS code (anonymous), then completion.
            ConsultationResult Next(ConsultationRequest r)
            {
                var result = new ConsultationResult { ConsultationUid = r.Uid, Errors = new() };
                if (!r.IsManual)
                    foreach (var o in r.Items.Where(o => FindSlot(o)?.IsAvailable != true))
                        result.Errors.Add(o.EmployeeId != null
                            ? $"Время {o.From:dd.MM.yyyy HH:mm} у специалиста {data.Employee(o.EmployeeId.Value).FullName} уже занято."
                            : $"Время {o.From:dd.MM.yyyy HH:mm} на исследование «{data.Diagnostic(o.DiagnosticId.Value).Name}» уже занято.");
                if (result.Errors.Any())
                {
                    result.State = ConsultationState.ChangeSchedule;
                    return result;
                }
                if (r.Patient == null && !r.PhoneVerified)
                {
                    r.Code = state.Sms.SendCode(r.Phone);
                    r.Message = $"На номер +7{r.Phone} отправлено СМС с секретным кодом. Введите его, чтобы подтвердить заявку.";
                    result.State = ConsultationState.Code;
                    result.Message = r.Message;
                    return result;
                }
                if (!r.IsManual)
                    foreach (var o in r.Items)
                    {
                        data.TakeSlot(FindSlot(o), r.Patient?.Card ?? r.Phone);
                        if (r.Patient != null && o.EmployeeId != null)
                        {
                            var e = data.Employee(o.EmployeeId.Value);
                            r.Patient.EmployeeSchedules.Add(new PatientEmployeeSchedule { Id = Guid.NewGuid(), EmployeeId = e.Id, FullName = e.FullName, Position = e.Position, Date = o.From });
                        }
                        else if (r.Patient != null)
                            r.Patient.DiagnosticSchedules.Add(new PatientDiagnosticSchedule { Id = Guid.NewGuid(), DiagnosticId = o.DiagnosticId.Value, Name = data.Diagnostic(o.DiagnosticId.Value).Name, Date = o.From });
                    }
                r.Done = true;
                result.State = ConsultationState.Complete;
                result.Message = r.IsManual
                    ? "Заявка принята. Оператор колл-центра позвонит вам, чтобы согласовать детали визита."
                    : "Заявка принята, время приёма забронировано. Ждём вас в назначенное время!";
                return result;
            }

            ConsultationResult NotFound() => new() { State = ConsultationState.Init, Errors = new() { "Заявка не найдена. Пожалуйста, оформите её заново." } };

            app.MapPost("/Consultation/Add", async (HttpContext c) =>
            {
                var f = await c.Request.ReadFormAsync();
                var r = new ConsultationRequest { Uid = Guid.NewGuid(), Patient = state.Who(c), IsManual = string.Equals(f["IsManual"], "True", StringComparison.OrdinalIgnoreCase) };
                var errors = new List<string>();
                string[] names = { f["LastName"], f["FirstName"], f["MiddleName"] };
                r.Name = string.Join(" ", names);
                r.Phone = PatientState.Digits(f["Phone"]);
                if (r.Patient == null && names.Any(o => string.IsNullOrWhiteSpace(o) || o == "-"))
                    errors.Add("Необходимо указать ФИО пациента и контактный телефон.");
                else if (r.Patient == null && r.Phone.Length != 10)
                    errors.Add("Некорректный номер телефона.");
                if (r.Phone.Length != 10) r.Phone = r.Patient?.Phone;
                var itemsError = ParseItems(f, r);
                if (itemsError != null) errors.Add(itemsError);
                else if (!r.IsManual && r.Items.Count == 0) errors.Add("Выберите дату и время приёма.");
                if (errors.Any())
                    return Results.Json(new ConsultationResult { State = ConsultationState.Ok, Errors = errors });
                lock (state.Lock)
                {
                    state.Requests[r.Uid] = r;
                    return Results.Json(Next(r));
                }
            }).DisableAntiforgery();

            app.MapPost("/Consultation/Update", async (HttpContext c) =>
            {
                var f = await c.Request.ReadFormAsync();
                lock (state.Lock)
                {
                    if (!Guid.TryParse(f["ConsultationUid"], out var uid) || !state.Requests.TryGetValue(uid, out var r) || r.Done)
                        return Results.Json(NotFound());
                    var itemsError = ParseItems(f, r);
                    if (itemsError != null)
                        return Results.Json(new ConsultationResult { ConsultationUid = r.Uid, State = ConsultationState.ChangeSchedule, Errors = new() { itemsError } });
                    if (r.Items.Count == 0) r.IsManual = true;
                    return Results.Json(Next(r));
                }
            }).DisableAntiforgery();

            app.MapPost("/Consultation/VerifyCode", async (HttpContext c) =>
            {
                var f = await c.Request.ReadFormAsync();
                lock (state.Lock)
                {
                    if (!Guid.TryParse(f["ConsultationUid"], out var uid) || !state.Requests.TryGetValue(uid, out var r) || r.Done)
                        return Results.Json(NotFound());
                    if (!r.PhoneVerified && f["Code"] != r.Code.ToString())
                        return Results.Json(new ConsultationResult { ConsultationUid = r.Uid, State = ConsultationState.Code, Message = r.Message, Errors = new() { "Неверный код." } });
                    r.PhoneVerified = true;
                    return Results.Json(Next(r));
                }
            }).DisableAntiforgery();
        }
    }
}
