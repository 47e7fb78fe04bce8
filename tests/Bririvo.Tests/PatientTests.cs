/*
 * Exercises the patient account screens: password, SMS-code and biometric login, account sections,
 * appointment cancelling, lab results and card payments. Do and Start are hidden by versions that
 * turn no-break and narrow no-break spaces into plain spaces, so expected amounts can be written
 * as '1 500 ₽'. Login fills the card number's two parts and the password on the start screen. The
 * tests then navigate with Do, check the screen text, and look into Patients' records of SMS,
 * slots and payment orders to confirm what the app did. Patient 12345-19 has a password; 54321-20
 * gets one from the test.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Bririvo.Tests
{
    public class PatientTests : AppTestBase
    {
        /// <summary>The screen with no-break spaces (ru-RU group separator) as plain spaces.</summary>
        private new string Do(params string[] commands) => base.Do(commands).Replace('\u00A0', ' ').Replace('\u202F', ' ');

        private new string Start(System.Guid? appId = null) => base.Start(appId).Replace('\u00A0', ' ').Replace('\u202F', ' ');

        /// <summary>
        /// The card text is split at '-' into the two fields whose placeholders are 12345 and 19; a
        /// card without '-' throws on parts[1].
        /// </summary>
        private string Login(string card = "12345-19", string password = "secret1")
        {
            Start();
            var parts = card.Split('-');
            return Do($"type 12345 = {parts[0]}", $"type 19 = {parts[1]}", $"type Пароль = {password}", "tap Войти");
        }

        /// <summary>Patient 54321-20 has no password in the data file; the test gives it one.</summary>
        private string LoginWithBills()
        {
            // Bills and the second contract belong to this patient, so tests about them log in as
            // it.
            Patients.ByCard("54321-20").Password = "secret2";
            return Login("54321-20", "secret2");
        }

        /// <summary>A sensor that answers its type when the test says, and accepts every prompt.</summary>
        private class LateSensor : IFingerprint
        {
            /// <summary>
            /// Stays pending until the test calls SetResult, so the login page starts up before the
            /// sensor type is known.
            /// </summary>
            public readonly TaskCompletionSource<AuthenticationType> Type = new TaskCompletionSource<AuthenticationType>();

            public Task<AuthenticationType> GetAuthenticationTypeAsync() => Type.Task;

            /// <summary>
            /// Every prompt succeeds at once, so a login through the sensor never waits for the
            /// user.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default) =>
                Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded });
        }

        /// <summary>
        /// Enters patient 54321-20's card and the given phone and asks for a code; whether the
        /// phone matches the card decides what follows.
        /// </summary>
        private string SmsCodeStep(string phone)
        {
            Start();
            return Do("type 12345 = 54321", "type 19 = 20", $"type +7 = {phone}", "tap Получить СМС-код");
        }

        [Fact]
        public void PasswordLoginOpensTheAccount()
        {
            var screen = Login();
            Assert.Contains("== A12345-19 == [Выйти]", screen);
            Assert.Contains("- Гистологические исследования", screen);
        }

        [Fact]
        public void SmsCodeLoginThenNewPasswordOpensTheAccount()
        {
            var screen = SmsCodeStep("9267654321");
            Assert.Contains("Код из СМС", screen);
            var sms = Patients.Sms.Sent.Last();
            Assert.Equal("9267654321", sms.Phone);
            screen = Do($"type Код из СМС = {sms.Code}");
            Assert.Contains("Придумайте пароль", screen);
            screen = Do("type Придумайте пароль = secret2", "type Повторите ввод пароля = secret2", "tap Создать пароль");
            Assert.Contains("== A54321-20 == [Выйти]", screen);
            Assert.Contains("Лицевой счёт\n[Оплата]", screen);
            Assert.Equal("secret2", Patients.ByCard("54321-20").Password);
        }

        [Fact]
        public void BiometryLoginAfterRestart()
        {
            var sensor = new LateSensor();
            CrossFingerprint.Current = sensor;
            try
            {
                Start();
                // The page takes the sensor's answer on the UI thread.
                var uiThread = Thread.CurrentThread;
                var offUiThread = false;
                // Each label raises the flag if its Text changes on any thread other than the
                // test's; the flag is checked after login.
                foreach (var label in Session.ShownPage.Descendants().OfType<Label>())
                    label.PropertyChanged += (sender, e) => offUiThread |= e.PropertyName == nameof(Label.Text) && Thread.CurrentThread != uiThread;
                // Completing the type only now makes the sensor's answer arrive after the labels
                // are being watched.
                sensor.Type.SetResult(AuthenticationType.Fingerprint);
                Do("type 12345 = 12345", "type 19 = 19", "type Пароль = secret1", "toggle Использовать Touch ID при следующем входе", "tap Войти");
                Assert.False(offUiThread);
                // A fresh start with the biometric option switched on opens the account without
                // typing.
                var screen = Start();
                Assert.Contains("== A12345-19 == [Выйти]", screen);
            }
            finally
            {
                CrossFingerprint.Current = new FingerprintStandIn();
            }
        }

        [Fact]
        public void DemoModeShowsTheDemoPatient()
        {
            Start();
            var screen = Do("tap Демонстрационный режим");
            Assert.Contains("== Демонстрационный режим ==", screen);
            Assert.Contains("2 500 ₽", screen);
        }

        [Fact]
        public void AboutPageTellsHowToConnect()
        {
            Start();
            var screen = Do("tap О личном кабинете");
            Assert.Contains("== О личном кабинете пациента ==", screen);
            Assert.Contains("Как подключить личный кабинет", screen);
        }

        /// <summary>
        /// After logout the login form returns with no logout button. The second patient's payment
        /// form then shows an empty payer name and email, so nothing typed for the first payer
        /// carries over.
        /// </summary>
        [Fact]
        public void ContractBarAndLogout()
        {
            var screen = Login();
            Assert.Contains("Баланс\n1 500 ₽\n[Оплата]\n[История]", screen);
            Assert.Contains("!! История операций [Операции по лицевому счёту] [Онлайн-платежи]", Do("tap История"));
            Assert.Contains("== Онлайн-оплата ==", Do("answer Отмена", "tap Оплата"));
            Do("type Сумма = 500", "type ФИО плательщика = Соколов Иван Петрович", "type Email = ivan@mail.ru", "tap Оплатить картой", "back");
            screen = Do("back", "tap Выйти");
            Assert.Contains("!! Выйти из личного кабинета?", screen);
            screen = Do("answer Выйти");
            Assert.Contains("Номер амбулаторной карты", screen);
            Assert.DoesNotContain("Выйти", screen);
            // The next patient's payment form keeps nothing of the previous payer.
            Patients.ByCard("54321-20").Password = "secret2";
            screen = Do("type 12345 = 54321", "type 19 = 20", "type Пароль = secret2", "tap Войти", "tap Оплата", "tap Оплатить #2");
            Assert.Contains("{ФИО плательщика} \n{Email для отправки чека} \n", screen);
        }

        /// <summary>
        /// A prescription lists its services with prices, and choosing a specialist opens a booking
        /// list that includes the matching cardiologist.
        /// </summary>
        [Fact]
        public void PrescriptionLeadsToBookableSpecialists()
        {
            Login();
            var screen = Do("tap Направления и назначения");
            Assert.Contains("- Лабораторная диагностика | ", screen);
            Assert.Contains("cito!", screen);
            Assert.Contains("Забор крови из вены - 0р.", Do("tap Лабораторная диагностика"));
            Do("back");
            screen = Do("tap Консультация кардиолога");
            Assert.Contains("Приём врача-кардиолога первичный", screen);
            screen = Do("tap Выбрать специалиста");
            Assert.Contains("== Запись к специалисту ==", screen);
            Assert.Contains("Попова Елена Андреевна | Врач-кардиолог", screen);
            Assert.Contains("[Записаться на приём]", screen);
        }

        /// <summary>
        /// Exactly one slot of employee 4 is held by the patient before the cancel and none after
        /// it, which shows the cancellation reached the server.
        /// </summary>
        [Fact]
        public void DoctorAppointmentIsCancelledAndAddLeadsToBooking()
        {
            Login();
            var screen = Do("tap Текущая запись к врачам");
            Assert.Contains("- Попова Елена Андреевна | Врач-кардиолог | ", screen);
            Assert.Single(Patients.Data.Slots, o => o.EmployeeId == 4 && o.TakenBy == "12345-19");
            Assert.Contains("!! Отменить визит?", Do("tap Icon_Remove"));
            screen = Do("answer Да, отменить");
            Assert.Contains("Список пуст", screen);
            Assert.DoesNotContain(Patients.Data.Slots, o => o.EmployeeId == 4 && o.TakenBy == "12345-19");
            Assert.Contains("== Запись на приём к врачу ==", Do("tap Добавить запись к врачу"));
        }

        [Fact]
        public void TestAppointmentIsCancelledAndAddLeadsToBooking()
        {
            // Same flow for test bookings, checked through the slot's DiagnosticId instead of the
            // employee.
            Login();
            var screen = Do("tap Текущая запись на исследования");
            Assert.Contains("- Электрокардиография | ", screen);
            screen = Do("tap Icon_Remove", "answer Да, отменить");
            Assert.Contains("Список пуст", screen);
            Assert.DoesNotContain(Patients.Data.Slots, o => o.DiagnosticId == 4 && o.TakenBy == "12345-19");
            Assert.Contains("== Запись на диагностику ==", Do("tap Добавить запись на исследование"));
        }

        [Fact]
        public void ConsultationsListAndConclusion()
        {
            Login();
            var screen = Do("tap Консультации");
            Assert.Contains("== Амбулаторные консультации ==", screen);
            Assert.Contains("- Кардиология | ", screen);
            screen = Do("tap Хирургия");
            Assert.Contains("<Иванов Пётр Сергеевич>", screen);
            Assert.Contains("Приём врача-хирурга первичный", screen);
            Assert.Contains("Диагноз\nХронический холецистит.", screen);
        }

        [Fact]
        public void LabAnalysisMarksOutOfRangeValues()
        {
            Login();
            Do("tap Лабораторные анализы");
            var screen = Do("tap Общий анализ крови");
            Assert.Contains("Внимание! Результаты лабораторных исследований", screen);
            Assert.Contains("Гемоглобин\nНорма: 120-160\n112\nг/л", screen);
            var page = Session.ShownPage;
            // Value finds the one label with that text, and Arrow finds the visible arrow image in
            // the same StackLayout. Both use Single, so duplicate texts or more than one visible
            // arrow fail the test. 112 lies below the 120-160 range and gets the down arrow; 11.8
            // gets the up arrow and the error colour, while in-range values stay black.
            Label Value(string text) => page.Descendants().OfType<Label>().Single(o => o.Text == text);
            string Arrow(string text) => (((StackLayout)Value(text).Parent).Children.OfType<Image>().Single(o => o.IsVisible).Source as FileImageSource)?.File;
            Assert.Equal("Patient_LabArrowDown.png", Arrow("112"));
            Assert.Equal("Patient_LabArrowUp.png", Arrow("11.8"));
            Assert.Equal(Styles.Colors.TextError, Value("11.8").TextColor);
            Assert.Equal(Color.Black, Value("4.2").TextColor);
            Assert.Equal(Color.Black, Value("12").TextColor);
            Assert.Contains("Альбумин\nНорма: от 35\n", Do("back", "tap Биохимический анализ крови"));
        }

        [Fact]
        public void StudiesListsAndDetails()
        {
            Login();
            var screen = Do("tap Лучевая диагностика", "tap Рентгенография органов грудной клетки");
            Assert.Contains("Оборудование: Цифровой рентген-аппарат", screen);
            screen = Do("back", "back", "tap Функциональная диагностика", "tap Электрокардиография");
            Assert.Contains("Заключение\nВариант нормы.", screen);
            screen = Do("back", "back", "tap Эндоскопические исследования");
            Assert.Contains("== Эндоскопическая диагностика ==", screen);
            screen = Do("tap Эзофагогастродуоденоскопия");
            Assert.Contains("Оборудование: Видеогастроскоп", screen);
            screen = Do("back", "back", "tap Гистологические исследования");
            Assert.Contains("Биоптат слизистой двенадцатиперстной кишки | Исследование запущено в работу и выполняется в настоящее время.", screen);
            screen = Do("tap Биоптат слизистой желудка");
            Assert.Contains("Фрагментов — 3", screen);
            Assert.Contains("Хронический неатрофический гастрит.", screen);
        }

        /// <summary>
        /// The amount is sent in hundredths, so 1000 typed gives 100000. Coming back through the
        /// return address for an order never marked paid shows the failure message.
        /// </summary>
        [Fact]
        public void UnpaidCardPaymentShowsTheError()
        {
            Login();
            Do("tap Оплата", "type Сумма = 1000", "type ФИО плательщика = Соколова Анна Сергеевна", "type Email = anna@mail.ru", "tap Оплатить картой");
            var order = Patients.Acquiring.Orders.Single();
            Assert.Equal(100000, order.Amount);
            var screen = Do($"go {order.ReturnUrl}?orderId={order.Id}");
            Assert.Contains("Ошибка при оплате!\nОплата не завершена. Средства не списаны.", screen);
        }

        /// <summary>
        /// Paying bill #2 creates an order for just that bill, 220000 hundredths. Once MarkPaid
        /// settles it, the return page thanks for 2 200 ₽.
        /// </summary>
        [Fact]
        public void PaidBillsShowTheThanks()
        {
            LoginWithBills();
            Do("tap Оплата", "tap Оплатить #2");
            Do("type ФИО плательщика = Петров Олег Иванович", "type Email = oleg@mail.ru", "tap Оплатить картой");
            var order = Patients.Acquiring.Orders.Single();
            Assert.Equal(new[] { System.Guid.Parse("c1000000-0000-4000-8000-000000000003") }, order.Bills);
            Assert.Equal(220000, order.BillsAmount);
            Patients.Acquiring.MarkPaid(order.Id);
            var screen = Do($"go {order.ReturnUrl}?orderId={order.Id}");
            Assert.Contains("Благодарим за оплату!\nОплата на сумму 2 200 ₽", screen);
        }

        /// <summary>
        /// A payer name of two words is refused, and so is an email without a full domain. No order
        /// is created while the form is invalid.
        /// </summary>
        [Fact]
        public void PaymentFormValidation()
        {
            Login();
            Do("tap Оплата", "type ФИО плательщика = Соколова Анна Сергеевна", "type Email = anna@mail.ru");
            Assert.Contains("Необходимо указать сумму платежа.", Do("tap Оплатить картой"));
            Assert.Contains("Необходимо указать полное ФИО плательщика.", Do("type Сумма = 500", "type ФИО плательщика = Соколова Анна", "tap Оплатить картой"));
            Assert.Contains("Необходимо указать Email для отправки чека.", Do("type ФИО плательщика = Соколова Анна Сергеевна", "type Email = anna@mail", "tap Оплатить картой"));
            Assert.Empty(Patients.Acquiring.Orders);
        }

        [Fact]
        public void BillsSumFollowsTheToggles()
        {
            // With a DEPOSIT contract the payment page shows the bills with their totals.
            // Switching a bill off with the 'Счёт от' toggle leaves 750 to pay. Paying selected
            // bills locks the amount, and Отменить returns to an empty deposit payment.
            Patients.ByCard("54321-20").Contract.Type = "DEPOSIT";
            LoginWithBills();
            var screen = Do("tap Оплата");
            Assert.Contains("Итого 750 ₽\n[Оплатить 2 550 ₽]", screen);
            Assert.Contains("Итого 2 200 ₽\n[Оплатить 2 200 ₽]", screen);
            Assert.DoesNotContain("Компьютерная томография", screen);
            screen = Do("toggle Счёт от");
            Assert.Contains("[Оплатить 750 ₽]", screen);
            screen = Do("tap Оплатить 750");
            Assert.Contains("Оплата выбранных счетов\n{Сумма платежа (₽)} 750 (disabled)", screen);
            Assert.Contains("[Отменить]", screen);
            Assert.Contains("Внесение средств на депозит\n{Сумма платежа (₽)} \n", Do("tap Отменить"));
        }

        [Fact]
        public void PaymentHistoryWithReceipt()
        {
            Login();
            // The history button asks which history to open; each answer leads to its own list,
            // and a paid online payment opens its receipt.
            var screen = Do("tap История", "answer Операции по лицевому счёту");
            Assert.Contains("== История операций по счёту ==", screen);
            Assert.Contains("- Приём врача-хирурга первичный | -1 500 ₽ | 1 500 ₽ | ", screen);
            Assert.Contains("- Внесение на депозит | 3 000 ₽ | 3 000 ₽", screen);
            screen = Do("back", "tap История", "answer Онлайн-платежи");
            Assert.Contains("== История онлайн-платежей ==", screen);
            Assert.Contains("3 000 ₽ | Отклонён банком", screen);
            screen = Do("tap Оплачен");
            Assert.Contains("== Электронный чек ==", screen);
            Assert.Contains("/Acquiring/Receipt?orderId=b1000000-0000-4000-8000-000000000001", screen);
        }

        [Fact]
        public void LoginErrorPaths()
        {
            var screen = Login(password: "wrong12");
            Assert.Contains("Неверный пароль.", screen);
            // The rejected password field is cleared.
            Assert.Contains("Пароль\n{} \n", screen);
            screen = SmsCodeStep("9267654321");
            var code = Patients.Sms.Sent.Last().Code;
            // Derives a wrong code: 1000 becomes 1001, and any other value n becomes n - 1 (4821
            // gives 4820), so it always differs from the sent code.
            screen = Do($"type Код из СМС = {(code == 1000 ? 1001 : code - 1)}");
            Assert.Contains("Неверный код.", screen);
            Assert.Contains("Код из СМС\n{} \n", screen);
            Assert.DoesNotContain("Придумайте пароль", screen);
            screen = SmsCodeStep("9161234567");
            Assert.Contains("Номер телефона не совпадает с указанным в амбулаторной карте.", screen);
            // Only the first SMS exists, because the mismatching phone is refused before any code
            // is sent.
            Assert.Single(Patients.Sms.Sent);
        }
    }
}
