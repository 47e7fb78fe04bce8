/*
 * Shows one diagnostic method loaded by id, with an add-to-cart header, its image and a menu of
 * related lists. When IsConsult is set, it also shows a button that puts the diagnostic into the
 * consultation cart and opens the cart. The gallery, equipment, disease and price entries appear
 * only when their counts are above zero, while the department entry is always added.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class DiagnosticDetails : ItemDetailsBase<Diagnostic>
    {
        /// <summary>
        /// Unlike the section details page, this loader forwards width, height and exactSize,
        /// because this page shows the diagnostic's ImageUrl.
        /// </summary>
        public DiagnosticDetails(int diagnosticId)
            : base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) => 
                Bririvo.Data.Repository.Diagnostics.GetDetails(
                    diagnosticId: diagnosticId,
                    width: width,
                    height: height,
                    exactSize: exactSize,
                    refreshData: refresh,
                    onCacheRefreshed: onCacheRefreshed), true)
		{
		}

        #region Implementation

        protected override async Task<View> GetHeaderAsync()
        {
            // The header wraps the loaded diagnostic, so it must be requested only after Data
            // holds a result.
            return new AddToCart(Data.Data);
        }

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

            var diagnostic = Data.Data;

            if (diagnostic.ImageCount > 0)
            {
                // The gallery gets its own loader, which fetches this diagnostic's images at the
                // size and refresh setting that the gallery passes in. Nothing is loaded until the
                // entry is opened.
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Фотогалерея",
                    GetPage = () => new ImageGallery((width, height, exactSize, refresh) => Bririvo.Data.Repository.Diagnostics.GetImages(
                        diagnosticId: diagnostic.Id,
                        width: width,
                        height: height,
                        exactSize: exactSize,
                        refreshData: refresh)),
                });
            }

            if (diagnostic.EquipmentCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Используемое оборудование и технологии",
                    GetPage = () => new EquipmentsByDiagnostic(diagnostic.Id),
                });
            }

            if (diagnostic.DiseaseCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Выполняется при заболеваниях",
                    GetPage = () => new DiseasesByDiagnostic(diagnostic.Id),
                });
            }

            if (diagnostic.PriceCount > 0)
            {
                menu.Items.Add(new MenuList.MenuItem
                {
                    Text = "Стоимость услуг",
                    GetPage = () => new PricesByDiagnostic(diagnostic.Id),
                });
            }

            // This entry is added without a check, so every diagnostic menu ends with a link to
            // its department, found by DepartmentId.
            menu.Items.Add(new MenuList.MenuItem
            {
                Text = "Об отделении",
                GetPage = () => new DepartmentDetails(diagnostic.DepartmentId),
            });

            return menu;
        }

        protected override List<Button> GetActionButtons()
        {
            // When IsConsult is false the method returns null rather than an empty list.
            if (!Data.Data.IsConsult)
                return null;

            var buttonConsultance = new Button { Text = "Записаться на это исследование" };
            // The handler reads Data.Data at click time, so it uses whatever item the page holds
            // at that moment. The cart save is awaited before navigation, so the cart page opens
            // only after the item, tagged with Type "Diagnostic", is stored.
            buttonConsultance.Clicked += async (sender, e) =>
            {
                await App.Db.SaveToCartAsync(new Bririvo.Data.Db.CartItem
                {
                    Type = "Diagnostic",
                    Id = Data.Data.Id,
                    Title = Data.Data.Name,
                    ImageUrl = Data.Data.ImageUrl,
                });
                await Navigation.PushAsync(new ConsultationCart());
            };
            return new List<Button>() { buttonConsultance };
        }

        #endregion
    }
}
