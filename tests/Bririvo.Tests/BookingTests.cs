/*
 * Drives the app through text commands (menu, tap, type, toggle, answer, back) and checks the
 * screen text each one returns. The tests cover the path from a doctor or diagnostic listing into
 * the booking cart, then picking a day and time, filling the request form and confirming by SMS.
 * Go pairs each command with a Contains check, and CartWithIvanov and PickDay chain the shared
 * navigation; every test calls Start first. Effects are read back from Patients.Data, whose slots
 * record who took them, and from Patients.Sms, whose last message gives the phone and code.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Bririvo.Tests
{
    public class BookingTests : AppTestBase
    {
        /// <summary>
        /// Read once from the local date; slot times below are hours added to it, so
        /// Tomorrow.AddHours(10.5) is 10:30 tomorrow.
        /// </summary>
        private static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

        /// <summary>Runs the command and checks that the screen shows the text.</summary>
        private string Go(string command, string expect)
        {
            var screen = Do(command);
            Assert.Contains(expect, screen);
            return screen;
        }

        /// <summary>Opens the surgeons of "Запись к врачу" and puts Иванов (id 1) into the cart.</summary>
        private string CartWithIvanov()
        {
            Go("menu", "Запись к врачу");
            Go("tap Запись к врачу", "Хирургия");
            Go("tap Хирургия", "Ближайший приём");
            return Go("tap Записаться на приём", "calendar");
        }

        /// <summary>Taps the day in the cart's calendar, turning to its month first if the screen shows another.</summary>
        private string PickDay(string screen, DateTime day, string expect)
        {
            // ru-RU month names come back lowercase ("март"), so the match ignores case against
            // the screen's capitalised title. If tomorrow is 1 March while February is shown, ">"
            // is tapped once.
            var month = "calendar " + new CultureInfo("ru-RU").DateTimeFormat.GetMonthName(day.Month);
            if (screen.IndexOf(month, StringComparison.OrdinalIgnoreCase) < 0) Go("tap >", "days:");
            return Go("tap " + day.Day, expect);
        }

        /// <summary>
        /// The phone is typed with country code and punctuation; the SMS checks below expect it as
        /// "9161112233".
        /// </summary>
        private void FillForm() => Do("type Фамилия = петров", "type Имя = иван", "type Отчество = ильич", "type Контактный телефон = +7 (916) 111-22-33");

        /// <summary>
        /// Looks the slot up by employee and start time; TakenBy stays null while the slot is free,
        /// as the asserts below rely on.
        /// </summary>
        private string Taken(int employeeId, DateTime from) => Patients.Data.FindEmployeeSlot(employeeId, from).TakenBy;

        [Fact]
        public void DoctorsOfASectionShowNearestSlotPricesAndGoToTheCart()
        {
            Start();
            Go("menu", "Запись к врачу");
            Go("tap Запись к врачу", "Кардиология");
            var screen = Go("tap Хирургия", "Ближайший приём");
            Assert.Contains("Расписание актуально на", screen);
            // Иванов's five bookable days match the five dates listed in the calendar test below.
            Assert.Contains("Иванов Пётр Сергеевич | Врач-хирург, кандидат медицинских наук | Первичный приём - 2 000р. | Повторный приём - 1 500р. | Ближайший приём - / завтра в 09:00 | Доступна запись на 5 дней", screen);
            Assert.Contains("Смирнова Анна Викторовна | Врач-хирург | Первичный приём - 1 800р. | Повторный приём - 1 400р. | Ближайший приём - / послезавтра в 14:00 | Доступна запись на 2 дня", screen);
            Assert.DoesNotContain("Кузнецов", screen);

            screen = Go("tap Записаться на приём", "calendar");
            Assert.Contains("== Запись на консультацию и диагностику ==", screen);
            Assert.Contains("# Врачи\n- Иванов Пётр Сергеевич", screen);
            Go("back", "Ближайший приём");
            // Going back to the section list shows the cart count, since Иванов was added.
            Assert.Contains("Выбран 1 специалист", Go("back", "Кардиология"));
        }

        [Fact]
        public void DiagnosticDetailsShowNearestSlotAndAddToTheCart()
        {
            Start();
            Go("menu", "Запись на диагностику");
            var screen = Go("tap Запись на диагностику", "Электрокардиография");
            Assert.Contains("# Кардиологическое отделение", screen);
            screen = Go("tap Электрокардиография", "Ближайшая запись");
            // 09:00 is taken every day, so the first free slot is 09:15.
            Assert.Contains("Ближайшая запись -\nзавтра в 09:15\n[Записаться на исследование]", screen);
            Go("tap Записаться на исследование", "[Оформить заявку]");
            screen = Go("tap Оформить заявку", "calendar");
            Assert.Contains("# Исследования\n- Электрокардиография", screen);
            Go("back", "Ближайшая запись");
            Go("back", "[Выбран 1 специалист]");
        }

        [Fact]
        public void LoggedInPatientBooksAChosenSlotAndSeesItAmongCurrentAppointments()
        {
            Start();
            // The two values typed here come back as the slot holder "12345-19" after booking.
            Go("type 12345 = 12345", "");
            Go("type 19 = 19", "Пароль");
            Go("type Пароль = secret1", "");
            Go("tap Войти", "Текущая запись к врачам");
            var screen = PickDay(CartWithIvanov(), Tomorrow, "10:30");
            // The calendar lists only the shown month, so offsets past its end drop out. For
            // example, if today is 28 January, offsets 1, 2, 3 give 29 30 31, and 6 and 8 fall in
            // February.
            var days = new[] { 1, 2, 3, 6, 8 }.Select(o => DateTime.Today.AddDays(o)).Where(o => o.Month == Tomorrow.Month).Select(o => o.Day);
            Assert.Contains("days: " + string.Join(" ", days) + " selected: " + Tomorrow.Day, screen);
            Assert.Contains("[09:30] (disabled)", screen);
            Go("tap 10:00", "10:00");
            screen = Go("tap Оформить заявку на приём", "Отправить заявку");
            Assert.Contains("Вы будете записаны, как пациент с амбулаторной картой №", screen);
            // The logged-in patient's name must replace the template placeholder.
            Assert.DoesNotContain("{Фамилия}", screen);

            screen = Go("tap Отправить заявку", "Заявка принята, время приёма забронировано. Ждём вас в назначенное время!");
            Assert.Contains("[Контакты и схема проезда]", screen);
            // Only the chosen 10:00 is taken; the neighbouring 10:30 stays free.
            Assert.Equal("12345-19", Taken(1, Tomorrow.AddHours(10)));
            Assert.Null(Taken(1, Tomorrow.AddHours(10.5)));

            // After completion, back lands on the doctor list, which offers booking without a
            // specialist.
            Assert.Contains("Записаться без выбора специалистов", Go("back", "Ближайший приём"));
            Go("menu", "Личный кабинет пациента");
            Go("tap Личный кабинет пациента", "Текущая запись к врачам");
            Go("tap Текущая запись к врачам", "Иванов Пётр Сергеевич");
        }

        [Fact]
        public void SlotsOverlappingTheTimeChosenForAnotherItemAreLocked()
        {
            Start();
            CartWithIvanov();
            Go("menu", "Запись на диагностику");
            Go("tap Запись на диагностику", "Электрокардиография");
            Go("tap Электрокардиография", "Ближайшая запись");
            var screen = Go("tap Записаться на это исследование", "calendar");
            Assert.Contains("Иванов Пётр Сергеевич", screen);
            PickDay(screen, Tomorrow, "09:15");

            // Иванов 09:00-09:30 locks the ECG at 09:15; releasing it unlocks the ECG.
            Go("tap 09:00 #1", "09:00");
            // Иванов 09:00-09:30 covers 09:15, so the ECG start overlaps and a dialog opens.
            screen = Go("tap 09:15", "Это время недоступно");
            Assert.Contains("Это время пересекается с выбранным временем приема у другого врача.", screen);
            Go("answer Понятно", "09:15");
            // Tapping a chosen time again releases it.
            Go("tap 09:00 #1", "09:00");
            Assert.DoesNotContain("Это время недоступно", Go("tap 09:15", "09:15"));

            // Now the ECG 09:15-09:30 locks Иванов at 09:00, but not at 10:00.
            Assert.Contains("Это время недоступно", Go("tap 09:00 #1", "09:00"));
            Go("answer Понятно", "09:15");
            // Иванов's 10:00 starts after the ECG ends at 09:30, so it is allowed.
            Assert.DoesNotContain("Это время недоступно", Go("tap 10:00", "10:00"));

            // A slot that encloses the chosen one is locked too: with Иванов released, УЗИ 10:20-10:40
            // locks Попова 10:00-11:00 (#3: #2 is Иванов's row, which holds his 10:00 as well).
            Go("tap 10:00", "10:00");
            Go("menu", "Врачи и специалисты");
            Go("tap Врачи и специалисты", "Попова");
            Go("tap Попова", "Записаться на приём");
            Go("tap Записаться на приём", "calendar");
            Go("menu", "Запись на диагностику");
            Go("tap Запись на диагностику", "УЗИ почек");
            Go("tap УЗИ почек и мочевого пузыря", "Записаться на это исследование");
            PickDay(Go("tap Записаться на это исследование", "calendar"), DateTime.Today.AddDays(2), "10:20");
            Go("tap 10:20", "10:20");
            // Попова 10:00-11:00 starts before and ends after 10:20-10:40, so the overlap is found
            // though neither start lies inside the other's start.
            Go("tap 10:00 #3", "Это время недоступно");
        }

        [Fact]
        public void RequestFormAsksForNamePhoneAndConsent()
        {
            Start();
            CartWithIvanov();
            var screen = Go("tap Оформить заявку на приём", "Отправить заявку");
            // No time chosen: the request is a call-back one and the switch is hidden.
            Assert.DoesNotContain("Позвоните мне", screen);
            // The empty form is rejected before consent is checked.
            Assert.Contains("Некорректные данные", Go("tap Отправить заявку", "Необходимо указать ФИО пациента и контактный телефон."));
            Go("answer Закрыть", "Отправить заявку");
            FillForm();
            Assert.Contains("Необходимо согласие", Go("tap Отправить заявку", "необходимо подтвердить согласие на обработку персональных данных."));
            Go("answer Закрыть", "Отправить заявку");
            Go("toggle Подтверждаю", "");
            Go("tap Отправить заявку", "Секретный код из СМС");
            // The sent phone keeps only the ten digits after +7: "+7 (916) 111-22-33" becomes
            // "9161112233".
            Assert.Equal("9161112233", Patients.Sms.Sent.Last().Phone);
        }

        [Fact]
        public void RequestMovesThroughChangeScheduleAndSmsCodeToCompletion()
        {
            Start();
            PickDay(CartWithIvanov(), Tomorrow, "10:00");
            Go("tap 10:00", "10:00");
            // With a time chosen, the call-back switch is shown, unlike the no-time form above.
            Go("tap Оформить заявку на приём", "Позвоните мне");
            FillForm();
            Go("toggle Подтверждаю", "");
            // Someone else takes the slot before the request is sent.
            Assert.True(Patients.Data.TakeSlot(Patients.Data.FindEmployeeSlot(1, Tomorrow.AddHours(10)), "other"));
            var screen = Go("tap Отправить заявку", "Подобрать другие даты");
            Assert.Contains($"Время {Tomorrow.AddHours(10):dd.MM.yyyy HH:mm} у специалиста Иванов Пётр Сергеевич уже занято.", screen);

            // The cart keeps Иванов, and 10:30 is still free on the same day.
            PickDay(Go("tap Подобрать другие даты", "calendar"), Tomorrow, "10:30");
            Go("tap 10:30", "10:30");
            // The form is not shown again: the code goes to the phone typed earlier, shown as
            // "+79161112233".
            screen = Go("tap Оформить заявку на приём", "Секретный код из СМС");
            Assert.Contains("На номер +79161112233 отправлено СМС", screen);
            Go("type Секретный код из СМС = abc", "");
            // A non-numeric code fails its format check before any comparison.
            Go("tap Отправить", "Секретный код введен некорректно.");
            Go("type Секретный код из СМС = 1", "");
            Go("tap Отправить", "Неверный код.");
            // A wrong code books nothing.
            Assert.Null(Taken(1, Tomorrow.AddHours(10.5)));

            Go("type Секретный код из СМС = " + Patients.Sms.Sent.Last().Code, "");
            Go("tap Отправить", "Заявка принята, время приёма забронировано.");
            // Without a login, the slot holder is the normalised phone rather than a card number.
            Assert.Equal("9161112233", Taken(1, Tomorrow.AddHours(10.5)));
        }
    }
}
