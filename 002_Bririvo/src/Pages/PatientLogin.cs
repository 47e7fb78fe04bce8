using FFImageLoading.Svg.Forms;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bririvo.Controls;
using Bririvo.Security;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientLogin : ContentPage
    {
        #region Fields & Controls

        private Step _step;
        private Guid? _sessionId;
        private bool _isBiometryAvailable;
        private bool _isBiometryLoginEnabled;
        private bool _isAutoFocus;
        private int _passwordMinLength = 6;

        // Контейнеры
        private StackLayout _cardContainer;
        private StackLayout _passwordContainer;
        private StackLayout _phoneContainer;
        private StackLayout _codeContainer;
        private StackLayout _createPasswordContainer;
        private StackLayout _biometryContainer;
        private StackLayout _submitContainer;

        // Филды для ввода данных
        private Entry _cardNumEntry;
        private Entry _cardSuffixEntry;
        private Entry _passwordEntry;
        private Entry _phoneEntry;
        private Entry _codeEntry;
        private Entry _newPasswordEntry;
        private Entry _repeatPasswordEntry;

        // Чекбокс использования биометрии
        private Switch _biometryCheck;
        private Label _biometryCheckLabel;

        // Кнопки
        private Button _submitButton; // Кнопка "Отправить".
        private ImageButton _biometryButton; // Кнопка биометрии.
        private Button _demoButton; // Кнопка демонстрационного входа.
        private Button _aboutButton; // Кнопка перехода на страницу описания сервиса.

        // Отображения ошибок и загрузки
        private ErrorLabel _errorLabel;
        private LoadingIndicator _loading;

        #endregion // Fields & Controls.

        #region Public constructors

        /// <summary>
        /// Конструктор страницы.
        /// </summary>
        public PatientLogin()
        {
            Title = "Личный кабинет пациента";
            BackgroundColor = Styles.Colors.LightestGray;
            // Each time the page reappears, for example on returning from the demo, demo mode is
            // switched off again.
            Appearing += (sender, e) => { App.User.IsDemoMode = false; };

            InitControls();
        }

        #endregion // Public constructors.

        #region Private methods

        #region Инициализация

        /// <summary>
        /// Метод инициализации контролов.
        /// </summary>
        private void InitControls()
        {
            string[] cardNumSuffix = App.User.Card?.Split('-');
            // App.User.Card is split on '-' and only the first two parts are used. Non-digits are
            // stripped from the number part, e.g. "А01234-19" gives "01234" and "19". Without a
            // '-', both fields start empty.
            string cardNum = (cardNumSuffix != null) && (cardNumSuffix.Length > 1) ? Regex.Replace(cardNumSuffix[0], @"[^\d]+", "") : null;
            string cardSuffix = (cardNumSuffix != null) && (cardNumSuffix.Length > 1) ? cardNumSuffix[1] : null;
            string phone = App.User.Phone;

            // Ввод номера карты
            _cardNumEntry = new Entry()
            {
                Placeholder = "12345",
                Keyboard = Keyboard.Numeric,
                MaxLength = 6,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = cardNum,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _cardNumEntry.TextChanged += async (sender, e) =>
            {
                // Only user edits set this flag, because the initial Text is assigned before the
                // handler is attached. Until then the step methods do not move focus to an entry.
                _isAutoFocus = true;
                // Assigning Text inside its own TextChanged handler raises the event again. The
                // second pass finds nothing to strip, so it stops there.
                _cardNumEntry.Text = _cardNumEntry.Text != null ? Regex.Replace(_cardNumEntry.Text, @"[^\d]", string.Empty) : null;
                // Clearing the suffix raises its TextChanged, which calls CheckCardNumberAsync.
                // With an empty suffix that falls back to CardStep, so any edit of the number
                // forces the suffix and the rest of the login to be entered again.
                _cardSuffixEntry.Text = string.Empty;

                // Преключаемся обратно на ввод номера карты.
                CardStep();
            };

            // Ввод суффикса карты
            _cardSuffixEntry = new Entry()
            {
                Placeholder = "19",
                Keyboard = Keyboard.Numeric,
                MaxLength = 2,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = cardSuffix,
                WidthRequest = 50,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _cardSuffixEntry.TextChanged += async (sender, e) =>
            {
                _isAutoFocus = true;
                _cardSuffixEntry.Text = _cardSuffixEntry.Text != null ? Regex.Replace(_cardSuffixEntry.Text, @"[^\d]", string.Empty) : null;

                // Если верно ввели номер карты, то проверяем наличие пароля.
                await CheckCardNumberAsync();
            };

            // Контейнер блока ввода номера карты
            _cardContainer = new StackLayout()
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label() { Text = "Номер амбулаторной карты" },
                    new StackLayout()
                    {
                        Spacing = Styles.Spacing / 2,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label() { Text = "А", WidthRequest = 30, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center },
                            _cardNumEntry,
                            new Label() { Text = "—", WidthRequest = 20, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center },
                            _cardSuffixEntry
                        }
                    }
                }
            };

            // Ввод пароля
            _passwordEntry = new Entry()
            {
                IsPassword = true,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _passwordEntry.TextChanged += (sender, e) =>
            {
                _passwordEntry.Text = _passwordEntry.Text?.Trim();
                // Text can be null here, since PasswordStep assigns null, hence the null check.
                // Enabling needs at least _passwordMinLength characters (6) after trimming.
                _submitButton.IsEnabled = (_passwordEntry.Text != null) && (_passwordEntry.Text.Length >= _passwordMinLength);

                // Если авторизация биометрией доступна и пароль корректен, то отображаем блок с предложением запомнить использование биометрии.
                _biometryContainer.IsVisible = _isBiometryAvailable && _submitButton.IsEnabled;
            };

            // Кнопка для перехода к вводу СМС кода, если пользователь не может ввести пароль.
            var orPasswordButton = new Button()
            {
                Text = "Забыли пароль? Войдите по СМС-коду.",
                Style = Styles.GetStyle(Styles.Name.ButtonMicroLink)
            };

            orPasswordButton.Clicked += (sender, e) =>
            {
                _errorLabel.Text = null;

                // Переключаемся на ввод телефонного номера.
                PhoneStep();
            };

            // Контейнер блока ввода пароля
            _passwordContainer = new StackLayout()
            {
                Spacing = Styles.Spacing / 2,
                Children =
                {
                    new Label() { Text = "Пароль" },
                    new StackLayout()
                    {
                        Spacing = 5,
                        Children =
                        {
                            _passwordEntry,
                            orPasswordButton
                        }
                    }
                },
                IsVisible = false
            };

            // Ввод телефонного номера
            _phoneEntry = new Entry()
            {
                Text = phone,
                Keyboard = Keyboard.Telephone,
                MaxLength = 10,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _phoneEntry.TextChanged += (sender, e) =>
            {
                _phoneEntry.Text = !string.IsNullOrEmpty(_phoneEntry.Text) ? Regex.Replace(_phoneEntry.Text, @"[^\d]", string.Empty) : null;
                // Exactly 10 digits starting with 9 are required; the "+7" prefix is a separate
                // label. E.g. "9123456789" enables the button, "8123456789" does not.
                _submitButton.IsEnabled = _phoneEntry.Text != null && (_phoneEntry.Text.Length == 10) && _phoneEntry.Text.StartsWith("9");
            };

            // Контейнер блока ввода телефонного номера
            _phoneContainer = new StackLayout()
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label() { Text = "Мобильный телефон" },
                    new StackLayout()
                    {
                        Spacing = Styles.Spacing / 2,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label() { Text = "+7", WidthRequest = 30, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center },
                            _phoneEntry,
                        }
                    },
                },
                IsVisible = false
            };

            // Ввод СМС кода
            _codeEntry = new Entry()
            {
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _codeEntry.TextChanged += async (sender, e) =>
            {
                // The code is sent for checking automatically at 4 digits. CodeStep hides the
                // submit container, so this is the normal way to verify.
                _codeEntry.Text = !string.IsNullOrEmpty(_codeEntry.Text) ? Regex.Replace(_codeEntry.Text, @"[^\d]", string.Empty) : null;

                // Если ввели код корректно, то автоматически запускаем проверку СМС кода.
                if ((_codeEntry.Text != null) && (_codeEntry.Text.Length == 4))
                {
                    await VerifyPhoneAsync();
                }
            };

            // Контейнер блока ввода СМС кода
            _codeContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label() {Text = "Код из СМС", VerticalOptions = LayoutOptions.Center},
                    _codeEntry
                },
                IsVisible = false
            };

            // Ввод нового пароля
            _newPasswordEntry = new Entry()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                IsPassword = true,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _newPasswordEntry.TextChanged += async (sender, e) =>
            {
                _newPasswordEntry.Text = _newPasswordEntry.Text.Trim();
                // The repeat field stays disabled until the new password reaches 6 characters.
                _repeatPasswordEntry.IsEnabled = _newPasswordEntry.Text.Length >= _passwordMinLength;
                // Submit needs both a length of at least 6 and an exact match with the repeat.
                // Both handlers recompute it, so editing either field keeps it current.
                _submitButton.IsEnabled = (_newPasswordEntry.Text.Length >= _passwordMinLength) && (_newPasswordEntry.Text == _repeatPasswordEntry.Text);
            };

            // Проверка еще раз пароля
            _repeatPasswordEntry = new Entry()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                IsPassword = true,
                IsEnabled = false,
                Style = Styles.GetStyle(Styles.Name.EntryLarge)
            };

            _repeatPasswordEntry.TextChanged += async (sender, e) =>
            {
                _repeatPasswordEntry.Text = _repeatPasswordEntry.Text.Trim();
                _submitButton.IsEnabled = (_newPasswordEntry.Text.Length >= _passwordMinLength) && (_newPasswordEntry.Text == _repeatPasswordEntry.Text);

                // Если авторизация биометрией доступна и пароль корректен, то отображаем блок с предложением запомнить использование биометрии.
                _biometryContainer.IsVisible = _isBiometryAvailable && _submitButton.IsEnabled;
            };

            // Контейнер блока ввода и проверки пароля
            _createPasswordContainer = new StackLayout()
            {
                Spacing = Styles.Spacing,
                Children =
                {
                    new Label() { Text = "Придумайте пароль"},
                    new StackLayout()
                    {
                        Children =
                        {
                            _newPasswordEntry,
                            new Label() { Text = "минимум 6 символов", Style = Styles.GetStyle(Styles.Name.LabelMicroGray) },
                        }
                    },
                    new Label() { Text = "Повторите ввод пароля", IsEnabled = false },
                    _repeatPasswordEntry
                },
                IsVisible = false
            };

            // Чекбокс использования биометрии при входе в ЛК пациента.
            _biometryCheck = new Switch()
            {
                IsToggled = App.User.IsBiometryAllowed,
                VerticalOptions = LayoutOptions.Center
            };
            
            _biometryCheckLabel =  new Label()
            {
                Text = "Использовать биометричекую аутентификацию при следующем входе",
                VerticalOptions = LayoutOptions.Center,
            };

            _biometryContainer = new StackLayout()
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Spacing = Styles.Spacing / 2,
                Children = 
                {
                    _biometryCheck,
                    _biometryCheckLabel
                }
            };

            // Кнопка продолжить.
            _submitButton = new Button()
            {
                Text = "Войти",
                Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
            };

            // The step picks what the submit button does. In the Card step the submit container is
            // hidden, so no branch is needed for it.
            _submitButton.Clicked += async (sender, e) =>
            {
                _errorLabel.Text = null;

                // Нажали кнопку входа паролем.
                if (_step == Step.Password)
                {
                    await VerifyPasswordAsync();
                }
                // Нажали кнопку запроса СМС кода.
                else if (_step == Step.Phone)
                {
                    await SendSmsAsync();
                }
                // Кнопка проверки СМС кода.
                else if (_step == Step.Code)
                {
                    await VerifyPhoneAsync();
                }
                // Кнопка создания пароля.
                else if (_step == Step.CreatePassword)
                {
                    await CreatePasswordAsync();
                }
            };

            // Кнопка входа по биометрии.
            _biometryButton = new ImageButton()
            {
                Source = ImageSource.FromFile("Icon_Fingerprint.png"),
                WidthRequest = 30,
                HeightRequest = 30,
                IsVisible = false
            };

            _biometryButton.Clicked += async (sender, e) =>
            {
                _errorLabel.Text = null;

                await LoginWithBiometryAsync();
            };

            // Контейнер блока с кнопкой продолжить.
            _submitContainer = new StackLayout()
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Spacing = Styles.Spacing,
                Children = {_submitButton, _biometryButton}
            };

            // Отображение ошибок.
            _errorLabel = new ErrorLabel();
            
            // Отображение загрузки.
            _loading = new LoadingIndicator() {IsVisible = false};

            // Кнопка демо-режима.
            _demoButton = new Button()
            {
                Text = "Демонстрационный режим",
                Style = Styles.GetStyle(Styles.Name.ButtonLink)
            };

            _demoButton.Clicked += (sender, e) =>
            {
                // The flag must be set before the Patient page is created and pushed.
                App.User.IsDemoMode = true;
                Navigation.PushAsync(new Patient());
            };

            // Кнопка перехода на страницу описания сервиса.
            _aboutButton = new Button()
            {
                Text = "О личном кабинете",
                Style = Styles.GetStyle(Styles.Name.ButtonLink)
            };

            _aboutButton.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new PatientAbout());
            };

            // Содержимое страницы.
            Content = new ScrollView()
            {
                Padding = Styles.Padding,
                Content = new StackLayout()
                {
                    Spacing = Styles.Spacing,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new InlineDialog()
                        {
                            Padding = new Thickness(Styles.Padding, Styles.Padding * 2),
                            Content = new StackLayout()
                            {
                                Spacing = Styles.Spacing,
                                Children =
                                {
                                    new StackLayout()
                                    {
                                        HorizontalOptions = LayoutOptions.Center,
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = Styles.Spacing,
                                        Children =
                                        {
                                            new SvgCachedImage()
                                            {
                                                Source = SvgImageSource.FromResource("Bririvo.Resources.Logo.svg"),
                                                HorizontalOptions = LayoutOptions.Start,
                                                VerticalOptions = LayoutOptions.Center,
                                                WidthRequest = 30
                                            },
                                            new Label()
                                            {
                                                Text = "Вход в личный кабинет\nпациента",
                                                FontAttributes = FontAttributes.Bold,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.Center,
                                            },
                                        }
                                    },
                                    new Delimiter(),
                                    _loading,
                                    _errorLabel,
                                    _cardContainer,
                                    _passwordContainer,
                                    _phoneContainer,
                                    _codeContainer,
                                    _createPasswordContainer,
                                    _biometryContainer,
                                    _submitContainer,
                                    _demoButton
                                }
                            }
                        },
                        _aboutButton
                    }
                }
            };

            // Проверяем наличие доступной аутентификации по биометрии (Touch ID или Face ID).
            Plugin.Fingerprint.CrossFingerprint.Current.GetAuthenticationTypeAsync().ContinueWith(async (task) =>
            {
                if (task.Result == AuthenticationType.None) // Не поддерживается.
                {
                    return;
                }
                else if (task.Result == AuthenticationType.Fingerprint) // Настраиваем для Touch ID.
                {
                    _biometryCheckLabel.Text = "Использовать Touch ID при следующем входе";
                }
                else if (task.Result == AuthenticationType.Face) // Настраиваем для Face ID.
                {
                    _biometryCheckLabel.Text = "Использовать Face ID при следующем входе";
                }

                _isBiometryAvailable = true;

                // Включаем вход по биометрии, если он разрешен.
                _isBiometryLoginEnabled = _isBiometryAvailable && AuthenticationService.IsBiometryEnabled;
                _biometryButton.IsVisible = _isBiometryLoginEnabled;
                                                            
                // When biometry login is enabled, the prompt starts by itself as soon as the check
                // completes, without a tap.
                if (_isBiometryLoginEnabled) // Если есть сохранненые данные для аутентификации по биометрии.
                {
                    await LoginWithBiometryAsync();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Проверяем номер карты и, если пациент его вводил ранее, то показываем поле ввода пароля.
            CheckCardNumberAsync();
        }
        #endregion // Инициализация.

        /// <summary>
        /// Метод проверки номера карты (Проверяется, верно ли введен номер карты и отображается поле ввода пароля или login step).
        /// </summary>
        private async Task CheckCardNumberAsync()
        {
            _errorLabel.Text = null;

            // Если карта введена полностью, то проверяем номер карты.
            if (!string.IsNullOrEmpty(_cardNumEntry.Text) && !string.IsNullOrEmpty(_cardSuffixEntry.Text) && _cardSuffixEntry.Text.Length == 2)
            {
                _loading.IsVisible = true;

                // null means the request failed. true or false tells whether a password already
                // exists for this card.
                bool? isPasswordAvailable = await Bririvo.Data.Repository.Patient.GetIsPasswordAvailableAsync(GetEnteredCardNumber());

                _loading.IsVisible = false;

                // Если запрос выполнился успешно.
                if (isPasswordAvailable.HasValue)
                {
                    // Если есть пароль, то показываем login step с полем ввода пароля.
                    if (isPasswordAvailable.Value)
                    {
                        PasswordStep();
                    }
                    else // Если нет пароля, то показываем login step с полем ввода телефонного номера.
                    {
                        PhoneStep();
                    }
                }
                else // Если проверить карту не удалось.
                {
                    _errorLabel.Text = "При проверке номера карты возникла ошибка. Пожалуйста, попробуйте ввести номер заново.";
                }
            }
            else // Если карта введена неполностью, то показываем login step с полями ввода карты.
            {
                CardStep();
            }
        }

        /// <summary>
        /// Метод отправки СМС.
        /// </summary>
        private async Task SendSmsAsync()
        {
            _errorLabel.Text = null;

            // Если на экран выбора входа по СМС, то проверяем введен ли корректно номер телефона и отправляем СМС.
            if (!String.IsNullOrEmpty(_cardNumEntry.Text) && !String.IsNullOrEmpty(_cardSuffixEntry.Text) && !String.IsNullOrEmpty(_phoneEntry.Text))
            {
                _loading.IsVisible = true;

                // Stored as AuthenticationService.SendSmsCodeAsync stores them, so the account and the
                // booking form show this login's card and phone.
                await AuthenticationService.StoreSmsCredentialsAsync(GetEnteredCardNumber(), _phoneEntry.Text);

                VCodeSendSmsResult sendResult = await Bririvo.Data.Repository.Patient.SendSmsCodeAsync(GetEnteredCardNumber(), _phoneEntry.Text);

                _loading.IsVisible = false;

                if (sendResult != null) // Если запрос выполнился.
                {
                    if (sendResult.MethodResult.IsSuccess) // Если СМС отправлено.
                    {
                        // The session id is kept for VerifyPhoneAsync, which refuses to check a
                        // code without it and falls back to CardStep.
                        _sessionId = sendResult.SessionId;

                        // Переходим к вводу кода из СМС.
                        CodeStep();
                    }
                    else // Если возникла ошибка.
                    {
                        _errorLabel.Text = sendResult.MethodResult.ErrorMessage;
                    }
                }
                else
                {
                    _errorLabel.Text = "При отправке СМС возникла ошибка. Пожалуйста, попробуйте еще раз.";
                }
            }
            else // Если карта введена неполностью, то показываем login step с полями ввода карты.
            {
                CardStep();
            }
        }

        /// <summary>
        /// Метод проверки пароля и входа в ЛК.
        /// </summary>
        private async Task VerifyPasswordAsync()
        {
            _errorLabel.Text = null;

            // Если на экране ввода пароля и введен верный формат карты и пароля.
            if (!string.IsNullOrEmpty(_cardNumEntry.Text) && !string.IsNullOrEmpty(_cardSuffixEntry.Text) && !string.IsNullOrEmpty(_passwordEntry.Text))
            {
                _loading.IsVisible = true;

                // Builds the same string as GetEnteredCardNumber.
                await AuthenticationService.LoginWithPasswordAsync(
                    $"{_cardNumEntry.Text}-{_cardSuffixEntry.Text}",
                    _passwordEntry.Text,
                    onSuccess: () => // Если удается войти по паролю.
                    {
                        _loading.IsVisible = false;

                        // The biometry preference is stored only after a successful login, never
                        // when login fails.
                        App.User.IsBiometryAllowed = _biometryCheck.IsToggled;

                        SuccessLogin(); // Переходим в ЛК.
                    },
                    onError: (errorCode, errorMessage) => // Если не удается войти по паролю.
                    {
                        _loading.IsVisible = false;

                        // Выводим сообщение об ошибке.
                        if (errorCode == "INVALID PASSWORD") // Если введен неверный пароль.
                        {
                            // Clearing only the password keeps the card number, so the user can
                            // retry at once.
                            _passwordEntry.Text = String.Empty;
                            _passwordEntry.Focus();
                        }
                        else // Если ошибка на стороне сервера, то переключаемся на ввод телефонного номера.
                        {
                            PhoneStep();
                        }

                        _errorLabel.Text = errorMessage;
                    });
            }
            else // Если карта введена неполностью, то показываем login step с полями ввода карты.
            {
                CardStep();
            }
        }

        /// <summary>
        /// Метод проверки СМС кода.
        /// </summary>
        private async Task VerifyPhoneAsync()
        {
            _errorLabel.Text = null;

            // Если на экране ввода кода из СМС и введен верный формат кода.
            if ((_sessionId.HasValue) && (!string.IsNullOrEmpty(_codeEntry.Text)) && _codeEntry.Text.Length == 4 && int.TryParse(_codeEntry.Text, out int smsCode))
            {
                _loading.IsVisible = true;

                await AuthenticationService.LoginVerifyPhoneAsync(
                    _sessionId.Value,
                    smsCode,
                    onSuccess: () => // Если код успешно проверен.
                    {
                        _loading.IsVisible = false;

                        // Переходим к созданию пароля.
                        CreatePasswordStep();
                    },
                    onError: (errorCode, errorMessage) => // Если не удается проверить код.
                    {
                        _loading.IsVisible = false;

                        // Выводим сообщение об ошибке.
                        if (errorCode == "INVALID CODE") // Если введен неверный код.
                        {
                            // Setting null raises TextChanged again. The handler skips
                            // verification because the text is null, so this does not loop.
                            _codeEntry.Text = null;
                            _codeEntry.Focus();
                        }
                        else // Если ошибка на стороне сервера, то переключаемся на ввод телефонного номера.
                        {
                            PhoneStep();
                        }

                        _errorLabel.Text = errorMessage;
                    });
            }
            else // Если карта введена неполностью, то показываем login step с полями ввода карты.
            {
                CardStep();
            }
        }

        /// <summary>
        /// Метод создания или обновления пароля.
        /// </summary>
        private async Task CreatePasswordAsync()
        {
            _errorLabel.Text = null;

            // Если на экране создания пароля и пароль введен.
            if (!string.IsNullOrEmpty(_cardNumEntry.Text) && !string.IsNullOrEmpty(_cardSuffixEntry.Text) && !string.IsNullOrEmpty(_newPasswordEntry.Text))
            {
                _loading.IsVisible = true;

                MethodResult createResult = await Bririvo.Data.Repository.Patient.CreateOrUpdatePasswordAsync(GetEnteredCardNumber(), _newPasswordEntry.Text);

                _loading.IsVisible = false;

                if (createResult != null) // Если запрос выполнился.
                {
                    if (createResult.IsSuccess)
                    {
                        // The biometry preference is saved only after the password was created
                        // successfully.
                        App.User.IsBiometryAllowed = _biometryCheck.IsToggled;
                        
                        SuccessLogin(); // Переходим в ЛК.
                    }
                    else
                    {
                        _errorLabel.Text = createResult.ErrorMessage;
                    }
                }
                else
                {
                    _errorLabel.Text = "При создании пароля возникла ошибка. Пожалуйста, попробуйте еще раз.";
                }
            }
        }

        /// <summary>
        /// Метод перехода к вводу номера карты.
        /// </summary>
        private void CardStep()
        {
            _step = Step.Card;

            _cardContainer.IsVisible = true;
            _passwordContainer.IsVisible = false;
            _phoneContainer.IsVisible = false;
            _codeContainer.IsVisible = false;
            _createPasswordContainer.IsVisible = false;
            _biometryContainer.IsVisible = false;
            _demoButton.IsVisible = true;
            _submitContainer.IsVisible = false;

            // In the card, password and phone steps, the biometry button is shown only if biometry
            // login is enabled. The code and create-password steps always hide it.
            _biometryButton.IsVisible = _isBiometryLoginEnabled;
        }

        /// <summary>
        /// Метод перехода к вводу пароля.
        /// </summary>
        private void PasswordStep()
        {
            _step = Step.Password;

            _cardContainer.IsVisible = true;
            _passwordContainer.IsVisible = true;
            _phoneContainer.IsVisible = false;
            _codeContainer.IsVisible = false;
            _createPasswordContainer.IsVisible = false;
            _biometryContainer.IsVisible = false;
            _demoButton.IsVisible = false;

            // Setting null raises TextChanged, which recomputes the submit button and the biometry
            // offer. Submit is then disabled again below.
            _passwordEntry.Text = null;

            // The flag is false for a card prefilled at start, so the keyboard does not pop up on
            // its own.
            if (_isAutoFocus) // Фокусируемся, если клиент действительно вводит карту, а не перешел по кнопке.
            {
                _passwordEntry.Focus();
            }

            _submitContainer.IsVisible = true;
            _submitButton.Text = "Войти";
            _submitButton.IsEnabled = false;

            _biometryButton.IsVisible = _isBiometryLoginEnabled;
        }

        /// <summary>
        /// Метод перехода к вводу телефонного номера.
        /// </summary>
        private void PhoneStep()
        {
            _step = Step.Phone;

            _cardContainer.IsVisible = true;
            _passwordContainer.IsVisible = false;
            _phoneContainer.IsVisible = true;
            _codeContainer.IsVisible = false;
            _createPasswordContainer.IsVisible = false;
            _biometryContainer.IsVisible = false;
            _demoButton.IsVisible = false;

            _phoneEntry.Text = null;

            if (_isAutoFocus) // Фокусируемся, если клиент действительно что-то вводит, а не перешел по кнопке.
            {
                _phoneEntry.Focus();
            }

            _submitContainer.IsVisible = true;
            _submitButton.Text = "Получить СМС-код";
            _submitButton.IsEnabled = false;

            _biometryButton.IsVisible = _isBiometryLoginEnabled;
        }

        /// <summary>
        /// Метод перехода к вводу СМС кода.
        /// </summary>
        private void CodeStep()
        {
            _step = Step.Code;

            _cardContainer.IsVisible = false;
            _passwordContainer.IsVisible = false;
            _phoneContainer.IsVisible = false;
            _codeContainer.IsVisible = true;
            _createPasswordContainer.IsVisible = false;
            _biometryContainer.IsVisible = false;
            _demoButton.IsVisible = false;

            _codeEntry.Text = null;
            // Focus is set unconditionally because this step is reached only after the user
            // requested an SMS.
            _codeEntry.Focus();

            _submitContainer.IsVisible = false;
            _biometryButton.IsVisible = false;
        }
        
        /// <summary>
        /// Метод перехода к созданию пароля.
        /// </summary>
        private void CreatePasswordStep()
        {
            _step = Step.CreatePassword;

            _cardContainer.IsVisible = false;
            _passwordContainer.IsVisible = false;
            _phoneContainer.IsVisible = false;
            _codeContainer.IsVisible = false;
            _createPasswordContainer.IsVisible = true;
            _biometryContainer.IsVisible = false;
            _demoButton.IsVisible = false;

            _newPasswordEntry.Text = null;
            _newPasswordEntry.Focus();

            _repeatPasswordEntry.Text = null;
            // Of the two Focus calls, the later one on the repeat field is the one that takes
            // effect.
            _repeatPasswordEntry.Focus();

            _submitContainer.IsVisible = true;
            _submitButton.Text = "Создать пароль";
            _submitButton.IsEnabled = false;
            _biometryButton.IsVisible = false;
        }

        /// <summary>
        /// Метод входа по биометрии.
        /// </summary>
        private async Task LoginWithBiometryAsync()
        {
            // Пытаемся авторизоваться по биометрии и в случае успеха переходим в ЛК.
            await AuthenticationService.LoginWithBiometryAsync(
                onSuccess: () => { SuccessLogin(); },
                onError: (errorMessage) =>
                {
                    // Выводим сообщение об ошибке.
                    Device.BeginInvokeOnMainThread(() => { _errorLabel.Text = errorMessage; });
                });            
        }

        /// <summary>
        /// Обработчик успешного входа в ЛК.
        /// </summary>
        private void SuccessLogin()
        {
            // Navigation runs on the main thread because the success callbacks may fire on another
            // thread. MainPage must be a Home, or the cast throws.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ((Home)Application.Current.MainPage).SelectMenuItemAsync(Home.MenuItemType.Patient);
            });
        }

        /// <summary>
        /// Получить строку вида: 1234-19.
        /// </summary>
        private string GetEnteredCardNumber()
        {
            // Example: number "12345" and suffix "19" give "12345-19".
            return $"{_cardNumEntry.Text}-{_cardSuffixEntry.Text}";
        }

        #endregion // Private methods

        #region Private types

        /// <summary>
        /// Шаги входа в ЛК.
        /// </summary>
        private enum Step
        {
            /// <summary>
            /// Card is 0, the enum default, so a new page starts in the Card step before any step
            /// method runs.
            /// </summary>
            Card = 0,
            Password = 1,
            Phone = 2,
            Code = 3,
            CreatePassword = 4
        }

        #endregion // Private types
    }
}
