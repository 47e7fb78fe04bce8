/*
 * Lists departments grouped under their parent departments, with a search bar that filters by
 * name. After each load, every department that is the parent of another is taken out of the list
 * and kept in a dictionary by id. The remaining departments are grouped under their parent's name.
 * Selecting a department opens its details page, and each row shows a rounded image next to a
 * shortened name and short description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Data.Converters;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class Departments : ListGroupedByTitleBase<Department>
	{
		public Departments()
            : base(GroupStyle.Small, true)
		{
            Title = "Отделения";

            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Наименование отделения";
		}

        /// <summary>
        /// Images are requested at 200 by 200 with exactSize set, while the row draws them in a 100
        /// by 100 view.
        /// </summary>
        protected override async Task<DataContainer<List<Department>>> GetDataAsync(bool refresh, DataQuery<List<Department>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            var list = await Bririvo.Data.Repository.Departments.GetList(
                width: 200,
                height: 200,
                exactSize: true,
                refreshData: refresh,
                onDownloadStarted: () => DownloadStarted(),
                onDownloadEnded: () => DownloadEnded(),
                onCacheRefreshed: onCacheRefreshed);

            // A failed load is passed on as null, so the list shows its failure message.
            if (list == null) return null;

            _groups = new Dictionary<int, Department>();

            // A department counts as a group when its Id equals the ParentId of any department in
            // the loaded list. For example, with A (Id 1) and with B and C (ParentId 1), only A is
            // added. Dictionary.Add throws if two such parents share an Id.
            foreach (Department parent in list.Data.Where(o => list.Data.Select(o1 => o1.ParentId).Contains(o.Id)))
            {
                _groups.Add(parent.Id, parent);
            }

            // Group departments are removed from the list handed back, so a parent appears only as
            // a group title and never as a row. In the example the rows are B and C, and the
            // Source and Date of the loaded container are kept.
            return new DataContainer<List<Department>>(
                list.Data.Where(o => !_groups.Select(o1 => o1.Key).Contains(o.Id)).ToList(),
                list.Source,
                list.Date);
        }

        #region Implementation

        /// <summary>
        /// This dictionary is rebuilt on each load. GetGroupTitle reads it, so group titles depend
        /// on GetDataAsync having completed at least once.
        /// </summary>
        private Dictionary<int, Department> _groups;

        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(ListCell));
        }

        protected override void SelectItem(Department item)
        {
            Navigation.PushAsync(new DepartmentDetails(item.Id));
        }

        /// <summary>
        /// Matches the search text anywhere in the name and ignores case by lowering both sides. An
        /// empty or null search text lets every department through.
        /// </summary>
        protected override bool IsFilteredItem(Department item)
        {
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        protected override string GetGroupTitle(Department item)
        {
            // Finds the parent among the groups by ParentId. SingleOrDefault gives null when no
            // group matches, and the ?. then turns that into a null title.
            return _groups.Where(o => o.Key == item.ParentId).Select(o => o.Value).SingleOrDefault()?.Name;
        }

        #region ListCell

        /// <summary>
        /// Places the image on the left, with the name and description stacked and vertically
        /// centred beside it. All three views are bound by property path to ImageUrl, Name and
        /// ShortDescription.
        /// </summary>
        class ListCell : ViewCell
        {
            public ListCell()
            {
                var image = new CachedImage
                {
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 100,
                    HeightRequest = 100,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                };
                // Rounds all four corners of the image with a corner size of 10.
                image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation(
                    10,
                    FFImageLoading.Transformations.CornerTransformType.AllRounded));
                image.SetBinding(CachedImage.SourceProperty, new Binding
                {
                    Path = "ImageUrl",
                    Converter = new ImageUrlConverter(),
                });

                var labelName = new Label { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) };
                labelName.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Name",
                    Converter = new NameConverter(),
                });

                var labelDescription = new Label { Style = Styles.GetStyle(Styles.Name.LabelMicroGray) };
                labelDescription.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "ShortDescription",
                    Converter = new DescriptionConverter(),
                });

                View = new StackLayout
                {
                    Padding = Styles.Padding,
                    Spacing = Styles.Spacing,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        image,
                        new StackLayout
                        {
                            Spacing = 5,
                            VerticalOptions = LayoutOptions.Center,
                            Children =
                            {
                                labelName,
                                labelDescription,
                            }
                        },
                    }
                };
            }

            /// <summary>
            /// Passes the name to TextHelpers.GetChunk with 60. ConvertBack throws because these
            /// bindings only carry values from the item to the label.
            /// </summary>
            private class NameConverter : IValueConverter
            {
                public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    return Brimevex.Global.TextHelpers.GetChunk((string)value, 60);
                }

                public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }

            private class DescriptionConverter : IValueConverter
            {
                public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    string text = (string)value;
                    // A null description stays null instead of reaching GetChunk, which is given
                    // 100 here.
                    if (text == null)
                        return null;
                    return Brimevex.Global.TextHelpers.GetChunk(text, 100);
                }

                public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }
        }

        #endregion

        #endregion
	}
}
