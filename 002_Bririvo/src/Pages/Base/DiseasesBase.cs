/*
 * Shows a searchable list of diseases on top of ListBase<Disease>, supplying the row template, the
 * filter and the tap action. Each row binds to a Disease, showing its name and, if the constructor
 * asked for it, a rounded thumbnail. Tapping a row opens its details page by id.
 */
using System;
using System.Collections.Generic;
using Brimevex.Mobile;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.WebApi.Shared.Data.Model;
using Bririvo.Data.Converters;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Brimevex.Global;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brimevex.Mobile.Forms;
using System.Linq;
using FFImageLoading.Work;

namespace Bririvo.Pages.Base
{
    public abstract class DiseasesBase : ListBase<Disease>
    {
        /// <summary>
        /// Fixed at construction and read by the template factory each time a row is created, so it
        /// applies the same way to every row.
        /// </summary>
        private bool _showImages;

        public DiseasesBase(bool isCheckLastLoaded, bool showImages) : base(isCheckLastLoaded)
        {
            _showImages = showImages;

            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Наименование";
        }

        protected override DataTemplate GetItemTemplate() => new DataTemplate(() => new ListCell(_showImages));
        protected override void SelectItem(Disease item) => Navigation.PushAsync(new DiseaseDetails(item.Id));
        /// <summary>
        /// An empty search shows every item; otherwise both sides are lower-cased and matched
        /// anywhere in the name, so "flu" matches "Influenza".
        /// </summary>
        protected override bool IsFilteredItem(Disease item) => string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());

        class ListCell : ViewCell
        {
            public ListCell(bool showImages)
            {
                // The image is always added to the row and only hidden when images are off, so the
                // layout is the same in both modes; the placeholder shows until the converted URL
                // loads, and corners are rounded by 10.
                var image = new CachedImage
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                    Transformations = new List<ITransformation>
                    {
                        new CornersTransformation(10, CornerTransformType.AllRounded),
                    },
                    IsVisible = showImages
                };
                // The bound ImageUrl passes through ImageUrlConverter before it becomes the image
                // source.
                image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(Disease.ImageUrl), converter: new ImageUrlConverter()));

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Disease.Name)));

                View = new StackLayout
                {
                    Padding = Styles.Padding,
                    Spacing = Styles.Spacing,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        image,
                        titleLabel
                    }
                };
            }
        }
    }
}
