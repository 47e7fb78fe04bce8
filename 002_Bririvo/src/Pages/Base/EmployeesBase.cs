/*
 * Shows a searchable list of employees in one of two modes chosen at construction: a plain row
 * with photo, name and position, or a card that also shows prices and available appointment slots.
 * In schedule mode the DataLoaded handler fetches schedules for the loaded employee ids and then
 * exam prices, stores each on the page, raises the matching delegate and then rebinds the list.
 * Each card's converters read those shared page properties: if the data is already there they
 * render at once, otherwise they subscribe to the delegate and fill in their views when it fires.
 * The card's button puts the employee in the cart and opens the cart page.
 */
using System;
using System.Collections.Generic;
using Brimevex.Mobile;
using Brimevex.Mobile.Data;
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
    public abstract class EmployeesBase : ListBase<Employee>
    {
        /// <summary>
        /// Decides the list background, which row template is used and whether the DataLoaded
        /// handler fetches schedules and prices.
        /// </summary>
        private bool _isShowSchedules;

        public EmployeesBase(bool isShowSchedules, bool isSearchVisible, bool isCheckLastLoaded) : base(isCheckLastLoaded)
        {
            _isShowSchedules = isShowSchedules;

            SearchBar.IsVisible = isSearchVisible;
            SearchBar.Placeholder = "Фамилия, должность, специализация";
            // In schedule mode the light gray background lets the white Frame cards stand apart.
            ListView.BackgroundColor = _isShowSchedules ? Styles.Colors.LightestGray : Color.White;

            // Schedules and prices are fetched only after the list data arrives, because the
            // schedule request needs the loaded employee ids; a failed load (null), an empty list or
            // a page without schedules skips both requests.
            DataLoaded += async items =>
            {
                // Расписание специалистов. Загружаем если это требуется и есть объекты для фильтрации
                if (!isShowSchedules || items == null || !items.Data.Any()) return;

                Schedules = await Repository.Schedules.GetListByEmployees(items.Data.Select(o => o.Id), true);

                // Wakes the card converters that subscribed because Schedules was still null when
                // they ran.
                SchedulesLoaded?.Invoke();

                // Prices are requested only after schedules arrive, so ExamPricesLoaded always
                // fires after SchedulesLoaded within one load.
                ExamPrices = await Repository.Prices.GetListEmployeeExam(false);

                ExamPricesLoaded?.Invoke();

                // By now Schedules and ExamPrices are both set, so any row converted from here on
                // finds the data in Convert and renders at once instead of subscribing.
                await BindDataAsync(true);

                // Schedules.Date is read with .Value, so the schedule container is expected to
                // carry a timestamp whenever it loads; a failed schedule load (null) shows no date.
                if (Schedules != null)
                    MessagePanel.ShowInfo($"Расписание актуально на {Schedules.Date.Value.ToString("dd.MM.yyyy HH:mm")}");
            };
        }

        protected override DataTemplate GetItemTemplate()
        {
            if (!_isShowSchedules)
            {
                // The plain row has a parameterless constructor and can be built from its type;
                // the schedule card needs the page, so it is built by a factory lambda.
                return new DataTemplate(typeof(DefaultListCell)); 
            }

            return new DataTemplate(() => new SchedulesListCell(this));
        }
        protected override void SelectItem(Employee item) => Navigation.PushAsync(new EmployeeDetails(item.Id));
        /// <summary>
        /// An empty search shows everyone; otherwise it matches a case-insensitive prefix of the
        /// last name, or the text anywhere in the position. For example "ив" matches last name
        /// "Иванов" but not "Сидоров", and "хирург" matches any position that contains it.
        /// </summary>
        protected override bool IsFilteredItem(Employee item)
            => string.IsNullOrEmpty(SearchBar.Text)
            || item.LastName.StartsWith(SearchBar.Text, StringComparison.OrdinalIgnoreCase)
            || item.FullPositionWithTitle.ToLower().Contains(SearchBar.Text.ToLower());

        /// <summary>
        /// Null until the schedule request finishes, and it stays null if that request returns
        /// null; the card converters treat null as "not loaded yet".
        /// </summary>
        public DataContainer<List<EmployeeSchedule>> Schedules { get; set; }
        public DataContainer<List<EmployeeExamPrice>> ExamPrices { get; set; }

        public delegate void ExamPricesLoadedDelegate();
        public delegate void SchedulesLoadedDelegate();

        /// <summary>
        /// These are plain delegate properties rather than events, so assigning one replaces every
        /// subscriber; the converters use -= and += to add themselves instead.
        /// </summary>
        public SchedulesLoadedDelegate SchedulesLoaded { get; set; }
        public ExamPricesLoadedDelegate ExamPricesLoaded { get; set; }

        class DefaultListCell : ViewCell
        {
            public DefaultListCell()
            {
                var photo = new CachedImage
                {
                    WidthRequest = 80,
                    HeightRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                    Transformations = new List<ITransformation>
                    {
                        new CircleTransformation()
                    }
                };
                photo.SetBinding(CachedImage.SourceProperty, new Binding(nameof(Employee.ImageUrl), converter: new ImageUrlConverter()));

                var fullName = new Label
                {
                    Style = Styles.GetStyle(Styles.Name.LabelListItemTitle),
                };
                fullName.SetBinding(Label.TextProperty, new Binding(nameof(Employee.FullName)));

                var position = new Label
                {
                    Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
                };
                position.SetBinding(Label.TextProperty, new Binding(nameof(Employee.FullPositionWithTitle)));

                View = new StackLayout
                {
                    Spacing = Styles.Spacing,
                    Padding = Styles.Padding,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        photo,
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 5,
                            Children =
                            {
                                fullName,
                                position
                            }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Built in a Frame card whose price and schedule parts are produced by converters that get
        /// the whole Employee and a reference to the page.
        /// </summary>
        class SchedulesListCell : ViewCell
        {
            public SchedulesListCell(EmployeesBase page)
            {
                var photo = new CachedImage
                {
                    WidthRequest = 60,
                    HeightRequest = 60,
                    VerticalOptions = LayoutOptions.Start,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                    Transformations = new List<ITransformation>
                    {
                        new CircleTransformation()
                    }
                };
                photo.SetBinding(CachedImage.SourceProperty, new Binding(nameof(Employee.ImageUrl), converter: new ImageUrlConverter()));

                var fullName = new Label
                {
                    Style = Styles.GetStyle(Styles.Name.LabelListItemTitle),
                };
                fullName.SetBinding(Label.TextProperty, new Binding(nameof(Employee.FullName)));

                var position = new Label
                {
                    Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
                };
                position.SetBinding(Label.TextProperty, new Binding(nameof(Employee.FullPositionWithTitle)));

                var schedules = new ContentView();
                // The "." path hands the whole bound Employee to the converter, which builds the
                // schedule view itself rather than binding single properties.
                schedules.SetBinding(ContentView.ContentProperty, new Binding(".", converter: new SchedulesConverter(page)));

                var prices = new ContentView();
                prices.SetBinding(ContentView.ContentProperty, new Binding(".", converter: new PricesConverter(page)));

                View = new ContentView
                {
                    Padding = new Thickness(Styles.Padding / 2, Styles.Padding / 2, Styles.Padding / 2, 0),
                    Content = new Frame
                    {
                        Padding = Styles.Padding,
                        BackgroundColor = Color.White,
                        HasShadow = false,
                        Content = new StackLayout
                        {
                            Spacing = Styles.Spacing,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                photo,
                                new StackLayout
                                {
                                    Spacing = Styles.Spacing / 2,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Start,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Spacing = 5,
                                            Children =
                                            {
                                                fullName,
                                                position
                                            }
                                        },
                                        prices,
                                        schedules,
                                    }
                                }
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Keeps the employee and the views it created in fields, so each Convert call replaces
            /// them and a later ShowData works on the most recent row's views.
            /// </summary>
            class SchedulesConverter : IValueConverter
            {
                private EmployeesBase _page;
                private Employee _employee;
                private Bririvo.Controls.LoadingIndicator _loading;
                private Label _nearestLabel;
                private Label _availableLabel;
                private Button _addToCartButton;
                private StackLayout _contentLayout;

                public SchedulesConverter(EmployeesBase page)
                {
                    _page = page;
                }

                /// <summary>
                /// Returns a loading indicator next to a hidden content block; ShowData later hides
                /// the indicator and reveals the content.
                /// </summary>
                public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    _employee = (Employee)value;

                    if (_employee == null) return null;

                    _loading = new LoadingIndicator
                    {
                        HorizontalOptions = LayoutOptions.Start
                    };

                    _nearestLabel = new Label();

                    _availableLabel = new Label
                    {
                        Style = Styles.GetStyle(Styles.Name.LabelMicroGray)
                    };

                    _addToCartButton = new Button
                    {
                        Text = "Записаться на приём",
                        Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
                    };
                    // The handler reads the _employee field when clicked, so it uses whatever
                    // employee this converter last converted, then stores it in the cart as type
                    // "Employee" and opens the cart page.
                    _addToCartButton.Clicked += async (sender, e) =>
                    {
                        await App.Db.SaveToCartAsync(new Data.Db.CartItem
                        {
                            Type = nameof(Employee),
                            Id = _employee.Id,
                            Title = _employee.FullName,
                            Subtitle = _employee.FullPositionWithTitle,
                            ImageUrl = _employee.ImageUrl
                        });

                        await _page.Navigation.PushAsync(new ConsultationCart());
                    };

                    _contentLayout = new StackLayout
                    {
                        Spacing = Styles.Spacing / 2,
                        IsVisible = false,
                        Children = { _nearestLabel,_availableLabel, _addToCartButton}
                    };

                    if (_page.Schedules != null)
                    {
                        ShowData();
                    }
                    else
                    {
                        // Removing first stops the same converter's ShowData from being subscribed
                        // twice when Convert runs again, because delegates made from the same
                        // method on the same object compare equal.
                        _page.SchedulesLoaded -= ShowData;
                        _page.SchedulesLoaded += ShowData;
                    }

                    return new StackLayout { Children = { _loading, _contentLayout } };
                }

                public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

                private void ShowData()
                {
                    // A null result still raises SchedulesLoaded, so this case hides the spinner
                    // and leaves the content hidden.
                    if (_page.Schedules == null || _employee == null)
                    {
                        _loading.IsVisible = false;

                        return;
                    }

                    // Keeps only this employee's slots that are marked available; the other
                    // employees' slots come from the same shared list.
                    var schedules = _page.Schedules.Data.Where(o => o.EmployeeId == _employee.Id && o.IsAvailable).ToList();

                    // The earliest available slot by start time, or null if the employee has none.
                    var nearestSchedule = schedules.OrderBy(o => o.From).FirstOrDefault();

                    // Counts distinct calendar days rather than slots: slots at 10:00 and 15:00 on
                    // one day plus one slot the next day give 2.
                    var countDays = schedules.Select(o => o.From.Date).Distinct().Count();

                    if (nearestSchedule != null)
                    {
                        _nearestLabel.FormattedText = new FormattedString
                        {
                            Spans = {
                            new Span { Text = "Ближайший приём -\n" },
                            new Span
                            {
                                Text = nearestSchedule.From.GetPrettyDateDifference(true) ?? $"{nearestSchedule.From:dd MMMM в HH:mm}",
                                FontSize = 20,
                                FontAttributes = FontAttributes.Bold
                            }
                        }
                        };

                        // TextHelpers.Case gets the count together with three noun forms, so the
                        // word can agree with the number of days.
                        _availableLabel.Text = $"Доступна запись на {countDays} {TextHelpers.Case(countDays, "день", "дня", "дней")}";
                    }
                    else
                    {
                        _nearestLabel.Text = $"Расписание приема данного специлиста недоступно.";
                    }

                    // Reached in both branches, so the spinner is replaced by either the slot
                    // details or the unavailable message.
                    _loading.IsVisible = false;
                    _contentLayout.IsVisible = true;
                }
            }

            /// <summary>
            /// Works like the schedule converter but has no spinner: the content stays hidden until
            /// prices are available.
            /// </summary>
            class PricesConverter : IValueConverter
            {
                private EmployeesBase _page;
                private Employee _employee;
                private ContentView _contentView;

                public PricesConverter(EmployeesBase page)
                {
                    _page = page;
                }

                public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    _employee = (Employee)value;

                    if (_employee == null) return null;

                    _contentView = new ContentView
                    {
                        IsVisible = false
                    };

                    if (_page.ExamPrices != null)
                    {
                        ShowData();
                    }
                    else
                    {
                        // Same remove-then-add step as for schedules, so a repeated Convert on one
                        // converter leaves a single subscription.
                        _page.ExamPricesLoaded -= ShowData;
                        _page.ExamPricesLoaded += ShowData;
                    }

                    return _contentView;
                }

                public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

                private void ShowData()
                {
                    // With a null price result the content view stays hidden.
                    if (_page.ExamPrices == null || _employee == null) return;

                    // Passes the whole shared price list together with this employee's id and the
                    // List template to EmployeePrices.
                    _contentView.Content = new Controls.EmployeePrices(_employee.Id, _page.ExamPrices.Data, Controls.EmployeePrices.EmployeePricesTemplate.List);
                    _contentView.IsVisible = true;
                    // The card grows after it has been laid out, so the page is asked to lay out
                    // again to make room for the added content.
                    _page.ForceLayout();
                }
            }
        }
    }
}
