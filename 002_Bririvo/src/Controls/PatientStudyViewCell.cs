/*
 * Renders one list row as three stacked labels bound to the row's Name, TypeName and Date
 * properties. The date goes through a nested converter that turns it into a long date string. The
 * view is built once, and the bindings refresh its text whenever the row's BindingContext changes.
 */
using System;
using Xamarin.Forms;
using XamForms.Controls;

namespace Bririvo.Controls
{
	public class PatientStudyViewCell : ViewCell
	{
        private Label _nameLabel { get; set; }
        private Label _typeLabel { get; set; }
        private Label _dateLabel { get; set; }

        public PatientStudyViewCell()
        {
            _nameLabel = new Label 
            { 
                Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) 
            };
            _nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            _typeLabel = new Label();
            _typeLabel.SetBinding(Label.TextProperty, new Binding("TypeName"));

            _dateLabel = new Label 
            {
                Style = Styles.GetStyle(Styles.Name.LabelMicroGray)
            };
            _dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: new DateConverter()));

            View = new StackLayout
            {
                Padding = Styles.Spacing * 2,
                Children =
                {
                    _nameLabel,
                    _typeLabel,
                    _dateLabel,
                }
            };
        }

        class DateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A null value stays null, which leaves the label empty. Any other value must be a
                // DateTime or the cast throws. "D" picks the long date pattern of the current
                // thread's culture, not the culture argument.
                return value == null ? null : ((DateTime)value).ToString("D");
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
