/*
 * Drives the clinic app's information screens end to end through AppTestBase. Start launches the
 * app, and Do runs text commands such as tap, type, back, menu, answer and pull; each returns the
 * shown screen as text that the tests search. Open combines launching with picking a main-menu
 * item, Rows counts list rows in that text, and Html reads the markup of the first HtmlView on the
 * shown page. Some tests also reach behind the UI to check what the app shows from cache or on
 * failure: they edit the server's data, rewrite or delete rows in App.Db's cache under the query
 * addresses the app uses, or stop the server.
 */
using System;
using System.Linq;
using System.Threading;
using Bririvo.Controls;
using Bririvo.Data;
using ClinicServer;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

namespace Bririvo.Tests
{
    public class InformationTests : AppTestBase
    {
        private string Open(string menuItem)
        {
            Start();
            return Do("menu", "tap " + menuItem);
        }

        [Fact]
        public void AboutShowsArticle39()
        {
            var screen = Open("О больнице");
            // Detail pages show their title between == marks, followed by a refresh button in
            // brackets.
            Assert.Contains("== О Приморской клинике == [Обновить]", screen);
            Assert.Contains("Приморская —  клиника, соответствующая мировым стандартам", screen);
            Assert.Contains("Приморская клиника принимает пациентов с 1998 года.", screen);
        }

        /// <summary>
        /// Tapping a phone opens a tel: address, whose dialled form can differ from the shown
        /// number (one in +7 form, one with a leading 8). The route button tries two navigator
        /// addresses in turn. When neither works, it shows the failure alert, which must be
        /// answered before the next tap.
        /// </summary>
        [Fact]
        public void ContactsShowPinPhonesSiteTransportAndRouteFailure()
        {
            var screen = Open("Контакты и схема проезда");
            Assert.Contains("map: Медицинский центр «Образец» (ул. Примерная, 1)", screen);
            Assert.Contains("opened: tel:+70000000001", Do("tap (000) 000-00-01"));
            Assert.Contains("opened: tel:8 (000) 000-00-05", Do("tap (000) 000-00-05"));
            Assert.Contains("opened: https://bririvo.example/", Do("tap Сайт bririvo.example"));

            screen = Do("tap Маршрут");
            Assert.Contains("opened: yandexnavi://build_route_on_map?lat_to=55.718507&lon_to=37.482558", screen);
            Assert.Contains("opened: maps://maps.google.com/maps?daddr=55.718507,37.482558", screen);
            Assert.Contains("!! Не получилось проложить маршрут: Не получается найти на Вашем устройстве программу для навигации.", screen);

            screen = Do("answer Понятно", "tap Обществ. транспорт");
            Assert.Contains("== Как добраться общественным транспортом ==", screen);
            Assert.Contains("м. Минская — автобус 187", screen);
        }

