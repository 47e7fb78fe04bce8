/*
 * Shows the locally stored consultation cart as a grouped list with a calendar in the header.
 * Loading reads cart items from App.Db, fetches employee and diagnostic schedules for them, and
 * offers only the days that have an available slot. Clicking a day writes that date to every cart
 * item, builds each item's time slots from the schedules and rebinds the list; each cell draws its
 * slots as a five-column grid of toggle buttons. Choosing a slot raises TimeSelected, which stores
 * the time on the item and locks slots of all items that overlap any chosen range. Deleting an
 * item reloads the list and reselects the day if it is still offered; an empty cart closes the
 * page.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Forms.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Data;
using Bririvo.Data.Converters;
using static Bririvo.Data.Db;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using XamForms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using ImageButton = Brimevex.Mobile.Forms.Controls.ImageButton;

namespace Bririvo.Pages
{
    /// <summary>
    /// Items are grouped by GetGroupTitle. The page keeps its own cache of cart items and
    /// schedules, so GetDataAsync with refresh false returns the same container without touching
    /// storage or the calendar.
    /// </summary>
    public class ConsultationCart : ListGroupedByTitleBase<CartItem>
    {
        /// <summary>
        /// Null until the first load and replaced on each refreshing load. Its Data list holds the
        /// CartItem objects whose date, times and Times the handlers below change and save.
        /// </summary>
        private DataContainer<List<CartItem>> _cartItems;

        /// <summary>
        /// Schedules of the employees and diagnostics in the cart, set together in GetDataAsync.
        /// They are null before loading, and SetTimesAsync then gives the items no slots.
        /// </summary>
        private List<EmployeeSchedule> _employeeSchedules;
        private List<DiagnosticSchedule> _diagnosticSchedules;

        private ContentView _calendarContainer;
        private Calendar _calendar;
        private ContentView _nextContainer;
        private Button _nextButton;

        /// <summary>
        /// Set by the first date click that finds items and never reset in this class, so the list
        /// scrolls to the first item only once per page instance.
        /// </summary>
        private bool _isFirstSelectedDateScrolled;

        public ConsultationCart() : base(GroupStyle.Small, false)
        {
            Title = "Запись на консультацию и диагностику";

            // Rows are not selectable; interaction goes only through the calendar, the time
            // buttons and the remove button.
            ListView.SelectionMode = ListViewSelectionMode.None;
            ListView.IsRefreshing = true;

            _calendar = new Calendar()
            {
                StartDay = System.DayOfWeek.Monday,
                StartDate = DateTime.Now,
                OuterBorderWidth = 0,
                BorderWidth = 0,
                BorderColor = Color.Transparent,
                DatesFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                SelectedBorderWidth = 0,
                SelectedFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                SelectedFontAttributes = FontAttributes.Bold,
                SelectedBorderColor = Color.Transparent,
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Styles.Colors.PrimaryAccent,
                DisabledBorderWidth = 0,
                DisabledFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                DisabledBorderColor = Color.Transparent,
                DisabledTextColor = Styles.Colors.LightGray,
                DisabledBackgroundColor = Color.White,
                TitleLeftArrowTextColor = Styles.Colors.PrimaryAccent,
                TitleRightArrowTextColor = Styles.Colors.PrimaryAccent,
                SelectedDate = null,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            _calendar.SelectedDates.Clear();

            // Selecting a day first saves it and rebuilds every item's slots. Then, on the first
            // such click only, the list scrolls from the calendar header down to the first cart
            // item.
            _calendar.DateClicked += async (sender, e) =>
            {
                await SelectDateAsync(e.DateTime);

                if (_cartItems != null && _cartItems.Data.Any() && !_isFirstSelectedDateScrolled)
                {
                    _isFirstSelectedDateScrolled = true;
                    ListView.ScrollTo(_cartItems.Data.First(), ScrollToPosition.Start, true);
                }
            };

            // The calendar sits in the list header and stays hidden until GetDataAsync finds items
            // and marks their dates.
            ListView.Header = _calendarContainer = new ContentView()
            {
                Padding = Styles.Padding,
                IsVisible = false,
                Content = _calendar,
            };

            _nextButton = new Button()
            {
                Text = "Оформить заявку на приём",
                Style = Styles.GetStyle(Styles.Name.ButtonPrimary),
            };

            _nextButton.Clicked += (sender, e) =>
            {
                // Nothing is passed to the form; the chosen date and times have already been saved
                // to the cart by the handlers of this page.
                Navigation.PushAsync(new ConsultationForm());
            };

            // Footer holding the button, hidden while a refresh is loading and shown once
            // GetDataAsync finishes.
            ListView.Footer = _nextContainer = new ContentView()
            {
                Padding = Styles.Padding,
                IsVisible = false,
                Content = _nextButton,
            };

            // Raised by the remove button in each cell. The item is deleted from storage and the
            // list reloaded with refresh, which rebuilds the calendar dates from the remaining
            // items' schedules and clears the date on every item.
            ItemDeleted += async (cartItem) =>
            {
                await App.Db.DeleteFromCartAsync(cartItem);
                await LoadDataAsync(true);

                // Reselect the date if it is still available
                if (_calendar.SelectedDate.HasValue && _calendar.SpecialDates.Any(o => o.Date == _calendar.SelectedDate.Value && o.Selectable))
                {
                    // Example: two doctors both work on a Monday and one is removed. If the other
                    // still has an available slot that Monday, it is still a selectable special
                    // date, so its date is saved again and its slots are rebuilt.
                    await SelectDateAsync(_calendar.SelectedDate.Value);
                }
            };

            // Raised by a time button. The slot is stored on the item, or cleared when the button
            // was toggled off. Then the lock state of every slot of every item is recomputed from
            // the selections read back from storage, so a deselection also unlocks slots.
            TimeSelected += async (cartItem, fromTime, toTime, isSelected) =>
            {
                cartItem.FromTime = isSelected ? fromTime : (TimeSpan?)null;
                cartItem.ToTime = isSelected ? toTime : (TimeSpan?)null;
                await App.Db.SaveToCartAsync(cartItem);

                // Check selected times for intersections
                var selectedItems = (await App.Db.GetCartItemsAsync())
                    .Where(o => o.FromTime != null)
                    .ToList();

                foreach (var item in _cartItems.Data)
                {
                    foreach (var time in item.Times)
                    {
                        // Each slot starts unlocked on every pass, so locks caused by a range that
                        // was cleared do not linger.
                        time.IsLocked = false;

                        if (selectedItems.Any())
                        {
                            foreach (var selectedItem in selectedItems)
                            {
                                // Marks a slot as locked when its range overlaps a selected range
                                // of any item, in whichever order the two were chosen. The item's
                                // own selected slot is matched too, but the IsLocked setter ignores
                                // it while it is selected.
                                if (time.IsAvailable && (time.FromTime < selectedItem.ToTime && time.ToTime > selectedItem.FromTime ||
                                    time.ToTime > selectedItem.FromTime && time.ToTime <= selectedItem.ToTime))
                                {
                                    // Example: a chosen range 10:00–10:30 locks an available
                                    // 10:15–10:45 slot, since 10:15 < 10:30 and 10:45 > 10:00. It
                                    // does not lock 10:30–11:00, since 10:30 < 10:30 is false and
                                    // 11:00 <= 10:30 is false.
                                    time.IsLocked = true;
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// isSelected false means the user toggled the slot off; fromTime and toTime still carry
        /// that slot's range.
        /// </summary>
        public delegate void ItemTimeSelectedDelegate(CartItem cartItem, TimeSpan fromTime, TimeSpan toTime, bool isSelected);
        public event ItemTimeSelectedDelegate TimeSelected;

        public delegate void ItemDeletedDelegate(CartItem cartItem);
        public event ItemDeletedDelegate ItemDeleted;

        /// <summary>
        /// Returns the cached container unless refresh is true. A refresh reloads the cart from
        /// App.Db, drops the old schedules, hides the header and footer and clears the calendar's
        /// dates before rebuilding them.
        /// </summary>
        protected override async Task<DataContainer<List<CartItem>>> GetDataAsync(bool refresh, DataQuery<List<CartItem>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            if (_cartItems != null && !refresh)
            {
                return _cartItems;
            }

            var cartItems = await App.Db.GetCartItemsAsync();

            _cartItems = new DataContainer<List<CartItem>>(cartItems);
            _employeeSchedules = null;
            _diagnosticSchedules = null;

            // With all dates disabled, the days added below as selectable special dates are the
            // only ones the user can click.
            _calendar.DisableAllDates = true;
            _calendar.SpecialDates.Clear();
            _calendarContainer.IsVisible = false;
            _nextContainer.IsVisible = false;

            if (_cartItems.Data.Any())
            {
                // Type decides which schedule source an item's Id is looked up in; items with any
                // other Type take part in neither query.
                var employeeIds = _cartItems.Data.Where(o => o.Type == "Employee").Select(o => o.Id).ToList();
                var diagnosticIds = _cartItems.Data.Where(o => o.Type == "Diagnostic").Select(o => o.Id).ToList();

                // A kind with no items gets an empty list instead of a request, so the Where calls
                // below and in SetTimesAsync see a list after loading.
                _employeeSchedules = employeeIds.Any() ? (await Repository.Schedules.GetListByEmployees(employeeIds, true)).Data : new List<EmployeeSchedule>();
                _diagnosticSchedules = diagnosticIds.Any() ? (await Repository.Schedules.GetListByDiagnostics(diagnosticIds, true)).Data : new List<DiagnosticSchedule>();

                // Only available schedule entries contribute days. For example, an available entry
                // on a Monday and an unavailable one on a Tuesday give one selectable day, the
                // Monday.
                var dates = _employeeSchedules.Where(o => o.IsAvailable).Select(o => o.From.Date)
                    .Union(_diagnosticSchedules.Where(o => o.IsAvailable).Select(o => o.From.Date))
                    .Distinct();
                foreach (var date in dates)
                {
                    _calendar.SpecialDates.Add(new SpecialDate(date) { Selectable = true });
                }
                // Called once after the loop rather than for each added date.
                _calendar.RaiseSpecialDatesChanged();

                _calendarContainer.IsVisible = true;

                // Reset the selected date after loading
                await SaveSelectedDateAsync(null);
            }
            else
            {
                // An empty cart closes the page without animation; the method still finishes and
                // returns the empty container.
                await Navigation.PopAsync(false);
            }

            // Shown after every load, including the empty-cart case.
            _nextContainer.IsVisible = true;

            return _cartItems;
        }

        protected override DataTemplate GetItemTemplate()
        {
            // Each cell gets the page so its buttons can raise ItemDeleted and TimeSelected.
            return new DataTemplate(() => new ListCell(this));
        }

        /// <summary>
        /// Cell template for a cart item
        /// </summary>
        private class ListCell : ViewCell
        {
            /// <summary>
            /// Owning page, used to raise its events; a nested class may invoke them directly.
            /// </summary>
            private ConsultationCart _page;

            private CachedImage _image;
            private Label _titleLabel;
            private Label _subtitleLabel;

            private TimesView _timesList;

            private ImageButton _removeButton;

            public ListCell(ConsultationCart page)
            {
                _page = page;

                _image = new CachedImage()
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("NoImage.png"),
                    Transformations = { new CircleTransformation() },
                };
                _image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", converter: new ImageUrlConverter()));

                _titleLabel = new Label()
                {
                    Style = Styles.GetStyle(Styles.Name.LabelListItemTitle),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                _titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));

                _subtitleLabel = new Label()
                {
                    Style = Styles.GetStyle(Styles.Name.LabelMicro),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                _subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));

                // Bound both to the item itself and to its Times list. The slot grid is rebuilt
                // whenever Times changes and needs CartItem to tell which slot is already chosen.
                _timesList = new TimesView(_page, this);
                _timesList.SetBinding(TimesView.CartItemProperty, new Binding("."));
                _timesList.SetBinding(TimesView.ItemsSourceProperty, new Binding("Times"));

                _removeButton = new ImageButton()
                {
                    Source = ImageSource.FromFile("Icon_Remove.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                };
                _removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // The item is read from the bound CommandParameter at click time rather than
                // captured, so it follows the cell's current binding context.
                _removeButton.Clicked += (sender, e) => _page.ItemDeleted?.Invoke((CartItem)((ImageButton)sender).CommandParameter);

                View = new StackLayout()
                {
                    Padding = Styles.Padding,
                    Spacing = Styles.Spacing,
                    Children =
                    {
                        new StackLayout()
                        {
                            Spacing = Styles.Spacing,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                _image,
                                new StackLayout()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        _titleLabel,
                                        _subtitleLabel,
                                    },
                                },
                                _removeButton,
                            },
                        },
                        _timesList,
                    },
                };
            }

            /// <summary>
            /// Time slots of a cart item
            /// </summary>
            private class TimesView : ContentView
            {
                public static readonly BindableProperty CartItemProperty = BindableProperty.Create("CartItem", typeof(CartItem), typeof(TimesView), null, BindingMode.OneWay);

                public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(TimesView), null,
                   BindingMode.OneWay, null, ItemsSourceChanged);

                /// <summary>
                /// Rebuilds the whole slot grid each time Times is replaced, for example after
                /// SetTimesAsync assigns new lists. A null or empty list, or no bound item yet,
                /// shows the no-schedule label instead.
                /// </summary>
                private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
                {
                    var control = (TimesView)bindable;
                    // Expects a List<CartItemTime>; any other IEnumerable type would make this
                    // cast throw.
                    var times = (List<CartItemTime>)newValue;

                    if (control.CartItem == null || times == null || !times.Any())
                    {
                        control.Content = new Label() { Text = "Расписание на выбранную дату отсутствует", HorizontalTextAlignment = TextAlignment.Center };
                        return;
                    }

                    // Columns and rows
                    var grid = new Grid();
                    // Starts at -1 because the first button always opens row 0 below.
                    int rowIndex = -1;
                    int columnIndex = 0;

                    for (int i = 0; i < control.Columns; i++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    }

                    foreach (CartItemTime time in times)
                    {
                        // IsSelected is assigned before IsLocked in this initializer, so the
                        // IsLocked setter sees the selection and never locks the item's own chosen
                        // slot. A slot shows as selected when its start equals the start saved on
                        // the item.
                        var button = new TimeButton()
                        {
                            Text = time.FromTime.ToString(@"hh\:mm"),
                            IsSelected = time.FromTime == control.CartItem.FromTime,
                            IsEnabled = time.IsAvailable,
                            IsLocked = time.IsLocked,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };
                        // Unavailable slots are both disabled and greyed.
                        if (!time.IsAvailable)
                            button.TextColor = Color.LightGray;

                        // Keeps the button in step with lock changes made by the page's
                        // TimeSelected handler without rebuilding the grid. The button's setter
                        // still refuses to lock a selected slot.
                        time.PropertyChanged += (sender, e) =>
                        {
                            if (e.PropertyName == nameof(CartItemTime.IsLocked))
                            {
                                button.IsLocked = ((CartItemTime)sender).IsLocked;
                            }
                        };

                        // A locked slot only shows a warning. Otherwise the click toggles this
                        // button, clears every other button in the grid so each item has at most
                        // one chosen slot, and reports the new state to the page.
                        button.Clicked += async (sender, e) =>
                        {
                            if (button.IsLocked)
                            {
                                await control.Page.DisplayAlert("Это время недоступно", "Это время пересекается с выбранным временем приема у другого врача. Пожалуйста, выберите другое время.", "Понятно");
                                return;
                            }

                            var selected = !button.IsSelected;

                            // Every grid child is a TimeButton, since only these are added to the
                            // grid.
                            foreach (TimeButton child in grid.Children)
                            {
                                child.IsSelected = false;
                            }

                            button.IsSelected = selected;

                            control.Page.TimeSelected?.Invoke(control.CartItem, time.FromTime, time.ToTime, selected);
                        };

                        // Starts a new Auto-height row every Columns buttons. With Columns 5 and
                        // seven slots, buttons one to five fill row 0 at columns 0–4. For the
                        // sixth, columnIndex is 5, so row 1 is added and the button lands at
                        // column 0; the seventh goes to column 1.
                        if ((columnIndex % control.Columns) == 0)
                        {
                            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            rowIndex++;
                            columnIndex = 0;
                        }
                        grid.Children.Add(button, columnIndex, rowIndex);
                        columnIndex++;
                    }

                    control.Content = grid;
                }

                public TimesView(ConsultationCart page, ListCell listCell)
                {
                    Page = page;
                    ListCell = listCell;
                    // Set in the constructor, before the ListCell applies its bindings, so the
                    // modulo in ItemsSourceChanged never sees zero.
                    Columns = 5;
                }

                public CartItem CartItem
                {
                    get { return (CartItem)GetValue(CartItemProperty); }
                    set { SetValue(CartItemProperty, value); }
                }
                public IEnumerable ItemsSource
                {
                    get { return (IEnumerable)GetValue(ItemsSourceProperty); }
                    set { SetValue(ItemsSourceProperty, value); }
                }

                public ListCell ListCell { get; set; }
                public ConsultationCart Page { get; set; }
                public int Columns { get; set; }

                /// <summary>
                /// Button whose colours follow its selection, lock and enabled state; each of the
                /// setters below re-applies them.
                /// </summary>
                private class TimeButton : Button
                {
                    public TimeButton() : base()
                    {
                    }

                    private bool _isSelected;
                    public bool IsSelected
                    {
                        get
                        {
                            return _isSelected;
                        }
                        set
                        {
                            _isSelected = value;
                            SetColors();
                        }
                    }
                    private bool _isLocked;
                    public bool IsLocked
                    {
                        get
                        {
                            return _isLocked;
                        }
                        set
                        {
                            // A selected button cannot be locked; setting IsLocked true on it
                            // leaves it false.
                            _isLocked = value && !IsSelected;
                            SetColors();
                        }
                    }
                    /// <summary>
                    /// Hides Button.IsEnabled so the colours are refreshed. This applies only when
                    /// the property is set through a TimeButton reference, not through a Button
                    /// reference or the bindable property.
                    /// </summary>
                    public new bool IsEnabled
                    {
                        get
                        {
                            return base.IsEnabled;
                        }
                        set
                        {
                            base.IsEnabled = value;
                            SetColors();
                        }
                    }
                    private void SetColors()
                    {
                        base.BackgroundColor = IsSelected ? Styles.Colors.PrimaryAccent : Color.Transparent;
                        // Text colour checks locked, then selected, then enabled. Because a
                        // selected button is never locked, a locked one keeps a transparent
                        // background with accent text.
                        base.TextColor = IsLocked ? Styles.Colors.PrimaryAccent : (IsSelected ? Color.White : (IsEnabled ? Color.Black : Styles.Colors.LightGray));
                    }
                }
            }
        }

        /// <summary>
        /// Tapping a row does nothing; rows act only through their buttons.
        /// </summary>
        protected override void SelectItem(CartItem item)
        {
        }

        protected override string GetGroupTitle(CartItem item)
        {
            // Any Type other than Employee, including Diagnostic, is grouped under the studies
            // title.
            return item.Type == "Employee" ? "Врачи" : "Исследования";
        }

        private async Task SetAvailableDatesAsync()
        {
        }

        /// <summary>
        /// Used for calendar clicks and for reselecting after a deletion. The date is stored on
        /// every item before their slots are rebuilt and the list rebound.
        /// </summary>
        private async Task SelectDateAsync(DateTime date)
        {
            await SaveSelectedDateAsync(date);
            await SetTimesAsync(date);
        }

        /// <summary>
        /// Writes the same date, or null to clear it, to every cart item. Each item's date and time
        /// state is reset first, and each item is saved to App.Db in turn.
        /// </summary>
        private async Task SaveSelectedDateAsync(DateTime? date)
        {
            foreach (CartItem item in _cartItems.Data)
            {
                item.ResetDateTime();
                item.Date = date;
                await App.Db.SaveToCartAsync(item);
            }
        }

        private async Task SetTimesAsync(DateTime date)
        {
            // Nothing to build before the first load.
            if (_cartItems == null || _cartItems.Data == null)
                return;

            foreach (CartItem item in _cartItems.Data)
            {
                // Items of any other Type keep their current Times.
                if (item.Type == "Employee")
                {
                    if (_employeeSchedules == null)
                    {
                        // This will force to show empty list
                        item.Times = null;
                        continue;
                    }

                    // Slots come from this employee's entries on the chosen day, ordered by start,
                    // with only the time of day kept. Unavailable entries are included so they
                    // show greyed.
                    item.Times = _employeeSchedules.Where(o => o.EmployeeId == item.Id && o.From.Date == date.Date)
                        .OrderBy(o => o.From)
                        .Select(o => new CartItemTime()
                        {
                            FromTime = o.From.TimeOfDay,
                            ToTime = o.To.TimeOfDay,
                            IsAvailable = o.IsAvailable,
                        })
                        .ToList();
                }
                else if (item.Type == "Diagnostic")
                {
                    if (_diagnosticSchedules == null)
                    {
                        // This will force to show empty list
                        item.Times = null;
                        continue;
                    }

                    // Built the same way as for employees, matched by DiagnosticId.
                    item.Times = _diagnosticSchedules.Where(o => o.DiagnosticId == item.Id && o.From.Date == date)
                        .OrderBy(o => o.From)
                        .Select(o => new CartItemTime()
                        {
                            FromTime = o.From.TimeOfDay,
                            ToTime = o.To.TimeOfDay,
                            IsAvailable = o.IsAvailable,
                        })
                        .ToList();
                }
            }

            // Rebinds the list with the new Times lists, so the cells can draw the new slot grids.
            await BindDataAsync(true);
        }
    }
}
