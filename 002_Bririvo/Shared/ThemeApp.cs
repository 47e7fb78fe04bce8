// Shared models of the clinic's Web API (branded theme app settings), used by the app and by the clinic server replacement.
using System.Collections.Generic;

namespace Bririvo.WebApi.Shared.Data.ThemeAppModel
{
    /// <summary>
    /// Holds no logic: every member is an auto-property set by whoever fills it.
    /// </summary>
    public class Settings
    {
        public string AppName { get; set; }
        public string AboutTitle { get; set; }
        /// <summary>
        /// A plain int, so 0 when unset; nothing here ties it to an Article, which has no Id.
        /// </summary>
        public int AboutArticleId { get; set; }
        public string MenuHeaderImageUrl { get; set; }
        /// <summary>
        /// Each Show flag is a plain bool, so one that is never set reads as false.
        /// </summary>
        public bool ShowDiseases { get; set; }
        public bool ShowOperations { get; set; }
        public bool ShowTherapies { get; set; }
        public bool ShowDiagnostics { get; set; }
        public bool ShowDiseasePics { get; set; }
        public bool ShowOperationPics { get; set; }
        /// <summary>
        /// Both lists have no initializer and stay null unless set.
        /// </summary>
        public List<SettingsDepartmentSection> DepartmentSections { get; set; }
        public List<SettingsDepartment> Departments { get; set; }

        /// <summary>
        /// Every colour is a string with no format enforced here. Turning it into a colour is up to
        /// the code that reads it, and any of them may be null.
        /// </summary>
        public string PrimaryAccentColor { get; set; }
        public string BackgroundColor { get; set; }
        public string NavbarBackgroundColor { get; set; }
        public string NavbarTextColor { get; set; }
        public string MenuBackgroundColor { get; set; }
        public string MenuHeaderBackgroundColor { get; set; }
        public string MenuGroupHeaderBackgroundColor { get; set; }
        public string MenuGroupHeaderTextColor { get; set; }
        public string MenuItemBackgroundColor { get; set; }
        public string MenuItemTextColor { get; set; }
        public string MenuSelectedItemBackgroundColor { get; set; }
        public string MenuSelectedItemTextColor { get; set; }
        public string PrimaryButtonBackgroundColor { get; set; }
        public string PrimaryButtonTextColor { get; set; }
        public string SecondaryButtonBackgroundColor { get; set; }
        public string SecondaryButtonTextColor { get; set; }
        public string DisabledButtonBackgroundColor { get; set; }
        public string DisabledButtonTextColor { get; set; }
        public string TextColor { get; set; }
        public string TextMutedColor { get; set; }
        public string TextTitleColor { get; set; }
        public string TextSubtitleColor { get; set; }
        public string TextFormSubtitleColor { get; set; }
        public string TextErrorColor { get; set; }
        public string TextLinkColor { get; set; }
        public string TextListItemTitleColor { get; set; }
        public string EntryTextColor { get; set; }
        public string DoctorPanelBackgroundColor { get; set; }
        public string MessagePanelBackgroundColor { get; set; }
    }

    /// <summary>
    /// SettingsDepartmentSection and SettingsDepartment have the same shape: an id, a name and a
    /// GroupName. Items that share a GroupName are not grouped by anything in this file.
    /// </summary>
    public class SettingsDepartmentSection
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    public class SettingsDepartment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
    }
}