        /// <summary>
        /// Rows under '# ' headings are grouped by building. The 'Ещё' menu lists only sections
        /// that have data, so this department has no diagnostic or therapy methods entry. Row
        /// counts pin the list sizes: 4 doctors for the department, 2 subdivisions, and 2 doctors
        /// for the surgery subdivision.
        /// </summary>
        [Fact]
        public void DepartmentsListLeadsToDetailsSectionsAndEveryNonEmptyMenuList()
        {
            var screen = Open("Отделения");
            Assert.Contains("# Хирургический корпус\n- Отделение общей хирургии | Абдоминальная и эндоскопическая хирургия\n- Урологическое отделение", screen);
            Assert.Contains("# Терапевтический корпус\n- Кардиологическое отделение", screen);

            screen = Do("tap Отделение общей хирургии");
            Assert.Contains("[Об отделении]\n[3D тур]\n[Ещё]\nТелефоны отделения\nОрдинаторская\n<(000) 000-10-01>", screen);
            Assert.Contains("opened: tel:8 (000) 000-10-01", Do("tap (000) 000-10-01"));
            Assert.Contains("Отделение выполняет плановые и экстренные операции", Do("tap Об отделении"));

            screen = Do("back", "tap Ещё");
            Assert.Contains("- Фотогалерея\n- Подразделения\n- Врачи и специалисты\n- Оборудование и технологии\n- Специализация на заболеваниях\n- Операции\n- Стоимость услуг", screen);
            Assert.DoesNotContain("Методы диагностики", screen);
            Assert.DoesNotContain("Методы лечения", screen);

            screen = Do("tap Врачи и специалисты");
            Assert.Contains("== Врачи и специалисты отделения ==", screen);
            Assert.Contains("- Кузнецов Игорь Олегович", screen);
            Assert.Equal(4, Rows(screen));
            Assert.Contains("- Паховая грыжа", Do("back", "tap Специализация на заболеваниях"));
            Assert.Contains("# Эндоскопическая хирургия\n- Эндовидеохирургическая стойка", Do("back", "tap Оборудование и технологии"));

            screen = Do("back", "tap Подразделения");
            Assert.Equal(2, Rows(screen));
            screen = Do("tap Хирургия");
            Assert.Contains("Консультации хирургов.", screen);
            screen = Do("tap Подробнее");
            Assert.Contains("- Врачи и специалисты\n- Специализация на заболеваниях\n- Операции\n- Стоимость услуг", screen);
            screen = Do("tap Врачи и специалисты");
            Assert.Contains("- Смирнова Анна Викторовна", screen);
            Assert.Equal(2, Rows(screen));
        }

        /// <summary>
        /// Prices use a space as group separator and end in 'р.', and the repeat-visit line is left
        /// out when a doctor has no such price. A doctor linked to two departments gets one 'Об
        /// отделении' entry per department in the 'Подробнее' menu.
        /// </summary>
        [Fact]
        public void DoctorPageShowsPricesBookingAndItsMenu()
        {
            Open("Врачи и специалисты");
            var screen = Do("tap Иванов");
            Assert.Contains("== Иванов Пётр Сергеевич == [Обновить]", screen);
            Assert.Contains("Врач-хирург, кандидат медицинских наук\nПервичный приём - 2 000р.\nПовторный приём - 1 500р.\n[Записаться на приём]\n[Биография]\n[Подробнее]", screen);
            Assert.Contains("Стаж 18 лет.", Do("tap Биография"));

            screen = Do("back", "tap Подробнее");
            Assert.Contains("- Фотогалерея\n- Выполняет операции\n- Стоимость услуг\n- Об отделении", screen);
            screen = Do("tap Выполняет операции");
            Assert.Contains("- Лапароскопическая холецистэктомия\n- Герниопластика", screen);
            Assert.Contains("== Отделение общей хирургии ==", Do("back", "tap Об отделении"));

            // A doctor with only a first-visit price shows that price alone.
            screen = Do("menu", "tap Врачи и специалисты", "tap Новикова");
            Assert.Contains("Врач ультразвуковой диагностики\nПервичный приём - 1 900р.\n", screen);
            Assert.DoesNotContain("Повторный приём", screen);

            // A doctor of two departments gets one entry per department.
            screen = Do("menu", "tap Врачи и специалисты", "tap Кузнецов", "tap Подробнее");
            Assert.Contains("- Об отделении: | Урологическое отделение\n- Об отделении: | Отделение общей хирургии", screen);
        }

        /// <summary>
        /// Administrators are listed with their titles, and their profile has no booking button.
        /// </summary>
        [Fact]
        public void AdministrationListsAdministratorsWithoutBooking()
        {
            var screen = Open("Администрация");
            Assert.Contains("- Морозов Алексей Николаевич | Главный врач, доктор медицинских наук, профессор\n- Фёдорова Мария Сергеевна", screen);
            Assert.Equal(2, Rows(screen));
            screen = Do("tap Фёдорова");
            Assert.Contains("== Фёдорова Мария Сергеевна ==", screen);
            Assert.DoesNotContain("Записаться на приём", screen);
        }

