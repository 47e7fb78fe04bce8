/*
 * Drives a multi-step consultation request as one page that swaps its own Content according to the
 * server's ConsultationState: patient details, SMS code entry, a schedule-conflict notice, or a
 * completion screen. The static Result carries the latest server response between steps and across
 * page instances. Every Appearing first resubmits the cart's chosen times for an existing
 * consultation and then calls ShowNextStep. Each step's button either posts to
 * Data.Repository.Consultation and feeds the reply back into ShowNextStep, or keeps the user on
 * the same screen with errors. The cart items read from App.Db supply the schedule ids and times
 * sent with each request.
 */
using System.Linq;
using Brimevex.Global;
using Xamarin.Forms;
using Styles = Bririvo.Styles;

namespace Bririvo.Pages
{
    public class ConsultationForm: ContentPage
    {
        /// <summary>
        /// Cached cart rows; filled on first use by EnsureCartItemsLoadedAsync and reused
        /// afterwards.
        /// </summary>
        private System.Collections.Generic.List<Data.Db.CartItem> _cartItems;
        /// <summary>
        /// One indicator instance, shown while a request runs and swapped back out when a step view
        /// is restored or replaced.
        /// </summary>
        private Controls.LoadingIndicator _loading;

        /// <summary>
        /// Static, so it outlives this page: a new ConsultationForm resumes from the last known
        /// state until ShowCompleteAsync sets it back to null.
        /// </summary>
        private static Bririvo.WebApi.Shared.Data.Model.ConsultationResult Result { get; set; }

        public ConsultationForm()
        {
            Title = "Оформление заявки на консультацию и диагностику";
            _loading = new Controls.LoadingIndicator();

            // The indicator stays on screen until the Appearing handler has chosen and built a
            // step.
            Content = _loading;
            
            Appearing += async (sender, e) =>
            {
                // With an existing consultation, the cart times are sent again through Update, so
                // dates picked after a ChangeSchedule reply reach the server before the state is
                // re-read. A null reply keeps the previous Result.
                if (Result != null && Result.ConsultationUid != null)
                {
                    var scheduleParams = await GetScheduleParamsAsync();
                    var result = await Data.Repository.Consultation.Update(Result.ConsultationUid.Value, null, scheduleParams.EmployeeScheduleId, scheduleParams.EmployeeScheduleTime, scheduleParams.DiagnosticScheduleId, scheduleParams.DiagnosticScheduleTime);
                    if (result != null)
                    {
                        Result = result;
                    }
                }
                await ShowNextStep();
            };
        }

        private async System.Threading.Tasks.Task EnsureCartItemsLoadedAsync(bool refresh = false)
        {
            // Loads only once per page instance unless refresh is true.
            if (_cartItems == null || refresh)
            {
                _cartItems = await App.Db.GetCartItemsAsync();
            }
        }

        private async System.Threading.Tasks.Task ShowNextStep()
        {
            // A null Result and the Init and Ok states all lead to the patient form; Ok with
            // errors comes back here so the errors can be shown. Any other state leaves Content
            // unchanged.
            if (Result == null || Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Init ||
                Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Ok)
            {
                await ShowPatientAsync();
            }
            else if (Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Code)
            {
                await ShowCodeVerificationAsync();
            }
            else if (Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.ChangeSchedule)
            {
                await ShowChangeSchedulesAsync();
            }
            else if (Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Complete)
            {
                await ShowCompleteAsync();
            }
        }

