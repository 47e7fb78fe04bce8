/*
 * Detail page for one therapy. The constructor hands ItemDetailsBase a loader lambda that captures
 * therapyId and forwards the requested image size and refresh options to the repository. The
 * overrides read the title, description and image from the loaded Data.Data. They then build a
 * menu whose optional entries appear only when the therapy reports a positive count for them.
 */
using Brimevex.Global;
using Brimevex.Mobile;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

/// <summary>
/// Методы лечения
/// </summary>
namespace Bririvo.Pages
{
    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapyDetails : ItemDetailsBase<Therapy>
    {
        #region ItemDetailsBase

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="therapyId">ID метода лечения</param>
        public TherapyDetails(int therapyId) 
            : 
            base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) => Repository.Therapies.GetDetails(therapyId, width, height, exactSize, refresh, null, null, onCacheRefreshed), true)
        {
        }

        #endregion ItemDetailsBase

        #region Overrides

        /// <summary>
        /// All three getters dereference Data.Data, so they need a loaded, non-null container.
        /// </summary>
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

        /// <summary>
        /// Each page is built lazily through GetPage, so a page is only created when its menu item
        /// is chosen.
        /// </summary>
        protected override MenuList GetMenu(Page page)
        {
            var menu = new MenuList(page);

            // The local copy keeps the menu lambdas bound to this therapy even if Data is replaced
            // later by a cache refresh.
            var therapy = Data.Data;

            // Example: with ImageCount 0 and PriceCount 3, the gallery entry is left out while the
            // price entry is added.
            if (therapy.ImageCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Фотогалерея",
                    GetPage = () =>
                    {
                        // The gallery loader passes null for the three trailing repository
                        // arguments, so no cache-refresh callback is supplied for images.
                        return new ImageGallery((width, height, exactSize, refresh) =>
                        {
                            return Repository.Therapies.GetImages(therapy.Id, width, height, exactSize, refresh, null, null, null);
                        });
                    }
                });
            }

            if (therapy.EquipmentCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Используемое оборудование и технологии",
                    GetPage = () => new EquipmentsByTherapy(therapy.Id)
                });
            }

            if (therapy.DiseaseCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Используется при заболеваниях",
                    GetPage = () => new DiseasesByTherapy(therapy.Id)
                });
            }

            if (therapy.PriceCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Стоимость услуг",
                    GetPage = () => new PricesByTherapy(therapy.Id)
                });
            }

            // Added with no count check, so the department link is always the last item.
            menu.Items.Add(new MenuList.MenuItem
            {
                Text = "Об отделении",
                GetPage = () => new DepartmentDetails(therapy.DepartmentId)
            });

            return menu;
        }

        #endregion Overrides
    }
}