        /// <summary>
        /// Equipment is grouped under department headings; a device's details menu links to the
        /// diagnostic methods that use it, here exactly one.
        /// </summary>
        [Fact]
        public void EquipmentIsGroupedAndLeadsToItsDiagnostics()
        {
            var screen = Open("Оборудование и технологии");
            Assert.Contains("# Отделение лучевой диагностики\n- Ультразвуковой сканер экспертного класса\n- Компьютерный томограф 128 срезов\n# Эндоскопическая хирургия", screen);
            screen = Do("tap Компьютерный томограф", "tap Подробнее");
            Assert.Contains("- Фотогалерея\n- Используется в методах диагностики\n- Отделение лучевой диагностики", screen);
            screen = Do("tap Используется в методах диагностики");
            Assert.Contains("- Компьютерная томография грудной клетки", screen);
            Assert.Equal(1, Rows(screen));
        }

        /// <summary>
        /// Only non-empty lists reach the menu: this disease has diagnostics and operations but no
        /// therapy methods.
        /// </summary>
        [Fact]
        public void DiseaseDetailsMenuHasOnlyNonEmptyLists()
        {
            Open("Что мы лечим");
            var screen = Do("tap Желчнокаменная болезнь");
            Assert.Contains("Образование камней в желчном пузыре.", screen);
            screen = Do("tap Подробнее");
            Assert.Contains("- Фотогалерея\n- Методы диагностики\n- Операции", screen);
            Assert.DoesNotContain("Методы лечения", screen);
            screen = Do("tap Операции");
            Assert.Contains("- Лапароскопическая холецистэктомия", screen);
            Assert.Equal(1, Rows(screen));
        }

        /// <summary>
        /// A diagnostic method's menu leads to the diseases it is used for, two here, along with
        /// prices and its department.
        /// </summary>
        [Fact]
        public void DiagnosticDetailsListDiseases()
        {
            var screen = Open("Методы диагностики");
            Assert.Contains("# Кардиологическое отделение\n- Электрокардиография\n- Суточное мониторирование ЭКГ", screen);
            screen = Do("tap Электрокардиография", "tap Подробнее");
            Assert.Contains("- Выполняется при заболеваниях\n- Стоимость услуг\n- Об отделении", screen);
            screen = Do("tap Выполняется при заболеваниях");
            Assert.Contains("- Артериальная гипертензия\n- Ишемическая болезнь сердца", screen);
            Assert.Equal(2, Rows(screen));
        }

        /// <summary>
        /// A therapy method's menu includes the equipment it uses as well as the diseases it
        /// treats.
        /// </summary>
        [Fact]
        public void TherapyDetailsListEquipment()
        {
            Open("Методы лечения");
            var screen = Do("tap Ударно-волновая литотрипсия", "tap Подробнее");
            Assert.Contains("- Фотогалерея\n- Используемое оборудование и технологии\n- Используется при заболеваниях\n- Стоимость услуг\n- Об отделении", screen);
            Assert.Contains("- Литотриптер", Do("tap Используемое оборудование и технологии"));
        }

        /// <summary>
        /// The operations list is grouped by department, and an operation's 'Об отделении' opens
        /// the department it belongs to.
        /// </summary>
        [Fact]
        public void OperationDetailsLeadToItsDepartment()
        {
            var screen = Open("Операции");
            Assert.Contains("# Урологическое отделение\n- Контактная уретеролитотрипсия", screen);
            screen = Do("tap Стентирование коронарных артерий");
            Assert.Contains("Восстановление кровотока в артериях сердца.", screen);
            screen = Do("tap Подробнее", "tap Об отделении");
            Assert.Contains("== Кардиологическое отделение ==", screen);
            Assert.Contains("Диагностика и лечение болезней сердца", screen);
        }

        /// <summary>
        /// Matches with a pattern because the flattened gallery HTML has variable spacing; each
        /// image address must be followed by its caption.
        /// </summary>
        [Fact]
        public void PhotoGalleryShowsEveryImageWithItsComment()
        {
            Open("Отделения");
            var screen = Do("tap Отделение общей хирургии", "tap Ещё", "tap Фотогалерея");
            Assert.Contains("== Фотогалерея ==", screen);
            Assert.Matches(@"web: html: img:https://clinic\.example/images/gallery/dep2-1\.jpg +Операционная +img:https://clinic\.example/images/gallery/dep2-2\.jpg +Палата", screen);
        }

