/*
 * Shows a price list as a two-column grid of names and bold prices inside a scroll view. Both the
 * first load and later data changes rebuild the whole grid from Data and replace the page content.
 */
namespace Bririvo.Pages.Base
{
    using System.Threading.Tasks;
    using Brimevex.Mobile.Forms;
    using Bririvo.WebApi.Shared.Data.Model;
    using Xamarin.Forms;

    public abstract class PricesBase : ContentPageBase<System.Collections.Generic.List<Price>>
    {
        public PricesBase() : base(true)
        {
            this.Title = "Стоимость услуг";
        }

        protected override async Task DataLoadedAsync()
        {
            this.ShowData();
        }

        protected override async Task DataChangedAsync()
        {
            this.ShowData();
        }

        private void ShowData()
        {
            // The star column gives names the remaining width, while the auto column sizes to the
            // widest price.
            var grid = new Grid
            {
                RowSpacing = Styles.Spacing * 2,
                ColumnSpacing = Styles.Spacing,
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    }
            };

            // Each price gets its own auto-height row, so a row grows with a name that wraps.
            for (int i = 0; i < this.Data.Data.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                grid.Children.Add(new Label { Text = this.Data.Data[i].Name, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }, 0, i);
                // The "### ### ##0" format groups digits by three with spaces, so 1250000 becomes
                // "1 250 000р." and 0 becomes "0р.". Trim removes the leading spaces left by unused
                // positions in shorter numbers.
                grid.Children.Add(new Label { Text = $"{this.Data.Data[i].PriceValue.ToString("### ### ##0").Trim()}р.", FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }, 1, i);
            }

            // The grid is built on the calling thread but assigned to Content on the main thread,
            // so ShowData works from either hook whatever thread it runs on.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Content = new ScrollView
                {
                    Padding = Styles.Padding,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = grid,
                };
            });
        }
    }
}
