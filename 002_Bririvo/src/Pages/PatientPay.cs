/*
 * A bill-payment page: it loads the patient's contract and open orders, lists the orders by group
 * with per-order switches, and takes payment by bank card or Apple Pay. Init builds the controls
 * once. ShowData rebuilds the order list on each load or refresh. A group's pay button locks the
 * amount form to the selected bills, while DEPOSIT contracts also get a free-amount form. The
 * selected group, bill ids and bill total are shared page state; ClearForm resets them and
 * PayAsync reads them. PayAsync validates the form, then opens the bank's web form or the Apple
 * Pay sheet, and ShowPaymentResult replaces the page with the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Bririvo.Acquiring.Shared.Data.Model;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.Utils;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    /// <summary>
    /// Page whose loaded data is the patient's order list; the contract is fetched alongside it and
    /// kept in a separate field.
    /// </summary>
    public class PatientPay : ContentPageBase<List<PatientOrder>>
    {
        private const string FORM_TITLE_DEPOSIT = "Внесение средств на депозит";
        private const string FORM_TITLE_ORDERS = "Оплата выбранных счетов";

        private enum PayMethod
        {
            Card,
            ApplePay
        }

        /// <summary>
        /// Removes every character except digits and the comma, so grouping spaces and currency
        /// symbols disappear before formatting or parsing.
        /// </summary>
        private Regex _numRegex;
        /// <summary>
        /// Matches the empty positions inside a run of digits that are followed by a whole number
        /// of three-digit groups up to a non-digit, so replacing them with a space groups
        /// thousands: "1234567" becomes "1 234 567", and "1234,56" becomes "1 234,56" because the
        /// comma ends the run.
        /// </summary>
        private Regex _currencyRegex;

        /// <summary>
        /// Set in GetDataAsync; its Type decides whether the free-amount form is shown, and its
        /// IsReadyForPay decides whether any payment UI appears at all.
        /// </summary>
        private DataContainer<PatientContract> _contract;

        /// <summary>
        /// Bill-payment selection made by a group's pay button. Null, null and 0 mean a free-amount
        /// deposit payment. ClearForm resets these values and PayAsync forwards them.
        /// </summary>
        private int? _bririvoGroupId;
        private List<Guid> _bririvoBills;
        private decimal _bririvoBillsAmount;

        private ScrollView _scrollView;
        private Label _formTitleLabel;
        private Entry _amountEntry;
        private Entry _payerEntry;
        private Entry _emailEntry;
        private ErrorLabel _errorLabel;
        private Button _payCardButton;
        private ApplePayButton _payAppleButton;
        private Button _cancelButton;
        private StackLayout _formLayout;
        private StackLayout _ordersLayout;

        /// <summary>
        /// Shows a loading indicator until the first load finishes; ShowData then swaps in the
        /// scroll view that Init builds here.
        /// </summary>
        public PatientPay() : base(true)
        {
            this.Title = "Онлайн-оплата";
            this.Content = new LoadingIndicator();

            this.ToolbarItems.Add(new ToolbarItem
            {
                Text = "Обновить",
                IconImageSource = "Icon_Refresh.png",
                Command = new Command(async () =>
                {
                    // The indicator stays until ShowData or ShowPaymentResult replaces the content
                    // after the forced reload.
                    this.Content = new LoadingIndicator();
                    await this.LoadDataAsync(true);
                }),
            });

            Init();
        }

        /// <summary>
        /// The contract is fetched first and always with true, whatever the refresh flag is; only
        /// the order request honours refresh and the cache callback.
        /// </summary>
        protected override async Task<DataContainer<List<PatientOrder>>> GetDataAsync(bool refresh, DataQuery<List<PatientOrder>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            this._contract = await Repository.Patient.GetContract(true);
            return await Repository.Patient.GetOrders(refresh, onCacheRefreshed: onCacheRefreshed);
        }

        /// <summary>
        /// First load and cache-driven changes both rebuild the whole view from the current data.
        /// </summary>
        protected override async Task DataLoadedAsync()
        {
            this.ShowData();
        }

        protected override async Task DataChangedAsync()
        {
            this.ShowData();
        }

        private void Init()
        {
            this._numRegex = new Regex("[^0-9,]");
            this._currencyRegex = new Regex(@"\B(?=(\d{3})+(?!\d))");

            this._formTitleLabel = new Label
            {
                Style = Styles.GetStyle(Styles.Name.LabelTitle),
            };

            this._amountEntry = new Entry
            {
                Placeholder = "Сумма платежа (₽)",
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.GetStyle(Styles.Name.EntryLarge),
            };
            // Reformats the amount as the user types. Setting Text re-enters this handler, but the
            // formatted string maps to itself ("1 234,5" strips to "1234,5" and regroups to "1
            // 234,5"), so the text settles. An empty value returns early, which lets ClearForm set
            // null without reformatting.
            this._amountEntry.TextChanged += async (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.NewTextValue)) return;
                // A period typed as the decimal separator becomes the comma.
                var newVal = e.NewTextValue.Replace('.', ',');
                // Keeps at most two digits after the comma by dropping the last character:
                // "12,345" has 4 characters from the comma, so it becomes "12,34".
                if (newVal.Contains(",") && newVal.Length - newVal.IndexOf(",", StringComparison.Ordinal) > 3)
                    newVal = newVal.Substring(0, newVal.Length - 1);
                this._amountEntry.Text = this._currencyRegex.Replace(this._numRegex.Replace(newVal, ""), " ");
            };

            // Prefills from the saved payer name; otherwise builds "Last First Middle" when a last
            // name exists, else leaves the field empty.
            this._payerEntry = new Entry
            {
                Text = App.User.Payer ?? (App.User.LastName != null ? $"{App.User.LastName} {App.User.FirstName} {App.User.MiddleName}" : null),
                Placeholder = "ФИО плательщика",
                Keyboard = Keyboard.Text,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            this._emailEntry = new Entry
            {
                Text = App.User.Email,
                Placeholder = "Email для отправки чека",
                Keyboard = Keyboard.Email,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            this._errorLabel = new ErrorLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
            };

            this._payCardButton = new Button
            {
                Text = "Оплатить картой",
                Style = Styles.GetStyle(Styles.Name.ButtonPrimary),
            };
            this._payCardButton.Clicked += async (sender, e) => { await this.PayAsync(PayMethod.Card); };

            // Shown only outside the theme app and when an Apple Pay service exists and reports
            // that the device can pay.
            this._payAppleButton = new ApplePayButton
            {
                IsVisible = !App.IsThemeApp && App.ApplePay != null && App.ApplePay.CanMakePayments(),
            };
            this._payAppleButton.Clicked += async (sender, e) => { await this.PayAsync(PayMethod.ApplePay); };

            this._cancelButton = new Button
            {
                Text = "Отменить",
                Style = Styles.GetStyle(Styles.Name.ButtonLink),
                IsVisible = false,
            };
            // Returns from bill payment to the initial view. The free-amount form comes back only
            // for DEPOSIT contracts, under its own title, because ClearForm re-enables the amount
            // entry.
            this._cancelButton.Clicked += async (sender, e) =>
            {
                // Clears the bill selection so a later payment is a free-amount payment again.
                this.ClearForm();
                this._formTitleLabel.Text = FORM_TITLE_DEPOSIT;
                this._formLayout.IsVisible = this._contract != null && this._contract.Data.Type == "DEPOSIT";
                this._ordersLayout.IsVisible = true;
                this._cancelButton.IsVisible = false;
            };

            // Holds the amount, payer and email fields, the error text, the two pay buttons and
            // the cancel link; it starts hidden until ShowData decides.
            this._formLayout = new StackLayout
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    this._formTitleLabel,

                    new StackLayout
                    {
                        Spacing = Styles.Spacing / 2,
                        Children =
                        {
                            this._amountEntry,
                            this._payerEntry,
                            this._emailEntry,
                            this._errorLabel,
                        },
                    },

                    new StackLayout
                    {
                        Spacing = 5,
                        Children =
                        {
                            this._payCardButton,
                            this._payAppleButton,
                        },
                    },

                    this._cancelButton,
                },
                IsVisible = false,
            };

            // Filled by ShowData with a heading and one stack per order group.
            this._ordersLayout = new StackLayout
            {
                Spacing = Styles.Spacing,
                IsVisible = false,
            };

            this._scrollView = new ScrollView
            {
                Padding = Styles.Padding,
                Content = new StackLayout
                {
                    Spacing = Styles.Spacing * 2,
                    Children =
                    {
                        this._formLayout,
                        this._ordersLayout,
                    },
                },
            };
        }

        /// <summary>
        /// Rebuilds the visible state from _contract and Data. When the contract is not ready for
        /// payment, it shows only an error screen. Otherwise the form is visible for DEPOSIT
        /// contracts, and orders that are not in payment progress are listed by GroupId.
        /// </summary>
        private void ShowData()
        {
            if (!this._contract.Data.IsReadyForPay)
            {
                this.ShowPaymentResult(new OrderState
                {
                    ErrorMessage = "Функция онлайн-оплаты временно недоступна: платежная система сообщила о техническом перерыве, который может длиться от 10 до 30 минут. Пожалуйста, попробуйте оплатить позднее.",
                });
                return;
            }

            // Content is swapped on the main thread because this can run after an awaited load.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Content = this._scrollView;
            });

            var isDeposit = this._contract.Data.Type == "DEPOSIT";
            this._formTitleLabel.Text = isDeposit ? FORM_TITLE_DEPOSIT : "Онлайн-оплата";
            this._formLayout.IsVisible = isDeposit;
            this._cancelButton.IsVisible = false;

            // Drops any bill selection left from before the reload, because the order stacks are
            // rebuilt below.
            this.ClearForm();

            this._ordersLayout.Children.Clear();
            // Materialised once, so every group filter below sees the same set of orders.
            var orders = this.Data.Data.Where(o => !o.IsInPayProgress).ToList();

            // A deferred query over the list above; Any, Count, First and foreach each evaluate it
            // again and return the same distinct ids in the same order.
            var groups = orders.Select(o => o.GroupId).Distinct();
            this._ordersLayout.Children.Add(new Label
            {
                Text = "Счета за услуги",
                Style = Styles.GetStyle(Styles.Name.LabelTitle),
            });

            if (!groups.Any())
            {
                // With no orders, only the heading and this note are shown; for a non-deposit
                // contract that is the whole page.
                this._ordersLayout.Children.Add(new Label { Text = "Нет выставленных счетов.", });
                this._ordersLayout.IsVisible = true;
                return;
            }

            this._ordersLayout.IsVisible = true;

            foreach (var group in groups)
            {
                // groupOrders is the fixed display list. groupSelectedOrders is a separate copy
                // that starts with every order selected, matching the switches that start on. The
                // switch handlers then change it, and the pay button reads it.
                var groupOrders = orders.Where(o => o.GroupId == group).ToList();
                var groupSelectedOrders = groupOrders.ToList();

                var groupStack = new StackLayout
                {
                    Spacing = Styles.Spacing / 2,
                };
                this._ordersLayout.Children.Add(groupStack);

                // With several groups, the explanation label is added right after the first
                // group's stack, so it sits between the first and second groups.
                if (groups.Count() > 1)
                {
                    if (group == groups.First())
                    {
                        this._ordersLayout.Children.Add(new Label
                        {
                            Text = "Некоторые счета вынесены в отдельный список, т.к. ряд услуг оплачивается отдельно.",
                            HorizontalTextAlignment = TextAlignment.Center,
                            Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
                        });
                    }
                }

                // The initial caption covers all of the group's orders, because all start
                // selected.
                var groupPayBn = new Button
                {
                    Text = $"Оплатить {this.GetAmountText(this.GetOrdersAmount(groupSelectedOrders))}",
                    Style = Styles.GetStyle(Styles.Name.ButtonPrimary),
                };
                // Switches the form to paying the selected bills. ClearForm runs first and
                // re-enables the amount entry, so the entry is disabled afterwards. Setting the
                // amount passes through the TextChanged handler: 1234.50 becomes "1 234,50 ₽" and
                // then "1 234,50", which PayAsync parses back to 1234.50.
                groupPayBn.Clicked += async (sender, e) =>
                {
                    this.ClearForm();

                    var sum = this.GetOrdersAmount(groupSelectedOrders);

                    this._bririvoGroupId = group;
                    this._bririvoBills = groupSelectedOrders.Select(o => o.Uid).ToList();
                    this._bririvoBillsAmount = sum;

                    this._formLayout.IsVisible = true;
                    this._formTitleLabel.Text = FORM_TITLE_ORDERS;
                    this._amountEntry.Text = this.GetAmountText(sum);
                    this._amountEntry.IsEnabled = false;

                    this._ordersLayout.IsVisible = false;
                    this._cancelButton.IsVisible = true;

                    // Forces a layout pass before scrolling, so the newly shown form is scrolled
                    // into view from the top.
                    this._scrollView.ForceLayout();
                    await this._scrollView.ScrollToAsync(0, 0, true);
                };

                foreach (var order in groupOrders)
                {
                    var toggle = new Switch
                    {
                        IsToggled = true,
                        VerticalOptions = LayoutOptions.Center,
                    };

                    var servicesLayout = new StackLayout
                    {
                        Spacing = Styles.Spacing / 2,
                    };

                    foreach (var service in order.Services)
                    {
                        servicesLayout.Children.Add(new StackLayout
                        {
                            Children =
                            {
                                new Label
                                {
                                    Text = service.Name,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // Unit price line, e.g. quantity 2 at 750 shows "2 x
                                            // 750 ₽" with "1 500 ₽" as the line total.
                                            Text = $"{service.Quantity} x {this.GetAmountText(service.Price)}",
                                            TextColor = Styles.Colors.TextMuted,
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                        },
                                        new Label
                                        {
                                            Text = this.GetAmountText(service.Price * service.Quantity),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.End,
                                            FontAttributes = FontAttributes.Bold,
                                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                            LineBreakMode = LineBreakMode.NoWrap,
                                        },
                                    },
                                },
                            },
                        });
                    }

                    // The order total comes from GetSum, the same value GetOrdersAmount adds up
                    // for the pay button.
                    servicesLayout.Children.Add(new Label
                    {
                        Text = $"\nИтого {this.GetAmountText(order.GetSum())}",
                        FontAttributes = FontAttributes.Bold,
                    });

                    var orderLayout = new Frame
                    {
                        Padding = Styles.Padding,
                        BackgroundColor = Styles.Colors.LightestGray,
                        HasShadow = false,
                        Content = new StackLayout
                        {
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Spacing = Styles.Spacing / 2,
                                    Children =
                                    {
                                        toggle,
                                        new Label
                                        {
                                            Text = $"Счёт от {order.Date.ToLongDateString()}",
                                            VerticalOptions = LayoutOptions.Center,
                                            FontAttributes = FontAttributes.Bold,
                                        },
                                    },
                                },

                                servicesLayout,
                            },
                        },
                    };

                    groupStack.Children.Add(orderLayout);

                    // Adds or removes this order from its group's selection and recomputes the
                    // sum. A deselected order's service lines are hidden. The pay button is hidden
                    // when the selected sum is not positive, which includes deselecting every
                    // order.
                    toggle.Toggled += async (sender, e) =>
                    {
                        if (e.Value) groupSelectedOrders.Add(order);
                        else groupSelectedOrders.Remove(order);

                        var selectedAmount = this.GetOrdersAmount(groupSelectedOrders);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            servicesLayout.IsVisible = e.Value;
                            groupPayBn.Text = $"Оплатить {this.GetAmountText(selectedAmount)}";
                            groupPayBn.IsVisible = selectedAmount > 0;
                        });
                    };
                }

                groupStack.Children.Add(groupPayBn);
            }
        }

        /// <summary>
        /// Replaces the whole page with a success or error screen; a null ErrorMessage means
        /// success. Amount is taken as minor units, so 123450 shows as 1234.5, formatted "1 234,50
        /// ₽".
        /// </summary>
        private void ShowPaymentResult(OrderState orderState)
        {
            var layout = new StackLayout()
            {
                Padding = Styles.Padding * 2,
                Spacing = Styles.Spacing,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new FFImageLoading.Svg.Forms.SvgCachedImage()
                    {
                        Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource(orderState.ErrorMessage == null ? "Bririvo.Resources.IconSuccess.svg" : "Bririvo.Resources.IconError.svg", System.Reflection.Assembly.GetExecutingAssembly()),
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.Center,
                    },
                    new Label
                    {
                        Text = orderState.ErrorMessage == null ? "Благодарим за оплату!" : "Ошибка при оплате!",
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Style = Styles.GetStyle(Styles.Name.LabelLarge),
                    },
                    new Label
                    {
                        Text = orderState.ErrorMessage ?? $"Оплата на сумму {this.GetAmountText((decimal) orderState.Amount / 100)}\nпроизведена успешно!",
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                },
            };

            Device.BeginInvokeOnMainThread(() => { this.Content = layout; });
        }

        /// <summary>
        /// Resets the bill selection and the entered amount and re-enables the amount entry. Payer
        /// and email are kept so they stay prefilled.
        /// </summary>
        private void ClearForm()
        {
            this._bririvoGroupId = null;
            this._bririvoBills = null;
            this._bririvoBillsAmount = 0;
            this._amountEntry.Text = null;
            this._amountEntry.IsEnabled = true;
            this._errorLabel.Text = null;
        }

        /// <summary>
        /// Validates amount, payer and email in that order and stops at the first failure with a
        /// message. It saves payer and email to the user profile before the demo-mode check, so
        /// demo users keep them too. It then starts a card or Apple Pay payment, using the bill
        /// selection when one is set.
        /// </summary>
        private async Task PayAsync(PayMethod method)
        {
            this._errorLabel.Text = null;

            var strAmount = TextHelpers.CleanupSpaces(this._amountEntry.Text);
            var payer = TextHelpers.CleanupSpaces(this._payerEntry.Text);
            var email = TextHelpers.CleanupSpaces(this._emailEntry.Text);

            decimal amount;

            // Grouping spaces are stripped before parsing with ru-RU rules, where the comma is the
            // decimal separator: "1 234,50" parses to 1234.50.
            if (string.IsNullOrEmpty(strAmount) || !decimal.TryParse(this._numRegex.Replace(strAmount, ""), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU"), out amount))
            {
                this._errorLabel.Text = "Необходимо указать сумму платежа.";
                return;
            }

            if (!Validators.IsValidFullFIO(payer))
            {
                this._errorLabel.Text = "Необходимо указать полное ФИО плательщика.";
                return;
            }

            if (!Validators.IsValidEmail(email))
            {
                this._errorLabel.Text = "Необходимо указать Email для отправки чека.";
                return;
            }

            App.User.Payer = payer;
            App.User.Email = email;

            if (App.User.IsDemoMode)
            {
                await this.DisplayAlert(
                    "Демо-режим",
                    "Функция онлайн-оплаты недоступна в демонстрационном режиме. Вы можете подключить личный кабинет пациента через регистратуру Городской клинической больницы. Услуга предоставляется бесплатно.",
                    "Хорошо");
                return;
            }

            if (method == PayMethod.Card)
            {
                // Amounts go to the order request in minor units, with the cast truncating any
                // fraction beyond two digits: 1234.50 becomes 123450.
                var order = await Repository.Acquiring.CreateOrder(
                    (long) (amount * 100),
                    payer,
                    email,
                    this._bririvoGroupId,
                    this._bririvoBills,
                    (long) (this._bririvoBillsAmount * 100));

                // A missing order or payment form URL ends on the error screen without opening the
                // web page.
                if (order == null || order.FormUrl == null)
                {
                    this.ShowPaymentResult(new OrderState { ErrorMessage = "Возникла ошибка при попытке установить связь с банком. Пожалуйста, попробуйте поворить платеж позднее.", });
                    return;
                }

                var webView = new WebView
                {
                    Source = new UrlWebViewSource
                    {
                        Url = order.FormUrl,
                    },
                };
                // Watches the bank form for the completion address. When it appears, the page
                // shows an indicator, closes the web page and reads the orderId query value to
                // fetch the order state. A missing or malformed id, or a failed request, lands in
                // the catch, and the generic status error is shown.
                webView.Navigated += async (sender, e) =>
                {
                    if (e.Url.StartsWith(Repository.Acquiring.COMPLETE_ORDER_URL, StringComparison.OrdinalIgnoreCase))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Content = new LoadingIndicator();
                        });
                        await this.Navigation.PopAsync();

                        try
                        {
                            var queryStrings = HttpUtility.ParseQueryString(new Uri(e.Url).Query);
                            var orderId = Guid.Parse(queryStrings.Get("orderId"));

                            var result = await Repository.Acquiring.GetOrderState(orderId);
                            if (result.Data != null)
                            {
                                this.ShowPaymentResult(result.Data);
                                return;
                            }
                        }
                        catch
                        {
                        }

                        this.ShowPaymentResult(new OrderState { ErrorMessage = "Возникла ошибка при получении статуса оплаты. Если Ваш платеж прошел, средства будут зачислены на лицевой счёт в ближайшее время.", });
                    }
                };

                // The web page stays on the navigation stack until the completion handler above
                // pops it.
                await this.Navigation.PushAsync(
                    new ContentPage
                    {
                        Title = "Оплата банковской картой",
                        Content = webView,
                    });
            }
            else if (method == PayMethod.ApplePay)
            {
                // Apple Pay receives the amount in major units but the bill total in minor units.
                // Its callback result is wrapped in an OrderState, so ShowPaymentResult treats
                // result.Amount as minor units.
                App.ApplePay.AuthorizePayment(
                    amount,
                    payer,
                    email,
                    this._bririvoGroupId,
                    this._bririvoBills,
                    (long) (this._bririvoBillsAmount * 100),
                    result => { this.ShowPaymentResult(new OrderState {Amount = result.Amount, ErrorMessage = result.ErrorMessage}); });
            }
        }

        /// <summary>
        /// Total of the orders' GetSum values; an empty selection gives 0.
        /// </summary>
        private decimal GetOrdersAmount(IEnumerable<PatientOrder> orders)
        {
            return orders.Sum(o => o.GetSum());
        }

        private string GetAmountText(decimal amount)
        {
            // Formats as ru-RU currency and drops whole-unit decimals: 1500 becomes "1 500,00 ₽"
            // and then "1 500 ₽", while 1500.5 stays "1 500,50 ₽".
            return amount.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU")).Replace(",00", null).Replace(".00", null);
        }
    }
}
