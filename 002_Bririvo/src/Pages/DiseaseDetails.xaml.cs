/*
 * Shows one disease loaded by id with its title, description and image. Its menu has gallery,
 * diagnostics, therapies and operations entries, and each one appears only when the matching count
 * on the disease is above zero. Every entry opens a list filtered by the disease id.
 */
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DiseaseDetails : ItemDetailsBase<Disease>
	{
        /// <summary>
        /// The loader forwards the requested image width, height and exactSize along with the
        /// disease id, the refresh flag and the cache callback.
        /// </summary>
        public DiseaseDetails(int diseaseId)
            : base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) =>
                Bririvo.Data.Repository.Diseases.GetDetails(
                    diseaseId: diseaseId,
                    width: width,
                    height: height,
                    exactSize: exactSize,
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
            return Data.Data.ImageUrl;
        }

        protected override MenuList GetMenu(Page page)
        {
            var menu = new MenuList(page);

            var disease = Data.Data;

            if (disease.ImageCount > 0)
            {
                // The gallery loader is created along with the menu, but it runs only when the
                // gallery page calls it with its own size and refresh values.
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Фотогалерея",
                    GetPage = () => new ImageGallery((width, height, exactSize, refresh) => Bririvo.Data.Repository.Diseases.GetImages(
                        diseaseId: disease.Id,
                        width: width,
                        height: height,
                        exactSize: exactSize,
                        refreshData: refresh)),
                });
            }

            if (disease.DiagnosticCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Методы диагностики",
                    GetPage = () => new DiagnosticsByDisease(disease.Id),
                });
            }

            if (disease.TherapyCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Методы лечения",
                    GetPage = () => new TherapiesByDisease(disease.Id),
                });
            }

            if (disease.OperationCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Операции",
                    GetPage = () => new OperationsByDisease(disease.Id),
                });
            }

            // With every count at zero this returns an empty menu, because unlike the diagnostic
            // page no entry here is added without a check.
            return menu;
        }

        #endregion
    }
}
