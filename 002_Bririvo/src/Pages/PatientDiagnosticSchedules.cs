/*
 * Lists the patient's current bookings for diagnostic studies and lets them add or cancel one.
 * Each ListCell shows the study name, a two-line date and a remove button. Pressing the button
 * raises the page's ItemDeleted event with that row's item. The handler wired in the constructor
 * asks for confirmation, then removes the schedule through the repository unless the user is in
 * demo mode, and reloads the list. Tapping a row opens DiagnosticDetails, and the footer button
 * opens DiagnosticsConsult to book another study.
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
    public class PatientDiagnosticSchedules
        : ListBase<PatientDiagnosticSchedule>
    {
        class ListCell
            : ViewCell
        {
            /// <summary>
            /// Owning page, set once by the constructor, so the remove button can raise the page's
            /// ItemDeleted event.
            /// </summary>
            PatientDiagnosticSchedules _page;
            Label _nameLabel { get; set; }
            Label _dateLabel { get; set; }
            ImageButton _removeButton;

            public ListCell(PatientDiagnosticSchedules page)
            {
                _page = page;

                _nameLabel = new Label { Style = Styles.GetStyle(Styles.Name.LabelListItemTitle) }; _nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                _dateLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Styles.Colors.PrimaryAccent, HorizontalOptions = LayoutOptions.End }; _dateLabel.SetBinding(Label.FormattedTextProperty, new Binding("Date", converter: new DateConverter()));
                _removeButton = new ImageButton
                {
                    Source = ImageSource.FromFile("Icon_Remove.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start
                }; _removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // CommandParameter is bound to ".", the cell's whole binding context, so the
                // sender carries this row's schedule. With no handler attached, the
                // null-conditional call does nothing.
                _removeButton.Clicked += (sender, e) => _page.ItemDeleted?.Invoke((PatientDiagnosticSchedule)((ImageButton)sender).CommandParameter);

                // The name column takes the remaining width, the date gets a fixed 110 units and
                // the button a fixed 40.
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
                        { _nameLabel, 0, 0 },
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

                    // Day and month name go on the first line and the time on the second, so a
                    // booking on the 5th at 14:30 shows "05" with the month name above "14:30".
                    return ((DateTime)value).ToString("dd MMMM\nHH:mm");
                }

                public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                {
                    throw new NotImplementedException();
                }
            }
        }

        public PatientDiagnosticSchedules()
            : base(true)
        {
            Title = "Текущая запись на исследования";

            Button btnAdd = new Button { Text = "Добавить запись на исследование" }.SetStyle(Styles.Name.ButtonPrimary);
            btnAdd.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new DiagnosticsConsult());
            };

            Footer.Padding = new Thickness(Styles.Padding, Styles.Padding / 2);
            Footer.Content = btnAdd;

            // If removal fails, an error is shown and the handler returns before reloading, so the
            // list keeps its rows. In demo mode nothing is sent and the list is just reloaded.
            ItemDeleted += async (schedule) =>
            {
                if (await DisplayAlert("Отменить визит?", "Вы уверены, что хотите отменить свою запись на исследование?", "Да, отменить", "Не отменять"))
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

                    // Reloads with refresh set to true, the same flag GetDataAsync hands to the
                    // repository.
                    await LoadDataAsync(true);
                }
            };
        } 

        protected override async Task<DataContainer<List<PatientDiagnosticSchedule>>> GetDataAsync(bool refresh, DataQuery<List<PatientDiagnosticSchedule>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            return await Bririvo.Data.Repository.Patient.GetDiagnosticSchedules(
                refresh,
                async () => DownloadStarted(),
                async () => DownloadEnded(),
                onCacheRefreshed);
        }

        protected override DataTemplate GetItemTemplate()
        {
            // A factory is used rather than a cell type, because each ListCell needs this page to
            // raise ItemDeleted.
            return new DataTemplate(() => new ListCell(this));
        }

        protected override void SelectItem(PatientDiagnosticSchedule item)
        {
            // Opens the diagnostic study itself by DiagnosticId, not the booking record.
            Navigation.PushAsync(new DiagnosticDetails(item.DiagnosticId));
        }

        public delegate void ItemDeletedDelegate(PatientDiagnosticSchedule schedule);

        /// <summary>
        /// Raised by the remove button of any cell. The constructor attaches the cancellation
        /// handler.
        /// </summary>
        public event ItemDeletedDelegate ItemDeleted;
    }
}
