// Shared models of the clinic's Web API (catalogue), used by the app and by the clinic server replacement.
using System;
using System.Collections.Generic;

namespace Bririvo.WebApi.Shared.Data.Model
{
    /// <summary>
    /// Every class in this namespace is a plain property bag with public setters and no constructor
    /// logic, so an instance holds whatever a deserializer or caller puts in it, and
    /// reference-typed members start as null.
    /// </summary>
    public class Article
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Department carries its own details, its phones and panoramas, and a set of int counts. The
    /// counts are separate numbers, not derived from any list here, so nothing keeps them in step
    /// with other data.
    /// </summary>
    public class Department
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, unlike Id, so a department may come with no parent id at all; 0 and null are
        /// different values here.
        /// </summary>
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Phones and Panoramas have no initializer, so both stay null unless set, and a reader
        /// must check for null before counting or iterating.
        /// </summary>
        public List<DepartmentPhone> Phones { get; set; }
        public List<DepartmentPanorama> Panoramas { get; set; }
        public int ImageCount { get; set; }
        public int SectionCount { get; set; }
        public int EmployeeCount { get; set; }
        public int EquipmentCount { get; set; }
        public int DiseaseCount { get; set; }
        public int DiagnosticCount { get; set; }
        public int TherapyCount { get; set; }
        public int OperationCount { get; set; }
        public int PriceCount { get; set; }
    }

    public class DepartmentPhone
    {
        public string Number { get; set; }
        public string Comment { get; set; }
    }

    public class DepartmentPanorama
    {
        public string Key { get; set; }
    }

    public class DepartmentSection
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int EmployeeCount { get; set; }
        public int DiseaseCount { get; set; }
        public int DiagnosticCount { get; set; }
        public int TherapyCount { get; set; }
        public int OperationCount { get; set; }
        public int PriceCount { get; set; }
    }

    public class Diagnostic
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// DepartmentName travels with DepartmentId, so a list can show it without a separate
        /// department lookup; nothing here keeps the two consistent.
        /// </summary>
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public bool IsConsult { get; set; }
        public int ImageCount { get; set; }
        public int EquipmentCount { get; set; }
        public int DiseaseCount { get; set; }
        public int PriceCount { get; set; }
    }

    public class Disease
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int ImageCount { get; set; }
        public int DiagnosticCount { get; set; }
        public int TherapyCount { get; set; }
        public int OperationCount { get; set; }
    }

    public class Employee
    {
        public int Id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// FullName is a separate property, not built from LastName, FirstName and MiddleName, so
        /// it can differ from them.
        /// </summary>
        public string FullName { get; set; }
        public string Position { get; set; }
        public string FullPositionWithTitle { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        /// <summary>
        /// Holds whole Department objects alongside the single DepartmentId and DepartmentName, so
        /// one employee can be given several departments; the list is null unless set.
        /// </summary>
        public List<Department> Departments { get; set; }
        public bool IsConsult { get; set; }
        public int ImageCount { get; set; }
        public int OperationCount { get; set; }
        public int PriceCount { get; set; }
    }

    public class EmployeeExamPrice
    {
        public int EmployeeId { get; set; }
        /// <summary>
        /// Prices are decimal so amounts stay exact in base ten, as with every money value in these
        /// models.
        /// </summary>
        public decimal FirstExamPrice { get; set; }
        public decimal SecondExamPrice { get; set; }
    }

    public class Equipment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        /// <summary>
        /// SectionName appears only on Equipment among these entries, and there is no matching
        /// section id.
        /// </summary>
        public string SectionName { get; set; }
        public int ImageCount { get; set; }
        public int DiagnosticCount { get; set; }
        public int TherapyCount { get; set; }
        public int OperationCount { get; set; }
    }

    public class Operation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public int ImageCount { get; set; }
        public int EquipmentCount { get; set; }
        public int DiseaseCount { get; set; }
        public int PriceCount { get; set; }
    }

    public class Therapy
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public int ImageCount { get; set; }
        public int EquipmentCount { get; set; }
        public int DiseaseCount { get; set; }
        public int PriceCount { get; set; }
    }

    /// <summary>
    /// Price pairs a name with an amount and carries no id or link to the entry it belongs to.
    /// </summary>
    public class Price
    {
        public string Name { get; set; }
        public decimal PriceValue { get; set; }
    }

    /// <summary>
    /// EmployeeSchedule and DiagnosticSchedule have the same shape and differ only in the id they
    /// refer to; each is one time span with a flag.
    /// </summary>
    public class EmployeeSchedule
    {
        public int EmployeeId { get; set; }
        /// <summary>
        /// From and To are plain DateTime values, so their time zone is whatever Kind the sender or
        /// deserializer gave them, and no rule here orders them.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public bool IsAvailable { get; set; }
    }

    public class DiagnosticSchedule
    {
        public int DiagnosticId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public bool IsAvailable { get; set; }
    }
}
