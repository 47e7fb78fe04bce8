// Stands in for the patient part of the clinic's API at api.clinic.example (/Patient/*): card login by password
// or SMS code, and the patient's records. The patients come from the "patients" key of clinic.json, per server
// instance; dates there are "<days from today>[ HH:mm]". The SMS gateway is a stand-in that only logs the codes.
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using Bririvo.WebApi.Shared.Data.Model;

namespace ClinicServer
{
    public class PatientRow
    {
        /// <summary>"12345-19" form.</summary>
        public string Card { get; set; }
        /// <summary>10 digits, without +7.</summary>
        public string Phone { get; set; }
        /// <summary>null = no password yet.</summary>
        public string Password { get; set; }
        public string EncUid { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        /// <summary>The patient served for mode=demo.</summary>
        public bool Demo { get; set; }
        public PatientContract Contract { get; set; } = new();
        public List<PatientPrescription> Prescriptions { get; set; } = new();
        public List<PatientEmployeeSchedule> EmployeeSchedules { get; set; } = new();
        public List<PatientDiagnosticSchedule> DiagnosticSchedules { get; set; } = new();
        public List<PatientConsultation> Consultations { get; set; } = new();
        public List<PatientLabAnalyse> LabAnalysis { get; set; } = new();
        public List<PatientRayStudy> RayStudies { get; set; } = new();
        public List<PatientFuncStudy> FuncStudies { get; set; } = new();
        public List<PatientEndoscopyStudy> EndoscopyStudies { get; set; } = new();
        public List<PatientHistologyStudy> HistologyStudies { get; set; } = new();
        public List<PatientPayment> Payments { get; set; } = new();
        public List<PatientAcquiring> Acquirings { get; set; } = new();
        public List<PatientOrder> Orders { get; set; } = new();
    }

    public class SmsMessage
    {
        public string Phone { get; set; }
        public int Code { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>Stand-in SMS gateway: writes each code to the server log and keeps the last ones for tests.</summary>
    public class SmsGateway
    {
        private readonly ILogger _log;
        public List<SmsMessage> Sent { get; } = new();

        public SmsGateway(ILogger log) { _log = log; }

        public int SendCode(string phone)
        {
            var code = Random.Shared.Next(1000, 10000);
            lock (Sent)
            {
                Sent.Add(new SmsMessage { Phone = phone, Code = code, Date = DateTime.Now });
                if (Sent.Count > 50) Sent.RemoveAt(0);
            }
            _log.LogInformation("SMS to +7{Phone}: code {Code}", phone, code);
            return code;
        }
    }

    /// <summary>Patient-side state of one server instance.</summary>
    public class PatientState
    {
        public ClinicData Data { get; init; }
        public List<PatientRow> Patients { get; init; }
        public SmsGateway Sms { get; init; }
        public AcquiringState Acquiring { get; init; }
        internal readonly object Lock = new();
        internal readonly Dictionary<Guid, (PatientRow Patient, int Code)> SmsSessions = new();
        internal readonly Dictionary<Guid, ConsultationRequest> Requests = new();

        public PatientRow ByCard(string card)
        {
            // "A12345-19" (Latin or Cyrillic A) and "12345-19" are the same card.
            card = card?.Trim().TrimStart('A', 'a', 'А', 'а');
            return Patients.FirstOrDefault(o => o.Card == card);
        }

        /// <summary>The patient of the epuid header (URL-encoded EncUid), or the demo patient for mode=demo.</summary>
        public PatientRow Who(HttpContext c)
        {
            if (c.Request.Query["mode"] == "demo")
                return Patients.FirstOrDefault(o => o.Demo);
            var epuid = c.Request.Headers["epuid"].ToString();
            if (string.IsNullOrEmpty(epuid)) return null;
            epuid = WebUtility.UrlDecode(epuid);
            return Patients.FirstOrDefault(o => o.EncUid == epuid);
        }

        /// <summary>The last 10 digits of a phone in any form.</summary>
        public static string Digits(string phone)
        {
            var d = new string((phone ?? "").Where(char.IsDigit).ToArray());
            return d.Length > 10 ? d[^10..] : d;
        }
    }

    public static class PatientApi
    {
        private static readonly ConditionalWeakTable<IServiceProvider, PatientState> States = new();

        /// <summary>The patient state of a server made by ClinicServerApp.Create (tests: .Sms.Sent, .Acquiring.MarkPaid).</summary>
        public static PatientState GetState(IServiceProvider services) => States.TryGetValue(services, out var s) ? s : null;

        /// <summary>Reads "&lt;days from today&gt;[ HH:mm]" (or an ISO date) into a clinic-local DateTime.</summary>
        private class RelativeDateConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var s = reader.GetString().Trim();
                var parts = s.Split(' ');
                if (!int.TryParse(parts[0], out var days)) return DateTime.Parse(s);
                var date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified).AddDays(days);
                return parts.Length > 1 ? date.Add(TimeSpan.Parse(parts[1])) : date;
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(value);
        }

