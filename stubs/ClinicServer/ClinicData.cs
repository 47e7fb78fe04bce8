// Stands in for the clinic's database behind api.clinic.example: the data of clinic.json, held in memory
// per server instance. Doctor and diagnostic slots are expanded from templates relative to today.
using System.Text.Json;

namespace ClinicServer
{
    public class ImageRow { public string Url { get; set; } public string Comment { get; set; } }
    public class PhoneRow { public string Number { get; set; } public string Comment { get; set; } }
    public class MenuRef { public int Id { get; set; } public string GroupName { get; set; } }

    /// <summary>Slots of one doctor or diagnostic: on each of Days (days from today) at each of Times ("HH:mm").</summary>
    public class SlotTemplate
    {
        public List<int> Days { get; set; } = new();
        public List<string> Times { get; set; } = new();
        public int Minutes { get; set; } = 30;
        /// <summary>Times already taken (by other patients) on every day.</summary>
        public List<string> Taken { get; set; } = new();
    }

    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public List<ImageRow> Images { get; set; } = new();
    }

    public class DepartmentRow : Item
    {
        public int? ParentId { get; set; }
        public string ShortDescription { get; set; }
        public List<PhoneRow> Phones { get; set; } = new();
        public List<string> Panoramas { get; set; } = new();
    }

    public class SectionRow : Item
    {
        public int DepartmentId { get; set; }
        /// <summary>Offered on the "book a doctor" page (/Departments/GetSectionsPoly).</summary>
        public bool Poly { get; set; }
    }

    public class EmployeeRow : Item
    {
        public Guid Uid { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Position { get; set; }
        public string Title { get; set; }
        /// <summary>The first one is the primary department.</summary>
        public List<int> DepartmentIds { get; set; } = new();
        public List<int> SectionIds { get; set; } = new();
        public List<Guid> SpecializationUids { get; set; } = new();
        public bool IsConsult { get; set; }
        public bool IsAdministration { get; set; }
        public decimal FirstExamPrice { get; set; }
        public decimal SecondExamPrice { get; set; }
        public SlotTemplate Schedule { get; set; }
        public string FullName => $"{LastName} {FirstName} {MiddleName}";
        public string FullPositionWithTitle => string.IsNullOrEmpty(Title) ? Position : $"{Position}, {Title}";
    }

    /// <summary>A diagnostic, therapy or operation.</summary>
    public class MethodRow : Item
    {
        public int DepartmentId { get; set; }
        public List<int> SectionIds { get; set; } = new();
        public List<int> DiseaseIds { get; set; } = new();
        public List<int> EquipmentIds { get; set; } = new();
        /// <summary>Operations only: the doctors who perform it.</summary>
        public List<int> EmployeeIds { get; set; } = new();
        public bool IsConsult { get; set; }
        public SlotTemplate Schedule { get; set; }
    }

    public class EquipmentRow : Item
    {
        public int? DepartmentId { get; set; }
        /// <summary>Set instead of DepartmentId when the equipment belongs to a section only.</summary>
        public int? SectionId { get; set; }
    }

    public class PriceRow
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int? DepartmentId { get; set; }
        public int? SectionId { get; set; }
        public int? EmployeeId { get; set; }
        public int? OperationId { get; set; }
        public int? DiagnosticId { get; set; }
        public int? TherapyId { get; set; }
    }

    public class ArticleRow
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
    }

    public class ThemeAppRow
    {
        public Guid AppId { get; set; }
        /// <summary>AppName, AboutTitle, AboutArticleId, the Show* flags and the colours, as the Settings model names them.</summary>
        public JsonElement Settings { get; set; }
        public List<MenuRef> Sections { get; set; } = new();
        public List<MenuRef> Departments { get; set; } = new();
        public List<int> DiseaseIds { get; set; } = new();
        public List<int> DiagnosticIds { get; set; } = new();
        public List<int> TherapyIds { get; set; } = new();
        public List<int> OperationIds { get; set; } = new();
    }

    /// <summary>A doctor's (EmployeeId) or a diagnostic's (DiagnosticId) time slot; TakenBy != null once booked.</summary>
    public class Slot
    {
        public Guid Id { get; set; }
        public int? EmployeeId { get; set; }
        public int? DiagnosticId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string TakenBy { get; set; }
        public bool IsAvailable => TakenBy == null && From > DateTime.Now;
    }

    public class ClinicData
    {
        public static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

        public List<DepartmentRow> Departments { get; set; } = new();
        public List<SectionRow> Sections { get; set; } = new();
        public List<EmployeeRow> Employees { get; set; } = new();
        public List<Item> Diseases { get; set; } = new();
        public List<MethodRow> Diagnostics { get; set; } = new();
        public List<MethodRow> Therapies { get; set; } = new();
        public List<MethodRow> Operations { get; set; } = new();
        public List<EquipmentRow> Equipments { get; set; } = new();
        public List<PriceRow> Prices { get; set; } = new();
        public List<ArticleRow> Articles { get; set; } = new();
        public List<ThemeAppRow> ThemeApps { get; set; } = new();
        /// <summary>Expanded at load from the Schedule templates.</summary>
        public List<Slot> Slots { get; } = new();

        private JsonElement _root;

        public static ClinicData Load(string path)
        {
            var text = File.ReadAllText(path);
            var data = JsonSerializer.Deserialize<ClinicData>(text, JsonOptions);
            data._root = JsonDocument.Parse(text).RootElement;
            var today = DateTime.Today;
            var start = new DateTime(today.Year, today.Month, today.Day); // clinic-local, no offset in JSON
            foreach (var o in data.Employees.Where(o => o.Schedule != null))
                data.AddSlots(o.Schedule, start, o.Id, null);
            foreach (var o in data.Diagnostics.Where(o => o.Schedule != null))
                data.AddSlots(o.Schedule, start, null, o.Id);
            return data;
        }

        private void AddSlots(SlotTemplate t, DateTime start, int? employeeId, int? diagnosticId)
        {
            foreach (var day in t.Days)
                foreach (var time in t.Times)
                {
                    var from = start.AddDays(day).Add(TimeSpan.Parse(time));
                    Slots.Add(new Slot
                    {
                        Id = Guid.NewGuid(), EmployeeId = employeeId, DiagnosticId = diagnosticId,
                        From = from, To = from.AddMinutes(t.Minutes), TakenBy = t.Taken.Contains(time) ? "clinic" : null
                    });
                }
        }

        /// <summary>A top-level key of the data file that this class does not read (e.g. the patients of part 2).</summary>
        public T Read<T>(string key) => _root.TryGetProperty(key, out var e) ? e.Deserialize<T>(JsonOptions) : default;

        public EmployeeRow Employee(int id) => Employees.FirstOrDefault(o => o.Id == id);
        public EmployeeRow EmployeeByUid(Guid uid) => Employees.FirstOrDefault(o => o.Uid == uid);
        public MethodRow Diagnostic(int id) => Diagnostics.FirstOrDefault(o => o.Id == id);
        public DepartmentRow Department(int id) => Departments.FirstOrDefault(o => o.Id == id);
        public SectionRow Section(int id) => Sections.FirstOrDefault(o => o.Id == id);

        public Slot GetSlot(Guid id) => Slots.FirstOrDefault(o => o.Id == id);
        public Slot FindEmployeeSlot(int employeeId, DateTime from) => Slots.FirstOrDefault(o => o.EmployeeId == employeeId && o.From == from);
        public Slot FindDiagnosticSlot(int diagnosticId, DateTime from) => Slots.FirstOrDefault(o => o.DiagnosticId == diagnosticId && o.From == from);

        /// <summary>Books the slot for takenBy (e.g. a patient's card); false if it is already taken or past.</summary>
        public bool TakeSlot(Slot slot, string takenBy)
        {
            lock (Slots)
            {
                if (slot == null || !slot.IsAvailable) return false;
                slot.TakenBy = takenBy;
                return true;
            }
        }

        public void FreeSlot(Slot slot)
        {
            lock (Slots)
                if (slot != null) slot.TakenBy = null;
        }
    }
}
