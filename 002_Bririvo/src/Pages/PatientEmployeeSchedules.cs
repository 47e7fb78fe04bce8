/*
 * Lists the patient's current bookings with doctors and lets them add or cancel one. Each ListCell
 * stacks the doctor's full name over their position, beside a two-line date and a remove button.
 * The button raises ItemDeleted with the row's booking. The constructor's handler confirms with
 * the user, calls RemoveSchedule unless in demo mode, and reloads the list. Selecting a row opens
 * EmployeeDetails for the doctor, and the footer button starts a new booking at
 * DepartmentSectionsPoly.
 */
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using ImageButton = Brimevex.Mobile.Forms.Controls.ImageButton;

namespace Bririvo.Pages
{
    public class PatientEmployeeSchedules
        : ListBase<PatientEmployeeSchedule>
    {
        class ListCell
            : ViewCell
        {
            /// <summary>
            /// Page that owns this cell, needed to reach its ItemDeleted event from the button
            /// handler.
            /// </summary>
            PatientEmployeeSchedules _page;
            Label _nameLabel { get; set; }
            Label _positionLabel;
            Label _dateLabel { get; set; }
            ImageButton _removeButton;

            public ListCell(PatientEmployeeSchedules page)
            {
                _page = page;

                _nameLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) }; _nameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
                // The position label has no style set, so it renders as a plain label under the
                // styled name.
                _positionLabel = new Label(); _positionLabel.SetBinding(Label.TextProperty, new Binding("Position"));
                _dateLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Styles.Colors.PrimaryAccent, HorizontalOptions = LayoutOptions.End }; _dateLabel.SetBinding(Label.FormattedTextProperty, new Binding("Date", converter: new DateConverter()));
                _removeButton = new ImageButton
                {
                    Source = ImageSource.FromFile("Icon_Remove.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start
                }; _removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // The button's CommandParameter is bound to "." above, so it holds the whole
                // PatientEmployeeSchedule of this row. That item is cast back and passed to the
                // page's event, which does nothing if no handler is attached.
                _removeButton.Clicked += (sender, e) => _page.ItemDeleted?.Invoke((PatientEmployeeSchedule)((ImageButton)sender).CommandParameter);


                // The first column is star-sized for the name and position stack, the second is
                // 110 units for the date and the third is 40 units for the button.
                View = new Grid
                {
                    Padding = Styles.Padding,
                    ColumnSpacing = Styles.Spacing / 2,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Children =
                    {
                        { new StackLayout { Children = { _nameLabel, _positionLabel } }, 0, 0 },
                        { _dateLabel, 1, 0 },
                        { _removeButton, 2, 0 }
                    }
                };
            }

            class DateConverter
                : IValueConverter
            {
                public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                {
                    if (value == null)
                        return null;

                    // Renders as two lines, e.g. the 9th at 08:15 gives "09" plus the month name,
                    // then "08:15". A null date shows nothing.
                    return ((DateTime)value).ToString("dd MMMM\nHH:mm");
                }

                public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }
        }

        public PatientEmployeeSchedules()
            : base(true)
        {
            Title = "Текущая запись к врачам";

            Button btnAdd = new Button { Text = "Добавить запись к врачу" }.SetStyle(Styles.Name.ButtonPrimary);
            btnAdd.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new DepartmentSectionsPoly());
            };

            Footer.Padding = new Thickness(Styles.Padding, Styles.Padding / 2);
            Footer.Content = btnAdd;

            // The user must confirm first. A server failure shows an error and skips the reload.
            // Success, or demo mode where no request is made, reloads the list.
            ItemDeleted += async (schedule) =>
            {
                if (await DisplayAlert("Отменить визит?", "Вы уверены, что хотите отменить свою запись к врачу?", "Да, отменить", "Не отменять"))
                {
                    if (!App.User.IsDemoMode)
                    {
                        var result = await Bririvo.Data.Repository.Patient.RemoveSchedule(schedule.Id);
                        if (!result.IsSuccess)
                        {
                            await DisplayAlert("Не удалось отменить визит", "Возникла неизвестная ошибка. Пожалуйста, попробуйте снова. Если проблема повторится, пожалуйста, позвоните в колл-центр.", "Хорошо");
                            return;
                        }
                    }

                    // Reloads with refresh true so the list is requested again after the
                    // cancellation.
                    await LoadDataAsync(true);
                }
            };
        } 

        protected override async Task<DataContainer<List<PatientEmployeeSchedule>>> GetDataAsync(bool refresh, DataQuery<List<PatientEmployeeSchedule>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Patient.GetEmployeeSchedules(
                refresh,
                async () => DownloadStarted(),
                async () => DownloadEnded(),
                onCacheRefreshed);
        }

        protected override DataTemplate GetItemTemplate()
        {
            // Each cell is built with a reference to this page, which a DataTemplate from a type
            // alone could not supply.
            return new DataTemplate(() => new ListCell(this));
        }

        protected override void SelectItem(PatientEmployeeSchedule item)
        {
            // Navigates by the booking's EmployeeId to that doctor's details.
            Navigation.PushAsync(new EmployeeDetails(item.EmployeeId));
        }

        public delegate void ItemDeletedDelegate(PatientEmployeeSchedule schedule);

        /// <summary>
        /// Shared by all cells on the page. The constructor's handler performs the confirmation and
        /// removal.
        /// </summary>
        public event ItemDeletedDelegate ItemDeleted;
    }
}
