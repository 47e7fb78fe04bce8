/*
 * Supplies the equipment-specific hooks for a grouped, searchable list page built on
 * ListGroupedByTitleBase. Each Equipment row is drawn by the nested ListCell. Rows are kept or
 * dropped by a case-insensitive name match against the search bar and grouped under their
 * department or section name. Tapping a row opens EquipmentDetails for that item's Id. Subclasses
 * choose through the constructor whether the search bar is shown.
 */
using System.Linq;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages.Base
{
    public abstract class EquipmentsBase : ListGroupedByTitleBase<Equipment>
    {
        public EquipmentsBase(bool isSearchVisible, bool isCheckLastLoaded)
            : base(GroupStyle.Small, isCheckLastLoaded)
        {
            SearchBar.IsVisible = isSearchVisible;
            SearchBar.Placeholder = "Наименование";
        }

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(ListCell));
        }

        protected override void SelectItem(Equipment item)
        {
            Navigation.PushAsync(new EquipmentDetails(item.Id));
        }

        protected override bool IsFilteredItem(Equipment item)
        {
            // An empty or null search text keeps every item; otherwise both sides are lowercased,
            // so searching "pump" matches a name "Water PUMP 3".
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(Equipment item)
        {
            // Falls back to SectionName only when DepartmentName is null; an empty department name
            // is still used as the group title.
            return item.DepartmentName ?? item.SectionName;
        }

        private class ListCell : ViewCell
        {
            public ListCell()
            {
                var image = new FFImageLoading.Forms.CachedImage()
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png")
                };
                image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation(10, FFImageLoading.Transformations.CornerTransformType.AllCut));
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding(nameof(Equipment.ImageUrl), converter: new Data.Converters.ImageUrlConverter()));

                var label = new Label()
                {
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(Equipment.Name));

                View = new StackLayout()
                {
                    Padding = Styles.Padding,
                    Spacing = Styles.Spacing,
                    Orientation = StackOrientation.Horizontal,
                    Children = { image, label }
                };
            }
        }
    }
}
