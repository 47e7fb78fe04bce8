/*
 * Shows the details page for one department section, loaded by id through the departments
 * repository, and builds its menu of links to related lists. The title and description come from
 * the loaded section, and no image is shown. The menu holds only the entries whose related count
 * on the section is above zero, and each entry opens a list filtered by the section's id.
 */
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DepartmentSectionDetails : ItemDetailsBase<DepartmentSection>
	{
        /// <summary>
        /// The loader lambda receives width, height and exactSize but forwards only the section id,
        /// the refresh flag and the cache callback. This matches GetImageUrl returning null, since
        /// the page has no image to size.
        /// </summary>
        public DepartmentSectionDetails(int sectionId)
            : base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) => 
                Bririvo.Data.Repository.Departments.GetSectionDetails(
                    sectionId: sectionId,
                    refreshData: refresh,
                    onCacheRefreshed: onCacheRefreshed), true)
		{
		}

        #region Implementation

        protected override string GetTitle()
        {
            return Data.Data.Name;
        }

        protected override string GetDescription()
        {
            return Data.Data.Description;
        }

        protected override string GetImageUrl()
        {
            return null;
        }

        /// <summary>
        /// The checks run in a fixed order, so the menu entries appear in that order. With every
        /// count at zero the menu comes back empty. Each GetPage lambda builds its page only when
        /// it is invoked, and it captures the section that was loaded when the menu was built.
        /// </summary>
        protected override MenuList GetMenu(Page page)
        {
            var menu = new MenuList(page);

            var section = Data.Data;

            if (section.EmployeeCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Врачи и специалисты",
                    GetPage = () => new EmployeesByDepartmentSection(section.Id, false, false, true),
                });
            }

            if (section.DiseaseCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Специализация на заболеваниях",
                    GetPage = () => new DiseasesByDepartmentSection(section.Id),
                });
            }

            if (section.DiagnosticCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Методы диагностики",
                    GetPage = () => new DiagnosticsByDepartmentSection(section.Id),
                });
            }

            if (section.TherapyCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Методы лечения",
                    GetPage = () => new TherapiesByDepartmentSection(section.Id),
                });
            }

            if (section.OperationCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Операции",
                    GetPage = () => new OperationsByDepartmentSection(section.Id),
                });
            }

            if (section.PriceCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Стоимость услуг",
                    GetPage = () => new PricesByDepartmentSection(section.Id),
                });
            }

            return menu;
        }

        #endregion
	}
}
