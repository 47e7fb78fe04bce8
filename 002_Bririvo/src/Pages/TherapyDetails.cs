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

        protected override string GetTitle()
        {
            // Data and Data.Data are read without a null check, so these overrides assume the base
            // class calls them only after a successful load.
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
        /// Items appear in a fixed order, and each optional item is added only when its count is
        /// positive, so the user never opens an empty list. "Об отделении" is always added last.
        /// </summary>
        protected override MenuList GetMenu(Page page)
        {
            var m = new MenuList(page);

            // Captured by every GetPage lambda, so the pages they open use the therapy as it was
            // when the menu was built, even if Data is replaced later.
            var t = Data.Data;

            if (t.ImageCount > 0)
            {
                m.Items.Add(new MenuList.MenuItem
                {
                    Text = "Фотогалерея",
                    GetPage = () =>
                    {
                        // The gallery asks for images at its own size and passes its refresh flag
                        // through; no download callbacks are given.
                        return new ImageGallery((width, height, exactSize, refresh) =>
                        {
                            return Repository.Therapies.GetImages(t.Id, width, height, exactSize, refresh, null, null, null);
                        });
                    }
                });
            }

            if (t.EquipmentCount > 0)
            {
                m.Items.Add(new MenuList.MenuItem
                {
                    Text = "Используемое оборудование и технологии",
                    GetPage = () => new EquipmentsByTherapy(t.Id)
                });
            }

            if (t.DiseaseCount > 0)
            {
                m.Items.Add(new MenuList.MenuItem
                {
                    Text = "Используется при заболеваниях",
                    GetPage = () => new DiseasesByTherapy(t.Id)
                });
            }

            if (t.PriceCount > 0)
            {
                m.Items.Add(new MenuList.MenuItem
                {
                    Text = "Стоимость услуг",
                    GetPage = () => new PricesByTherapy(t.Id)
                });
            }

            m.Items.Add(new MenuList.MenuItem
            {
                Text = "Об отделении",
                GetPage = () => new DepartmentDetails(t.DepartmentId)
            });

            return m;
        }

        #endregion Overrides
    }
}