        private async System.Threading.Tasks.Task ShowPatientAsync()
        {
            var scheduleParams = await GetScheduleParamsAsync();
            // hasSchedules is false when GetScheduleParamsAsync returned all nulls, meaning some
            // cart item lacks a date or start time, or the cart is empty.
            var hasSchedules = scheduleParams.EmployeeScheduleId != null || scheduleParams.DiagnosticScheduleId != null;
            var isLoggedLayout = Security.AuthenticationService.IsLoggedIn && hasSchedules;
            // isLoggedLogic starts equal to the layout flag, but the manual-call switch handler
            // can change it later; the submit handler reads this captured variable rather than the
            // layout flag.
            var isLoggedLogic = isLoggedLayout;

            var loggedLayout = new StackLayout
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label
                    {
                        Text = $"Вы будете записаны, как пациент с амбулаторной картой №{App.User.Card}",
                        Style = Styles.GetStyle(Styles.Name.LabelSubtitle),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Text = "В соответствии с политикой защиты персональных данных, мы не передаем и не показываем ФИО пациента при авторизации в личном кабинете.",
                        Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Controls.Delimiter()
                },
                IsVisible = isLoggedLayout
            };
            // Pre-filled from App.User, so a returning user sees the names and phone saved by an
            // earlier submit.
            var lastNameEntry = new Entry { Placeholder = "Фамилия", Text = App.User.LastName };
            var firstNameEntry = new Entry { Placeholder = "Имя", Text = App.User.FirstName };
            var middleNameEntry = new Entry { Placeholder = "Отчество", Text = App.User.MiddleName };
            var phoneEntry = new Entry { Placeholder = "Контактный телефон", Keyboard = Keyboard.Telephone, Text = App.User.Phone };
            var personalDataSwitch = new Switch();
            var unloggedLayout = new StackLayout
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    lastNameEntry,
                    firstNameEntry,
                    middleNameEntry,
                    phoneEntry,
                    new StackLayout
                    {
                        Spacing = Styles.Spacing/2,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            personalDataSwitch,
                            new Label
                            {
                                Text = "Подтверждаю свое согласие на обработку персональных данных и отправку СМС сообщений на указанный телефонный номер."
                            }
                        }
                    }
                },
                IsVisible = !isLoggedLayout
            };

            var manualSwitch = new Switch();
            // Without complete schedules there is nothing to book, so the operator callback is
            // forced on and the switch locked; its row is then hidden as well.
            if (!hasSchedules)
            {
                manualSwitch.IsToggled = true;
                manualSwitch.IsEnabled = false;
            }
            manualSwitch.Toggled += async (sender, e) =>
            {
                // Only logged-in users with schedules switch layouts: turning the callback on
                // shows the name and phone form because the card-only layout is hidden while
                // isLoggedLogic is false.
                if (isLoggedLayout)
                {
                    if (manualSwitch.IsToggled)
                    {
                        await DisplayAlert("Мы вам позвоним", "Выбранное вами время НЕ будет забронировано, вместо этого вам позвонит оператор для согласования всех деталей вашего визита.", "Понятно");
                    }
                    isLoggedLogic = !manualSwitch.IsToggled;
                    loggedLayout.IsVisible = isLoggedLogic;
                    unloggedLayout.IsVisible = !isLoggedLogic;
                }
            };

            var errorLabel = new Controls.ErrorLabel();
            // Errors from an earlier Ok-with-errors reply are shown again when this form is
            // rebuilt.
            if (Result != null && Result.Errors.Any())
            {
                errorLabel.Text = string.Join("\n", Result.Errors.ToArray());
            }
            var submitButton = new Button { Text = "Отправить заявку", Style = Styles.GetStyle(Styles.Name.ButtonPrimary) };
            submitButton.Clicked += async (sender, e) =>
            {
                submitButton.IsEnabled = false;
                // Fields are normalised before validation, so whitespace-only input becomes empty
                // and fails the check below.
                lastNameEntry.Text = lastNameEntry.Text?.Trim().Capitalize();
                firstNameEntry.Text = firstNameEntry.Text?.Trim().Capitalize();
                middleNameEntry.Text = middleNameEntry.Text?.Trim().Capitalize();
                phoneEntry.Text = phoneEntry.Text?.Trim().ExtractPhone().ToReadablePhone();
                errorLabel.Text = null;
                // The name, phone and consent checks apply only when the card-based path is off.
                if (!isLoggedLogic)
                {
                    if (string.IsNullOrEmpty(lastNameEntry.Text) || string.IsNullOrEmpty(firstNameEntry.Text) ||
                        string.IsNullOrEmpty(middleNameEntry.Text) || string.IsNullOrEmpty(phoneEntry.Text))
                    {
                        await DisplayAlert("Некорректные данные", "Необходимо указать ФИО пациента и контактный телефон.", "Закрыть");
                        submitButton.IsEnabled = true;
                        return;
                    }
                    else if (!personalDataSwitch.IsToggled)
                    {
                        await DisplayAlert("Необходимо согласие", "Чтобы отправить заявку, необходимо подтвердить согласие на обработку персональных данных.", "Закрыть");
                        submitButton.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        App.User.LastName = lastNameEntry.Text;
                        App.User.FirstName = firstNameEntry.Text;
                        App.User.MiddleName = middleNameEntry.Text;
                        // An existing stored phone is kept; only the first entered phone is saved
                        // to App.User.
                        if (App.User.Phone == null)
                        {
                            App.User.Phone = phoneEntry.Text;
                        }
                    }
                }

                // The current form is kept so it can be restored, with its entered values, after a
                // failed or rejected request.
                var view = Content;
                Content = _loading;
                // On the card-based path the entries may be empty, so the card number stands in
                // for the last name and "-" for the rest. The switch value tells the server
                // whether to book or to call back.
                var result = await Data.Repository.Consultation.Add(
                    lastNameEntry.Text ?? App.User.Card,
                    firstNameEntry.Text ?? "-",
                    middleNameEntry.Text ?? "-",
                    phoneEntry.Text ?? "-",
                    null,
                    manualSwitch.IsToggled,
                    scheduleParams.EmployeeScheduleId,
                    scheduleParams.EmployeeScheduleTime,
                    scheduleParams.DiagnosticScheduleId,
                    scheduleParams.DiagnosticScheduleTime);
                // Re-enabled before the result is checked, so the button works again in both the
                // failure and error branches.
                submitButton.IsEnabled = true;
                if (result == null)
                {
                    Content = view;
                    await DisplayAlert("Ошибка", "Возникла неизвестная ошибка. Возможно, нет соединения с интернетом. Пожалуйста, попробуйте отправить заявку еще раз.", "Хорошо");
                }
                else
                {
                    Result = result;
                    // Ok with errors means the server rejected the details; the form stays with
                    // the messages. Any other reply moves on through ShowNextStep.
                    if (Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Ok && Result.Errors.Any())
                    {
                        Content = view;
                        errorLabel.Text = string.Join("\n", Result.Errors.ToArray());
                    }
                    else
                    {
                        await ShowNextStep();
                    }
                }
            };
            // The callback row's IsVisible is read once here, so it is hidden exactly when the
            // switch was disabled above.
            Content = new StackLayout
            {
                Padding = Styles.Padding,
                Spacing = Styles.Spacing,
                Children =
                {
                    loggedLayout,
                    unloggedLayout,
                    new StackLayout
                    {
                        Spacing = Styles.Spacing/2,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            manualSwitch,
                            new Label{ Text = "Позвоните мне для согласования всех деталей моего визита."}
                        },
                        IsVisible = manualSwitch.IsEnabled
                    },
                    errorLabel,
                    submitButton
                }
            };
        }

        private async System.Threading.Tasks.Task ShowCodeVerificationAsync()
        {
            var codeEntry = new Entry { Placeholder = "Секретный код из СМС", Keyboard = Keyboard.Numeric };
            var errorLabel = new Controls.ErrorLabel();
            var button = new Button { Text = "Отправить", Style = Styles.GetStyle(Styles.Name.ButtonPrimary) };
            button.Clicked += async (sender, e) =>
            {
                // A stale screen whose Result has moved past the Code state is re-dispatched
                // instead of verifying.
                if (Result == null || Result.State != Bririvo.WebApi.Shared.Data.Model.ConsultationState.Code)
                {
                    await ShowNextStep();
                    return;
                }

                codeEntry.Text = codeEntry.Text?.Trim();
                errorLabel.Text = null;
                // Only an integer is accepted; text such as "12a" or an empty field shows the
                // error without calling the server.
                if (!int.TryParse(codeEntry.Text, out var code))
                {
                    errorLabel.Text = "Секретный код введен некорректно.";
                    return;
                }

                var view = Content;
                Content = _loading;
                // Uses the UID from the response that reported the Code state.
                var result = await Data.Repository.Consultation.VerifyCode(Result.ConsultationUid.Value, code);
                if (result == null)
                {
                    Content = view;
                    await DisplayAlert("Ошибка", "Возникла неизвестная ошибка. Возможно, нет соединения с интернетом. Пожалуйста, попробуйте отправить заявку еще раз.", "Хорошо");
                }
                else
                {
                    Result = result;
                    // A reply still in the Code state with errors means a wrong code; the entry
                    // stays on screen for another try.
                    if (Result.State == Bririvo.WebApi.Shared.Data.Model.ConsultationState.Code && Result.Errors.Any())
                    {
                        Content = view;
                        errorLabel.Text = string.Join("\n", Result.Errors.ToArray());
                    }
                    else
                    {
                        await ShowNextStep();
                    }
                }
            };
            // Result.Message from the server is shown as the prompt above the code field.
            Content = new StackLayout
            {
                Padding = Styles.Padding,
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label { Text = Result.Message },
                    codeEntry,
                    errorLabel,
                    button
                }
            };
        }

        private async System.Threading.Tasks.Task ShowChangeSchedulesAsync()
        {
            var errorLabel = new Controls.ErrorLabel();
            // The server's errors explain why the chosen times could not be booked.
            if (Result.Errors.Any())
            {
                errorLabel.Text = string.Join("\n", Result.Errors.ToArray());
            }

            var button = new Button { Text = "Подобрать другие даты", Style = Styles.GetStyle(Styles.Name.ButtonPrimary) };
            button.Clicked += async (sender, e) =>
            {
                // Leaves this page; because Result is static, the next ConsultationForm to appear
                // finds the UID and sends the newly chosen times through Update.
                await Navigation.PopAsync();
            };
            Content = new StackLayout
            {
                Padding = Styles.Padding,
                Spacing = Styles.Spacing,
                Children =
                {
                    errorLabel,
                    button
                }
            };

        }

        private async System.Threading.Tasks.Task ShowCompleteAsync()
        {
            var errorLabel = new Controls.ErrorLabel();
            // Errors are shown alongside the completion message rather than blocking it.
            if (Result.Errors.Any())
            {
                errorLabel.Text = string.Join("\n", Result.Errors.ToArray());
            }

            var button = new Button { Text = "Контакты и схема проезда", Style = Styles.GetStyle(Styles.Name.ButtonPrimary) };
            button.Clicked += async (sender, e) =>
            {
                // Requires Application.Current.MainPage to be a Home instance for the cast to
                // succeed.
                await ((Home) Application.Current.MainPage).SelectMenuItemAsync(Home.MenuItemType.Contacts);
            };
            // The view is built from Result before Result is cleared below, so the message is
            // captured first.
            Content = new StackLayout
            {
                Padding = Styles.Padding,
                Spacing = Styles.Spacing,
                Children =
                {
                    errorLabel,
                    new Label
                    {
                        Text = Result.Message,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    button
                }
            };

            // Clearing the shared Result makes the next ConsultationForm start a new request from
            // the patient step.
            Result = null;
            // The cart is emptied in storage only; _cartItems on this instance keeps its cached
            // copy.
            await App.Db.ClearCartAsync();
            // Removes the first ConsultationCart page so going back skips the cart that was just
            // submitted; break stops enumerating right after the stack has been changed.
            foreach (var page in Navigation.NavigationStack)
            {
                if (page is ConsultationCart)
                {
                    Navigation.RemovePage(page);
                    break;
                }
            }
        }

        private async System.Threading.Tasks.Task<(int[] EmployeeScheduleId, string[] EmployeeScheduleTime, int[] DiagnosticScheduleId, string[] DiagnosticScheduleTime)> GetScheduleParamsAsync()
        {
            await EnsureCartItemsLoadedAsync();
            // All or nothing: a single item without a date or start time makes every array null,
            // so no partial schedule is ever sent.
            if (_cartItems.Any(o => !o.Date.HasValue || !o.FromTime.HasValue))
            {
                // not all schedules selected
                return (null, null, null, null);
            }

            // Items are split by their Type string; an item with any other Type is left out of
            // both groups.
            var employees = _cartItems.Where(o => o.Type == "Employee");
            var diagnostics = _cartItems.Where(o => o.Type == "Diagnostic");

            // A group with no items stays null rather than an empty array.
            int[] employeeIds = null;
            string[] employeeTimes = null;
            int[] diagnosticIds = null;
            string[] diagnosticTimes = null;
            if (employees.Any())
            {
                employeeIds = employees.Select(o => o.Id).ToArray();
                // Ids and times are projected from the same sequence, so index i of each array
                // refers to the same cart item. A start time of 9 hours 5 minutes gives "09:05"
                // after the day.month.year date, joined by a single space.
                employeeTimes = employees.Select(o => $"{o.Date.Value.ToString("dd.MM.yyyy")} {o.FromTime.Value.ToString("hh\\:mm")}").ToArray();
            }
            if (diagnostics.Any())
            {
                diagnosticIds = diagnostics.Select(o => o.Id).ToArray();
                diagnosticTimes = diagnostics.Select(o => $"{o.Date.Value.ToString("dd.MM.yyyy")} {o.FromTime.Value.ToString("hh\\:mm")}").ToArray();
            }
            return (employeeIds, employeeTimes, diagnosticIds, diagnosticTimes);
        }
    }
}