        public static void Map(WebApplication app)
        {
            var data = app.Services.GetRequiredService<ClinicData>();
            var options = new JsonSerializerOptions(ClinicData.JsonOptions);
            options.Converters.Add(new RelativeDateConverter());
            options.Converters.Add(new JsonStringEnumConverter());
            var patients = data.Read<JsonElement>("patients").Deserialize<List<PatientRow>>(options) ?? new();
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ClinicServer");
            var state = new PatientState { Data = data, Patients = patients, Sms = new SmsGateway(log), Acquiring = new AcquiringState() };
            state.Acquiring.Patients = state;
            States.AddOrUpdate(app.Services, state);

            // Current appointments take their slots and get the names from the catalogue.
            foreach (var p in patients)
            {
                foreach (var o in p.EmployeeSchedules)
                {
                    var e = data.Employee(o.EmployeeId);
                    o.FullName ??= e?.FullName;
                    o.Position ??= e?.Position;
                    data.TakeSlot(data.FindEmployeeSlot(o.EmployeeId, o.Date), p.Card);
                }
                foreach (var o in p.DiagnosticSchedules)
                {
                    o.Name ??= data.Diagnostic(o.DiagnosticId)?.Name;
                    data.TakeSlot(data.FindDiagnosticSlot(o.DiagnosticId, o.Date), p.Card);
                }
            }

            MapLogin(app, state);

            // Records: scoped by epuid (or mode=demo); anonymous calls are refused.
            void Records<T>(string name, Func<PatientRow, T> get) =>
                app.MapGet("/Patient/" + name, (HttpContext c) =>
                {
                    var p = state.Who(c);
                    if (p == null) return Results.Unauthorized();
                    lock (state.Lock) return Results.Json(get(p));
                });
            Records("GetContract", p => p.Contract ?? new PatientContract());
            Records("GetPrescriptions", p => p.Prescriptions.ToList());
            Records("GetEmployeeSchedules", p => p.EmployeeSchedules.Where(o => o.Date > DateTime.Now).OrderBy(o => o.Date).ToList());
            Records("GetDiagnosticSchedules", p => p.DiagnosticSchedules.Where(o => o.Date > DateTime.Now).OrderBy(o => o.Date).ToList());
            Records("GetConsultations", p => p.Consultations.ToList());
            Records("GetLabAnalysis", p => p.LabAnalysis.ToList());
            Records("GetRayStudies", p => p.RayStudies.ToList());
            Records("GetFuncStudies", p => p.FuncStudies.ToList());
            Records("GetEndoscopyStudies", p => p.EndoscopyStudies.ToList());
            Records("GetHistologyStudies", p => p.HistologyStudies.ToList());
            Records("GetPayments", p => p.Payments.OrderByDescending(o => o.Date).ToList());
            // Receipts of the data file are paths on this server.
            app.MapGet("/Patient/GetAcquirings", (HttpContext c) =>
            {
                var p = state.Who(c);
                if (p == null) return Results.Unauthorized();
                lock (state.Lock)
                    return Results.Json(p.Acquirings.OrderByDescending(o => o.Date).Select(o => new PatientAcquiring
                    {
                        Date = o.Date, Amount = o.Amount, State = o.State, StateText = o.StateText,
                        ReceiptUrl = o.ReceiptUrl?.StartsWith('/') == true ? $"{c.Request.Scheme}://{c.Request.Host}{o.ReceiptUrl}" : o.ReceiptUrl
                    }).ToList());
            });
            Records("GetOrders", p => p.Orders.ToList());

            // GET with a side effect: cancels one of the patient's appointments and frees its slot.
            app.MapGet("/Patient/RemoveSchedule", (HttpContext c, Guid scheduleId) =>
            {
                var p = state.Who(c);
                if (p == null) return Results.Unauthorized();
                lock (state.Lock)
                {
                    var e = p.EmployeeSchedules.FirstOrDefault(o => o.Id == scheduleId);
                    var d = p.DiagnosticSchedules.FirstOrDefault(o => o.Id == scheduleId);
                    var slot = e != null ? data.FindEmployeeSlot(e.EmployeeId, e.Date) : d != null ? data.FindDiagnosticSlot(d.DiagnosticId, d.Date) : null;
                    if (e == null && d == null)
                        return Results.Json(new MethodResult { ErrorCode = "NOT FOUND", ErrorMessage = "Запись не найдена." });
                    p.EmployeeSchedules.Remove(e);
                    p.DiagnosticSchedules.Remove(d);
                    if (slot?.TakenBy == p.Card) data.FreeSlot(slot);
                    return Results.Json(new MethodResult { IsSuccess = true });
                }
            });

            BookingApi.Map(app, state);
            AcquiringApi.Map(app, state);
        }

