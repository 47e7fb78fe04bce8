// Stand-in for XamForms.Controls.Calendar, which no registry here serves. Only the members the app
// calls. A month grid of plain Buttons whose Text is the day number (days of the shown month only),
// under a row with a "<" Button, the month title Label and a ">" Button. A day with a SpecialDate is
// enabled only when that SpecialDate is Selectable, any other day only when DisableAllDates is false.
// The border and font settings are kept but not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
    }

    public class SpecialDate
    {
        public SpecialDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        public bool Selectable { get; set; }
    }

    public class Calendar : ContentView
    {
        private static readonly string[] MonthNames = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
        private static readonly string[] DayNames = { "Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб" };

        private readonly Label _title = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
        private readonly Button _previous = new Button { Text = "<" };
        private readonly Button _next = new Button { Text = ">" };
        private readonly Grid _days = new Grid();
        private DateTime _startDate = DateTime.Today;
        private DayOfWeek _startDay = DayOfWeek.Sunday;
        private DateTime? _selectedDate;
        private bool _disableAllDates;

        public Calendar()
        {
            _previous.Clicked += (sender, e) => StartDate = StartDate.AddMonths(-1);
            _next.Clicked += (sender, e) => StartDate = StartDate.AddMonths(1);
            for (int i = 0; i < 7; i++)
                _days.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Content = new StackLayout
            {
                Children = {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _previous, _title, _next } },
                    _days
                }
            };
            ChangeCalendar();
        }

        public event EventHandler<DateTimeEventArgs> DateClicked;

        /// <summary>The day buttons of the shown month, in date order.</summary>
        public List<Button> DayButtons { get; } = new List<Button>();

        public DayOfWeek StartDay { get => _startDay; set { _startDay = value; ChangeCalendar(); } }

        /// <summary>Any day of the shown month.</summary>
        public DateTime StartDate { get => _startDate; set { _startDate = value; ChangeCalendar(); } }

        public DateTime? SelectedDate { get => _selectedDate; set { _selectedDate = value?.Date; ChangeCalendar(); } }

        public List<DateTime> SelectedDates { get; } = new List<DateTime>();

        public ICollection<SpecialDate> SpecialDates { get; } = new List<SpecialDate>();

        public bool DisableAllDates { get => _disableAllDates; set { _disableAllDates = value; ChangeCalendar(); } }

        public int OuterBorderWidth { get; set; }
        public int BorderWidth { get; set; }
        public int SelectedBorderWidth { get; set; }
        public int DisabledBorderWidth { get; set; }
        public Color BorderColor { get; set; }
        public Color SelectedBorderColor { get; set; }
        public Color DisabledBorderColor { get; set; }
        public double DatesFontSize { get; set; }
        public double SelectedFontSize { get; set; }
        public double DisabledFontSize { get; set; }
        public FontAttributes SelectedFontAttributes { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color SelectedBackgroundColor { get; set; }
        public Color DisabledTextColor { get; set; }
        public Color DisabledBackgroundColor { get; set; }
        public Color TitleLeftArrowTextColor { get; set; }
        public Color TitleRightArrowTextColor { get; set; }

        /// <summary>Redraws after SpecialDates was changed in place.</summary>
        public void RaiseSpecialDatesChanged()
        {
            ChangeCalendar();
        }

        private void ChangeCalendar()
        {
            var first = new DateTime(_startDate.Year, _startDate.Month, 1);
            _title.Text = $"{MonthNames[first.Month - 1]} {first.Year}";
            _days.Children.Clear();
            DayButtons.Clear();
            for (int i = 0; i < 7; i++)
                _days.Children.Add(new Label { Text = DayNames[((int)_startDay + i) % 7], HorizontalTextAlignment = TextAlignment.Center }, i, 0);

            int offset = ((int)first.DayOfWeek - (int)_startDay + 7) % 7;
            for (var date = first; date.Month == first.Month; date = date.AddDays(1))
            {
                var day = date;
                var special = SpecialDates.FirstOrDefault(o => o.Date.Date == day);
                var button = new Button
                {
                    Text = day.Day.ToString(),
                    IsEnabled = special != null ? special.Selectable : !_disableAllDates,
                };
                if (day == _selectedDate)
                {
                    button.TextColor = SelectedTextColor;
                    button.BackgroundColor = SelectedBackgroundColor;
                }
                else if (!button.IsEnabled)
                {
                    button.TextColor = DisabledTextColor;
                    button.BackgroundColor = DisabledBackgroundColor;
                }
                button.Clicked += (sender, e) => OnDayClicked(day);
                int cell = offset + day.Day - 1;
                _days.Children.Add(button, cell % 7, cell / 7 + 1);
                DayButtons.Add(button);
            }
        }

        private void OnDayClicked(DateTime day)
        {
            SelectedDates.Clear();
            SelectedDates.Add(day);
            SelectedDate = day;
            DateClicked?.Invoke(this, new DateTimeEventArgs { DateTime = day });
        }
    }
}
