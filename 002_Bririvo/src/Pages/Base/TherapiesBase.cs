/*
 * Lists therapies grouped by department under small headers, with a visible search bar that
 * filters by name. Tapping a therapy pushes its details page by Id; each row shows a rounded
 * 50-unit image, always visible, beside the name.
 */
namespace Bririvo.Pages.Base
{
    using Bririvo.WebApi.Shared.Data.Model;
    using Bririvo.Data.Converters;
    using Xamarin.Forms;

    public abstract class TherapiesBase : ListGroupedByTitleBase<Therapy>
    {
        public TherapiesBase(bool isCheckLastLoaded) : base(GroupStyle.Small, isCheckLastLoaded)
        {
            this.SearchBar.IsVisible = true;
            this.SearchBar.Placeholder = "Наименование";
        }

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(() => new ListCell());
        }

        protected override void SelectItem(Therapy item)
        {
            this.Navigation.PushAsync(new TherapyDetails(item.Id));
        }

        protected override bool IsFilteredItem(Therapy item)
        {
            // Empty search text keeps all items; otherwise lower-cased names are tested for the
            // lower-cased text as a substring, so "ab" matches "CAB".
            return string.IsNullOrEmpty(this.SearchBar.Text) || item.Name.ToLower().Contains(this.SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(Therapy item)
        {
            // Therapies with the same DepartmentName fall into one group, ordered by first
            // appearance.
            return item.DepartmentName;
        }

        /// <summary>
        /// Unlike the operations cell, this one has no option to hide the image.
        /// </summary>
        private class ListCell : ViewCell
        {
            public ListCell()
            {
                var image = new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png")
                };
                image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation(10, FFImageLoading.Transformations.CornerTransformType.AllRounded));
                // The image source binds to ImageUrl through ImageUrlConverter, and NoImage.png is
                // shown while it loads.
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ImageUrl", converter: new ImageUrlConverter()));

                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("Name"));

                this.View = new StackLayout
                {
                    Padding = Styles.Padding,
                    Spacing = Styles.Spacing,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        image,
                        label
                    }
                };
            }
        }
    }
}