        /// <summary>
        /// A zero price still shows as 0р., and 180 000 shows the group separator.
        /// </summary>
        [Fact]
        public void PricesShowNamesAndFormattedAmounts()
        {
            Open("Отделения");
            var screen = Do("tap Кардиологическое отделение", "tap Ещё", "tap Стоимость услуг");
            Assert.Contains("== Стоимость услуг ==", screen);
            Assert.Contains("Стентирование коронарных артерий\n180 000р.", screen);
            Assert.Contains("Электрокардиография\n900р.", screen);
            Assert.Contains("Расшифровка ЭКГ\n0р.", screen);
        }

        /// <summary>
        /// The stream address sits inside the page's HTML rather than in its visible text, so
        /// Html() is read. The department tour adds a startScene parameter to the same tour
        /// address.
        /// </summary>
        [Fact]
        public void TourAndTvPagesShowTheirAddresses()
        {
            Assert.Contains("web: https://hospital.example/Tour\n", Open("3D тур по больнице"));
            Assert.Contains("== Онлайн-трансляция телеканала Городской больницы ==", Do("menu", "tap Телеканал медицинского центра"));
            Assert.Contains("src=\"http://hospital.example:8090/stream.m3u8\"", Html());

            var screen = Do("menu", "tap Отделения", "tap Кардиологическое отделение", "tap 3D тур");
            Assert.Contains("== 3D тур по отделению ==\nweb: https://hospital.example/Tour?startScene=cardio-1", screen);
        }

        /// <summary>
        /// Matching ignores case, so КАРД finds the cardiologists. Clearing the text brings back
        /// all 8 loaded doctors.
        /// </summary>
        [Fact]
        public void SearchFiltersLoadedRows()
        {
            Open("Врачи и специалисты");
            // Doctors: the last name starts with the text, or the position contains it.
            var screen = Do("type Фамилия, должность, специализация = ва");
            Assert.Contains("- Васильев", screen);
            Assert.DoesNotContain("Смирнова", screen);
            screen = Do("type Фамилия, должность, специализация = КАРД");
            Assert.Contains("- Попова Елена Андреевна | Врач-кардиолог\n- Васильев", screen);
            Assert.Equal(2, Rows(screen));
            Assert.Equal(8, Rows(Do("type Фамилия, должность, специализация = ")));

            screen = Do("menu", "tap Что мы лечим", "type Наименование = каменная");
            Assert.Contains("- Желчнокаменная болезнь\n- Мочекаменная болезнь", screen);
            Assert.Equal(2, Rows(screen));
            Assert.Equal(1, Rows(Do("menu", "tap Отделения", "type Наименование отделения = лучевой")));
        }

        /// <summary>
        /// After a disease is renamed on the server, reopening the list still shows the cached
        /// name, while pull downloads and shows the new one.
        /// </summary>
        [Fact]
        public void PullFetchesWhatTheCacheWouldHide()
        {
            Open("Что мы лечим");
            // The test relies on changes to this ClinicData instance reaching the server's later
            // responses.
            Server.Services.GetRequiredService<ClinicData>().Diseases[1].Name = "Пупочная грыжа";
            Assert.Contains("- Паховая грыжа", Do("menu", "tap Что мы лечим"));
            var screen = Do("pull");
            Assert.Contains("- Пупочная грыжа", screen);
            Assert.DoesNotContain("Паховая", screen);
        }

        [Fact]
        public void DataOlderThanADayIsMarkedStale()
        {
            Open("Отделения");
            Do("tap Кардиологическое отделение", "back");
            // The cache row under which the details page of department 5, the one just opened, is
            // stored.
            var key = Repository.GetUri("/Departments/GetDetails?departmentId=5&width=2000&height=2000&exactSize=False").AbsoluteUri;
            // Result and Wait are used because the test method is synchronous.
            var row = App.Db.GetCacheObjectAsync(key).Result;
            // Yesterday at midnight is more than a day ago and "вчера" whatever the time of the run.
            row.CreationDate = DateTime.Today.AddDays(-1);
            App.Db.SaveCacheObjectAsync(row).Wait();

            // The stale note is absent when the page first shows and appears only after the 5.2 s
            // wait. Do("") then reads the screen again without an action.
            var screen = Do("tap Кардиологическое отделение");
            Assert.DoesNotContain("могли устареть", screen);
            Thread.Sleep(5200);
            Assert.Matches(@"Загружено вчера в \d\d:\d\d\. Данные могли устареть\.", Do(""));
        }