        private static void MapLogin(WebApplication app, PatientState state)
        {
            app.MapGet("/Patient/GetIsPasswordAvailable", (string card) => Results.Json(state.ByCard(card)?.Password != null));

            app.MapPost("/Patient/VerifyPassword", ([FromForm] string card, [FromForm] string password) =>
            {
                var p = state.ByCard(card);
                lock (state.Lock)
                {
                    if (p == null || p.Password == null)
                        return Results.Json(new PatientVerifyPasswordResult { MethodResult = new MethodResult { ErrorCode = "NO PASSWORD", ErrorMessage = "Для этой карты пароль не задан. Войдите по СМС-коду." } });
                    if (p.Password != password)
                        return Results.Json(new PatientVerifyPasswordResult { MethodResult = new MethodResult { ErrorCode = "INVALID PASSWORD", ErrorMessage = "Неверный пароль." } });
                    return Results.Json(new PatientVerifyPasswordResult { MethodResult = new MethodResult { IsSuccess = true }, EncUid = p.EncUid });
                }
            }).DisableAntiforgery();

            app.MapPost("/Patient/SendSmsCode", ([FromForm] string card, [FromForm] string phone) =>
            {
                var p = state.ByCard(card);
                if (p == null || p.Phone != PatientState.Digits(phone))
                    return Results.Json(new VCodeSendSmsResult { MethodResult = new MethodResult { ErrorCode = "INVALID PHONE", ErrorMessage = "Номер телефона не совпадает с указанным в амбулаторной карте." } });
                var sessionId = Guid.NewGuid();
                var code = state.Sms.SendCode(p.Phone);
                lock (state.Lock) state.SmsSessions[sessionId] = (p, code);
                return Results.Json(new VCodeSendSmsResult { MethodResult = new MethodResult { IsSuccess = true }, SessionId = sessionId });
            }).DisableAntiforgery();

            app.MapPost("/Patient/VerifyPhone", ([FromForm] Guid sessionId, [FromForm] string code) =>
            {
                lock (state.Lock)
                {
                    if (!state.SmsSessions.TryGetValue(sessionId, out var s))
                        return Results.Json(new VCodeVerifyResult { MethodResult = new MethodResult { ErrorCode = "INVALID SESSION", ErrorMessage = "Код устарел. Запросите новый." } });
                    if (code != s.Code.ToString())
                        return Results.Json(new VCodeVerifyResult { MethodResult = new MethodResult { ErrorCode = "INVALID CODE", ErrorMessage = "Неверный код." } });
                    state.SmsSessions.Remove(sessionId);
                    return Results.Json(new VCodeVerifyResult { MethodResult = new MethodResult { IsSuccess = true }, EncUid = s.Patient.EncUid });
                }
            }).DisableAntiforgery();

            app.MapPost("/Patient/CreateOrUpdatePassword", (HttpContext c, [FromForm] string card, [FromForm] string password) =>
            {
                var p = state.Who(c);
                if (p == null || p != state.ByCard(card))
                    return Results.Json(new MethodResult { ErrorCode = "UNAUTHORIZED", ErrorMessage = "Войдите в личный кабинет." });
                if (password == null || password.Length < 6)
                    return Results.Json(new MethodResult { ErrorCode = "INVALID PASSWORD", ErrorMessage = "Пароль должен содержать не менее 6 символов." });
                lock (state.Lock) p.Password = password;
                return Results.Json(new MethodResult { IsSuccess = true });
            }).DisableAntiforgery();
        }
    }
}
