/*
 * Groups list items under string titles taken from GetGroupTitle and draws each title with a
 * header cell whose look is chosen by GroupStyle. GetGroups builds one TitleGroup per distinct
 * title; the header cell binds its label to Title and hides itself when the title is null.
 */
namespace Bririvo.Pages.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimevex.Mobile.Forms;
    using Bririvo.Data.Model;
    using Xamarin.Forms;

    public abstract class ListGroupedByTitleBase<T> : ListGroupedBase<T, TitleGroup<T>>
    {
        public enum GroupStyle { Small, Large };

        private GroupStyle _style;

        public ListGroupedByTitleBase(GroupStyle style, bool isCheckLastLoaded) : base(isCheckLastLoaded)
        {
            _style = style;
        }

        protected override DataTemplate GetGroupHeaderTemplate()
        {
            // The lambda reads _style only when a header cell is made, after the constructor has
            // stored it, although the base constructor requests this template before that
            // assignment.
            return new DataTemplate(() => new GroupCell(_style));
        }

        protected override List<TitleGroup<T>> GetGroups(List<T> data)
        {
            var ret = new List<TitleGroup<T>>();

            // Groups follow the order in which titles first appear and keep item order within
            // each: titles A, B, A give group A with items one and three, then B with item two.
            // GetGroupTitle is called again for every item for each title.
            foreach (var title in data.Select(o => this.GetGroupTitle(o)).Distinct())
            {
                var group = new TitleGroup<T>(title);

                foreach (var item in data.Where(o => this.GetGroupTitle(o) == title))
                {
                    group.Add(item);
                }

                ret.Add(group);
            }

            return ret;
        }

        protected virtual string GetGroupTitle(T item)
        {
            throw new NotImplementedException();
        }

        private class GroupCell : ViewCell
        {
            private GroupStyle _style;

            public GroupCell(GroupStyle style)
            {
                _style = style;

                var label = new Label { };
                label.SetBinding(Label.TextProperty, new Binding("Title"));

                var cont = new ContentView
                {
                    Padding = new Thickness(Styles.Padding, 5),
                    Content = label
                };
                // A null title hides the header container; an empty string still shows it.
                cont.SetBinding(ContentView.IsVisibleProperty, new Binding("Title", converter: new IsVisibleConverter()));

                // Small headers are 30 high with small white text on the accent color; Large ones
                // are 50 high, use the title style, sit at the bottom and have no vertical
                // padding.
                if (style == GroupStyle.Small)
                {
                    this.Height = 30;
                    label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    label.VerticalOptions = LayoutOptions.Center;
                    label.TextColor = Color.White;

                    cont.BackgroundColor = Styles.Colors.PrimaryAccent;
                    cont.Padding = new Thickness(Styles.Padding, 5);
                }
                else if (style == GroupStyle.Large)
                {
                    this.Height = 50;
                    label.Style = Styles.GetStyle(Styles.Name.LabelTitle);
                    label.VerticalOptions = LayoutOptions.End;

                    cont.BackgroundColor = Color.White;
                    cont.Padding = new Thickness(Styles.Padding, 0);
                }

                this.View = cont;
            }

            private class IsVisibleConverter : IValueConverter
            {
                public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    return value != null;
                }

                public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }
        }
    }
}