        /// <summary>
        /// Lists cached before the server stopped still show, even after a failed pull raises an
        /// error alert. Lists never loaded show a failure text with no rows and no error: line. The
        /// surgery section still lists its two doctors, although their schedules were removed from
        /// the cache.
        /// </summary>
        [Fact]
        public void CachedListsAreServedWhenTheServerIsDown()
        {
            Open("Запись к врачу");
            Do("tap Хирургия", "menu", "tap Что мы лечим");
            // The surgeons stay cached without their schedules.
            App.Db.DeleteCacheObjectAsync(Repository.GetUri("/Schedules/GetListByEmployees?employeeIds=1,2").AbsoluteUri).Wait();
            // From here on every download fails, so anything shown must come from the cache.
            Server.StopAsync().Wait();
            Assert.Equal(5, Rows(Do("menu", "tap Что мы лечим")));
            var screen = Do("pull");
            Assert.Equal(5, Rows(screen));
            Assert.Contains("!! Ошибка: Не удалось получить данные с сервера. Проверьте подключение к интернету. [OK]", screen);

            screen = Do("answer OK", "menu", "tap Методы лечения");
            Assert.Contains("Не удалось загрузить данные!", screen);
            Assert.Equal(0, Rows(screen));
            // Departments and a section's doctors say the same when nothing is cached.
            Assert.Contains("Не удалось загрузить данные!", Do("answer OK", "menu", "tap Отделения"));
            screen = Do("answer OK", "menu", "tap Запись к врачу", "tap Кардиология");
            Assert.Contains("Не удалось загрузить данные!", screen);
            Assert.DoesNotContain("error:", screen);
            screen = Do("answer OK", "back", "tap Хирургия");
            Assert.Equal(2, Rows(screen));
            Assert.DoesNotContain("error:", screen);
        }

        /// <summary>
        /// The themed app's menu has its own methods group, and its lists hold only the items
        /// assigned to it: 2 diseases, 1 operation, 2 therapies and 2 diagnostics.
        /// </summary>
        [Fact]
        public void ThemeAppListsShowOnlyItsItems()
        {
            Start(ThemeAppId);
            var screen = Do("menu");
            Assert.Contains("# Методы диагностики и лечения\n- Что мы лечим\n- Операции\n- Методы лечения\n- Методы диагностики\n", screen);
            screen = Do("tap Что мы лечим");
            Assert.Contains("- Артериальная гипертензия\n- Ишемическая болезнь сердца", screen);
            Assert.Equal(2, Rows(screen));
            screen = Do("menu", "tap Операции");
            Assert.Contains("== Мы выполняем операции ==", screen);
            Assert.Equal(1, Rows(screen));
            Assert.Equal(2, Rows(Do("menu", "tap Методы лечения")));
            Assert.Equal(2, Rows(Do("menu", "tap Методы диагностики")));
        }

        /// <summary>
        /// Takes the first HtmlView on the shown page; First throws when the page has none, and the
        /// cast expects an HTML source.
        /// </summary>
        private string Html() =>
            ((HtmlWebViewSource)Session.ShownPage.Descendants().OfType<HtmlView>().First().WebView.Source).Html;

        /// <summary>
        /// Counts only lines beginning with "- ", the form list rows take in the screen text; '# '
        /// headings and other lines are skipped. Example: "# A\n- x\n- y" gives 2.
        /// </summary>
        private static int Rows(string screen)
        {
            var count = 0;
            foreach (var line in screen.Split('\n'))
                if (line.StartsWith("- ")) count++;
            return count;
        }
    }
}
