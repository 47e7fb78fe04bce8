/*
 * Lists operations grouped by department under small headers, with a visible search bar that
 * filters by name. Tapping an operation pushes its details page by Id, and each row shows a
 * rounded image beside the name, the image hidden when showImages is false.
 */
namespace Bririvo.Pages.Base
{
    using Bririvo.WebApi.Shared.Data.Model;
    using Bririvo.Data.Converters;
    using Xamarin.Forms;

    public abstract class OperationsBase : ListGroupedByTitleBase<Operation>
    {
        private bool _showImages;

        public OperationsBase(bool isCheckLastLoaded, bool showImages) : base(GroupStyle.Small, isCheckLastLoaded)
        {
            _showImages = showImages;

            this.SearchBar.IsVisible = true;
            this.SearchBar.Placeholder = "Наименование";
        }

        protected override DataTemplate GetItemTemplate()
        {
            // The flag is read when each cell is created; it is set only in the constructor.
            return new DataTemplate(() => new ListCell(_showImages));
        }

        protected override void SelectItem(Operation item)
        {
            this.Navigation.PushAsync(new OperationDetails(item.Id));
        }

        protected override bool IsFilteredItem(Operation item)
        {
            // Empty search text keeps every item; otherwise the match is a substring test on
            // lower-cased text, so "abc" matches "xABCy".
            return string.IsNullOrEmpty(this.SearchBar.Text) || item.Name.ToLower().Contains(this.SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(Operation item)
        {
            // Operations with the same DepartmentName share one group, in the order departments
            // first appear.
            return item.DepartmentName;
        }

        private class ListCell : ViewCell
        {
            public ListCell(bool showImages)
            {
                // When showImages is false the image is only hidden; it is still created and its
                // source binding still set.
                var image = new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                    IsVisible = showImages
                };
                image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation(10, FFImageLoading.Transformations.CornerTransformType.AllRounded));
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
