// Stands in for the public catalogue part of the clinic's API (api.clinic.example): articles, departments,
// doctors, diseases, diagnostics, therapies, operations, equipment, prices, schedules and theme apps.
// Every answer is computed from ClinicData by the ids asked for; each ...Count equals the length of the
// list its menu entry opens, because both come from the same query below.
using System.Text.Json;
using Bririvo.WebApi.Shared.Data.Model;
using Bririvo.WebApi.Shared.Data.ThemeAppModel;

namespace ClinicServer
{
    public static class CatalogueApi
    {
        public static void Map(WebApplication app)
        {
            var d = app.Services.GetRequiredService<ClinicData>();
            var methods = d.Diagnostics.Concat(d.Therapies).Concat(d.Operations).ToList();

            #region Queries (lists and counts)

            string DepName(int id) => d.Department(id).Name;
            int EquipmentDepartmentId(EquipmentRow o) => o.DepartmentId ?? d.Section(o.SectionId.Value).DepartmentId;
            IEnumerable<Item> DiseasesOf(Func<MethodRow, bool> method) => d.Diseases.Where(x => methods.Any(m => method(m) && m.DiseaseIds.Contains(x.Id)));
            IEnumerable<Item> DiseasesOfMethod(MethodRow m) => d.Diseases.Where(x => m.DiseaseIds.Contains(x.Id));
            IEnumerable<EquipmentRow> EquipmentsOf(MethodRow m) => d.Equipments.Where(o => m.EquipmentIds.Contains(o.Id));
            IEnumerable<EquipmentRow> EquipmentsByDepartment(int id) => d.Equipments.Where(o => EquipmentDepartmentId(o) == id);
            IEnumerable<EmployeeRow> EmployeesByDepartment(int id) => d.Employees.Where(o => o.DepartmentIds.Contains(id));
            IEnumerable<EmployeeRow> EmployeesBySection(int id) => d.Employees.Where(o => o.SectionIds.Contains(id));
            IEnumerable<MethodRow> ByDepartment(List<MethodRow> list, int id) => list.Where(o => o.DepartmentId == id);
            IEnumerable<MethodRow> BySection(List<MethodRow> list, int id) => list.Where(o => o.SectionIds.Contains(id));
            IEnumerable<MethodRow> ByDisease(List<MethodRow> list, int id) => list.Where(o => o.DiseaseIds.Contains(id));
            IEnumerable<MethodRow> ByEquipment(List<MethodRow> list, int id) => list.Where(o => o.EquipmentIds.Contains(id));
            IEnumerable<MethodRow> OperationsByEmployee(int id) => d.Operations.Where(o => o.EmployeeIds.Contains(id));
            IEnumerable<PriceRow> PricesOf(Func<PriceRow, bool> filter) => d.Prices.Where(filter);
            ThemeAppRow Theme(Guid appId) => d.ThemeApps.FirstOrDefault(o => o.AppId == appId);
            List<int> Ids(string ids) => (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

            #endregion

            #region Models

            IEnumerable<Image> Images(Item o) => o.Images.Select(i => new Image { Url = i.Url, Comment = i.Comment });
            IEnumerable<Price> Prices(Func<PriceRow, bool> filter) => PricesOf(filter).Select(p => new Price { Name = p.Name, PriceValue = p.Price });

            Department Dep(DepartmentRow o) => new Department
            {
                Id = o.Id, ParentId = o.ParentId, Name = o.Name, ShortDescription = o.ShortDescription, Description = o.Description, ImageUrl = o.ImageUrl,
                Phones = o.Phones.Select(p => new DepartmentPhone { Number = p.Number, Comment = p.Comment }).ToList(),
                Panoramas = o.Panoramas.Select(k => new DepartmentPanorama { Key = k }).ToList(),
                ImageCount = o.Images.Count,
                SectionCount = d.Sections.Count(s => s.DepartmentId == o.Id),
                EmployeeCount = EmployeesByDepartment(o.Id).Count(),
                EquipmentCount = EquipmentsByDepartment(o.Id).Count(),
                DiseaseCount = DiseasesOf(m => m.DepartmentId == o.Id).Count(),
                DiagnosticCount = ByDepartment(d.Diagnostics, o.Id).Count(),
                TherapyCount = ByDepartment(d.Therapies, o.Id).Count(),
                OperationCount = ByDepartment(d.Operations, o.Id).Count(),
                PriceCount = PricesOf(p => p.DepartmentId == o.Id).Count()
            };

            DepartmentSection Sec(SectionRow o) => new DepartmentSection
            {
                Id = o.Id, Name = o.Name, Description = o.Description,
                EmployeeCount = EmployeesBySection(o.Id).Count(),
                DiseaseCount = DiseasesOf(m => m.SectionIds.Contains(o.Id)).Count(),
                DiagnosticCount = BySection(d.Diagnostics, o.Id).Count(),
                TherapyCount = BySection(d.Therapies, o.Id).Count(),
                OperationCount = BySection(d.Operations, o.Id).Count(),
                PriceCount = PricesOf(p => p.SectionId == o.Id).Count()
            };

            Employee Emp(EmployeeRow o) => new Employee
            {
                Id = o.Id, LastName = o.LastName, FirstName = o.FirstName, MiddleName = o.MiddleName, FullName = o.FullName,
                Position = o.Position, FullPositionWithTitle = o.FullPositionWithTitle, Description = o.Description, ImageUrl = o.ImageUrl,
                DepartmentId = o.DepartmentIds[0], DepartmentName = DepName(o.DepartmentIds[0]),
                Departments = o.DepartmentIds.Select(i => new Department { Id = i, Name = DepName(i) }).ToList(),
                IsConsult = o.IsConsult,
                ImageCount = o.Images.Count,
                OperationCount = OperationsByEmployee(o.Id).Count(),
                PriceCount = PricesOf(p => p.EmployeeId == o.Id).Count()
            };

            Disease Dis(Item o) => new Disease
            {
                Id = o.Id, Name = o.Name, Description = o.Description, ImageUrl = o.ImageUrl,
                ImageCount = o.Images.Count,
                DiagnosticCount = ByDisease(d.Diagnostics, o.Id).Count(),
                TherapyCount = ByDisease(d.Therapies, o.Id).Count(),
                OperationCount = ByDisease(d.Operations, o.Id).Count()
            };

            Diagnostic Diag(MethodRow o) => new Diagnostic
            {
                Id = o.Id, Name = o.Name, Description = o.Description, ImageUrl = o.ImageUrl,
                DepartmentId = o.DepartmentId, DepartmentName = DepName(o.DepartmentId), IsConsult = o.IsConsult,
                ImageCount = o.Images.Count,
                EquipmentCount = EquipmentsOf(o).Count(),
                DiseaseCount = DiseasesOfMethod(o).Count(),
                PriceCount = PricesOf(p => p.DiagnosticId == o.Id).Count()
            };

            Therapy Ther(MethodRow o) => new Therapy
            {
                Id = o.Id, Name = o.Name, Description = o.Description, ImageUrl = o.ImageUrl,
                DepartmentId = o.DepartmentId, DepartmentName = DepName(o.DepartmentId),
                ImageCount = o.Images.Count,
                EquipmentCount = EquipmentsOf(o).Count(),
                DiseaseCount = DiseasesOfMethod(o).Count(),
                PriceCount = PricesOf(p => p.TherapyId == o.Id).Count()
            };

            Operation Oper(MethodRow o) => new Operation
            {
                Id = o.Id, Name = o.Name, Description = o.Description, ImageUrl = o.ImageUrl,
                DepartmentId = o.DepartmentId, DepartmentName = DepName(o.DepartmentId),
                ImageCount = o.Images.Count,
                EquipmentCount = EquipmentsOf(o).Count(),
                DiseaseCount = DiseasesOfMethod(o).Count(),
                PriceCount = PricesOf(p => p.OperationId == o.Id).Count()
            };

            Equipment Equip(EquipmentRow o) => new Equipment
            {
                Id = o.Id, Name = o.Name, Description = o.Description, ImageUrl = o.ImageUrl,
                DepartmentId = EquipmentDepartmentId(o),
                DepartmentName = o.DepartmentId == null ? null : DepName(o.DepartmentId.Value),
                SectionName = o.DepartmentId == null ? d.Section(o.SectionId.Value).Name : null,
                ImageCount = o.Images.Count,
                DiagnosticCount = ByEquipment(d.Diagnostics, o.Id).Count(),
                TherapyCount = ByEquipment(d.Therapies, o.Id).Count(),
                OperationCount = ByEquipment(d.Operations, o.Id).Count()
            };

            Settings AppSettings(ThemeAppRow t)
            {
                if (t == null) return null;
                var s = t.Settings.Deserialize<Settings>(ClinicData.JsonOptions);
                s.DepartmentSections = t.Sections.Select(r => new SettingsDepartmentSection { Id = r.Id, Name = d.Section(r.Id).Name, GroupName = r.GroupName }).ToList();
                s.Departments = t.Departments.Select(r => new SettingsDepartment { Id = r.Id, Name = DepName(r.Id), GroupName = r.GroupName }).ToList();
                return s;
            }

            IEnumerable<EmployeeSchedule> EmployeeSlots(List<int> ids) => d.Slots
                .Where(s => s.EmployeeId != null && ids.Contains(s.EmployeeId.Value) && s.From > DateTime.Now).OrderBy(s => s.From)
                .Select(s => new EmployeeSchedule { EmployeeId = s.EmployeeId.Value, From = s.From, To = s.To, IsAvailable = s.IsAvailable });
            IEnumerable<DiagnosticSchedule> DiagnosticSlots(List<int> ids) => d.Slots
                .Where(s => s.DiagnosticId != null && ids.Contains(s.DiagnosticId.Value) && s.From > DateTime.Now).OrderBy(s => s.From)
                .Select(s => new DiagnosticSchedule { DiagnosticId = s.DiagnosticId.Value, From = s.From, To = s.To, IsAvailable = s.IsAvailable });

            #endregion

            app.MapGet("/Articles/GetText", (int articleId) => d.Articles.Where(o => o.Id == articleId)
                .Select(o => new Article { Title = o.Title, Text = o.Text, ImageUrl = o.ImageUrl }).FirstOrDefault());

            app.MapGet("/Departments/GetList", () => d.Departments.Select(Dep));
            app.MapGet("/Departments/GetDetails", (int departmentId) => Dep(d.Department(departmentId)));
            app.MapGet("/Departments/GetImages", (int departmentId) => Images(d.Department(departmentId)));
            app.MapGet("/Departments/GetSections", (int departmentId) => d.Sections.Where(o => o.DepartmentId == departmentId).Select(Sec));
            app.MapGet("/Departments/GetSectionsPoly", () => d.Sections.Where(o => o.Poly).Select(Sec));
            app.MapGet("/Departments/GetSectionDetails", (int sectionId) => Sec(d.Section(sectionId)));

            app.MapGet("/Employees/GetList", () => d.Employees.Select(Emp));
            app.MapGet("/Employees/GetListAdministration", () => d.Employees.Where(o => o.IsAdministration).Select(Emp));
            app.MapGet("/Employees/GetDetails", (int employeeId) => Emp(d.Employee(employeeId)));
            app.MapGet("/Employees/GetBasicDataByUid", (Guid employeeUid) => Emp(d.EmployeeByUid(employeeUid)));
            app.MapGet("/Employees/GetListByDepartment", (int departmentId) => EmployeesByDepartment(departmentId).Select(Emp));
            app.MapGet("/Employees/GetListByDepartmentSection", (int sectionId) => EmployeesBySection(sectionId).Select(Emp));
            app.MapGet("/Employees/GetListBySpecializationUid", (Guid specializationUid) => d.Employees.Where(o => o.SpecializationUids.Contains(specializationUid)).Select(Emp));
            app.MapGet("/Employees/GetImages", (int employeeId) => Images(d.Employee(employeeId)));

            app.MapGet("/Diseases/GetList", () => d.Diseases.Select(Dis));
            app.MapGet("/Diseases/GetDetails", (int diseaseId) => Dis(d.Diseases.First(o => o.Id == diseaseId)));
            app.MapGet("/Diseases/GetImages", (int diseaseId) => Images(d.Diseases.First(o => o.Id == diseaseId)));
            app.MapGet("/Diseases/GetListByDepartment", (int departmentId) => DiseasesOf(m => m.DepartmentId == departmentId).Select(Dis));
            app.MapGet("/Diseases/GetListByDepartmentSection", (int sectionId) => DiseasesOf(m => m.SectionIds.Contains(sectionId)).Select(Dis));
            app.MapGet("/Diseases/GetListByDiagnostic", (int diagnosticId) => DiseasesOfMethod(d.Diagnostic(diagnosticId)).Select(Dis));
            app.MapGet("/Diseases/GetListByTherapy", (int therapyId) => DiseasesOfMethod(d.Therapies.First(o => o.Id == therapyId)).Select(Dis));
            app.MapGet("/Diseases/GetListByOperation", (int operationId) => DiseasesOfMethod(d.Operations.First(o => o.Id == operationId)).Select(Dis));
            app.MapGet("/Diseases/GetListByThemeApp", (Guid appId) => d.Diseases.Where(o => Theme(appId).DiseaseIds.Contains(o.Id)).Select(Dis));

            app.MapGet("/Diagnostics/GetList", () => d.Diagnostics.Select(Diag));
            app.MapGet("/Diagnostics/GetListConsult", () => d.Diagnostics.Where(o => o.IsConsult).Select(Diag));
            app.MapGet("/Diagnostics/GetDetails", (int diagnosticId) => Diag(d.Diagnostic(diagnosticId)));
            app.MapGet("/Diagnostics/GetImages", (int diagnosticId) => Images(d.Diagnostic(diagnosticId)));
            app.MapGet("/Diagnostics/GetListByDepartment", (int departmentId) => ByDepartment(d.Diagnostics, departmentId).Select(Diag));
            app.MapGet("/Diagnostics/GetListByDepartmentSection", (int sectionId) => BySection(d.Diagnostics, sectionId).Select(Diag));
            app.MapGet("/Diagnostics/GetListByDisease", (int diseaseId) => ByDisease(d.Diagnostics, diseaseId).Select(Diag));
            app.MapGet("/Diagnostics/GetListByEquipment", (int equipmentId) => ByEquipment(d.Diagnostics, equipmentId).Select(Diag));
            app.MapGet("/Diagnostics/GetListByThemeApp", (Guid appId) => d.Diagnostics.Where(o => Theme(appId).DiagnosticIds.Contains(o.Id)).Select(Diag));

            app.MapGet("/Therapies/GetList", () => d.Therapies.Select(Ther));
            app.MapGet("/Therapies/GetDetails", (int therapyId) => Ther(d.Therapies.First(o => o.Id == therapyId)));
            app.MapGet("/Therapies/GetImages", (int therapyId) => Images(d.Therapies.First(o => o.Id == therapyId)));
            app.MapGet("/Therapies/GetListByDepartment", (int departmentId) => ByDepartment(d.Therapies, departmentId).Select(Ther));
            app.MapGet("/Therapies/GetListByDepartmentSection", (int sectionId) => BySection(d.Therapies, sectionId).Select(Ther));
            app.MapGet("/Therapies/GetListByDisease", (int diseaseId) => ByDisease(d.Therapies, diseaseId).Select(Ther));
            app.MapGet("/Therapies/GetListByEquipment", (int equipmentId) => ByEquipment(d.Therapies, equipmentId).Select(Ther));
            app.MapGet("/Therapies/GetListByThemeApp", (Guid appId) => d.Therapies.Where(o => Theme(appId).TherapyIds.Contains(o.Id)).Select(Ther));

            app.MapGet("/Operations/GetList", () => d.Operations.Select(Oper));
            app.MapGet("/Operations/GetDetails", (int operationId) => Oper(d.Operations.First(o => o.Id == operationId)));
            app.MapGet("/Operations/GetImages", (int operationId) => Images(d.Operations.First(o => o.Id == operationId)));
            app.MapGet("/Operations/GetListByDepartment", (int departmentId) => ByDepartment(d.Operations, departmentId).Select(Oper));
            app.MapGet("/Operations/GetListByDepartmentSection", (int sectionId) => BySection(d.Operations, sectionId).Select(Oper));
            app.MapGet("/Operations/GetListByDisease", (int diseaseId) => ByDisease(d.Operations, diseaseId).Select(Oper));
            app.MapGet("/Operations/GetListByEmployee", (int employeeId) => OperationsByEmployee(employeeId).Select(Oper));
            app.MapGet("/Operations/GetListByEquipment", (int equipmentId) => ByEquipment(d.Operations, equipmentId).Select(Oper));
            app.MapGet("/Operations/GetListByThemeApp", (Guid appId) => d.Operations.Where(o => Theme(appId).OperationIds.Contains(o.Id)).Select(Oper));

            app.MapGet("/Equipments/GetList", () => d.Equipments.Select(Equip));
            app.MapGet("/Equipments/GetDetails", (int equipmentId) => Equip(d.Equipments.First(o => o.Id == equipmentId)));
            app.MapGet("/Equipments/GetImages", (int equipmentId) => Images(d.Equipments.First(o => o.Id == equipmentId)));
            app.MapGet("/Equipments/GetListByDepartment", (int departmentId) => EquipmentsByDepartment(departmentId).Select(Equip));
            app.MapGet("/Equipments/GetListByDiagnostic", (int diagnosticId) => EquipmentsOf(d.Diagnostic(diagnosticId)).Select(Equip));
            app.MapGet("/Equipments/GetListByTherapy", (int therapyId) => EquipmentsOf(d.Therapies.First(o => o.Id == therapyId)).Select(Equip));
            app.MapGet("/Equipments/GetListByOperation", (int operationId) => EquipmentsOf(d.Operations.First(o => o.Id == operationId)).Select(Equip));

            app.MapGet("/Prices/GetListEmployeeExam", () => d.Employees.Select(o => new EmployeeExamPrice { EmployeeId = o.Id, FirstExamPrice = o.FirstExamPrice, SecondExamPrice = o.SecondExamPrice }));
            app.MapGet("/Prices/GetListByDepartment", (int departmentId) => Prices(p => p.DepartmentId == departmentId));
            app.MapGet("/Prices/GetListByDepartmentSection", (int sectionId) => Prices(p => p.SectionId == sectionId));
            app.MapGet("/Prices/GetListByEmployee", (int employeeId) => Prices(p => p.EmployeeId == employeeId));
            app.MapGet("/Prices/GetListByOperation", (int operationId) => Prices(p => p.OperationId == operationId));
            app.MapGet("/Prices/GetListByDiagnostic", (int diagnosticId) => Prices(p => p.DiagnosticId == diagnosticId));
            app.MapGet("/Prices/GetListByTherapy", (int therapyId) => Prices(p => p.TherapyId == therapyId));

            // All future slots, free and taken, of the doctors / diagnostics asked for.
            app.MapGet("/Schedules/GetListByEmployee", (int employeeId) => EmployeeSlots(new List<int> { employeeId }));
            app.MapGet("/Schedules/GetListByEmployees", (string employeeIds) => EmployeeSlots(Ids(employeeIds)));
            app.MapGet("/Schedules/GetListByDiagnostic", (int diagnosticId) => DiagnosticSlots(new List<int> { diagnosticId }));
            app.MapGet("/Schedules/GetListByDiagnostics", (string diagnosticIds) => DiagnosticSlots(Ids(diagnosticIds)));

            app.MapGet("/ThemeApp/GetAppSettings", (Guid appId) => AppSettings(Theme(appId)));
        }
    }
}
