/*
 * Tests drive the app through text commands and check the screens it renders. Start launches it,
 * optionally with an app id, and returns the first screen's text. Do sends commands such as "menu"
 * or "tap X" and returns the screen that results. The assertions check that text, the page type
 * that is shown and the colours the styles apply.
 */
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace Bririvo.Tests
{
    public class StartTests : AppTestBase
    {
        [Fact]
        public void DefaultMenuOpensOnThePatientLogin()
        {
            Assert.StartsWith("== Личный кабинет пациента ==", Start());
            Assert.IsType<Pages.PatientLogin>(Session.ShownPage);
            var menu = Do("menu");
            Assert.Contains("# Онлайн сервисы\n- Личный кабинет пациента\n- Запись к врачу\n- Запись на диагностику\n# Медицинский центр", menu);
            Assert.Contains("# Полезная информация\n- Что мы лечим", menu);
            Assert.Contains("- Кардиологическое отделение", Do("tap Отделения"));
        }

        [Fact]
        public void BrandedVariantTakesItsMenuAndColoursFromTheServer()
        {
            // Starting with ThemeAppId opens a different first page than the patient login of the
            // default start.
            Assert.StartsWith("== О кардиоцентре ==", Start(ThemeAppId));
            var menu = Do("menu");
            Assert.Contains("# Кардиоцентр\n- О кардиоцентре\n# Запись к специалистам\n- Кардиология\n# Отделения\n- Кардиологическое отделение", menu);
            Assert.Contains("# Методы диагностики и лечения", menu);
            Assert.Contains("# Онлайн сервисы медицинского центра", menu);
            Assert.Equal(Color.FromHex("#B71C1C"), Styles.Colors.NavbarBackground);
            Assert.Contains("Диагностика и лечение болезней сердца", Do("tap Кардиологическое отделение"));

            // Seven taps on the menu's header reload the settings. The first reload serves the cached copy
            // (kept a second) and fetches settings that have lost the app's name; the next one shows the error page.
            Patients.Data.ThemeApps.Single().Settings = JsonDocument.Parse("{}").RootElement;
            // Waiting longer than the one second the copy is kept lets the first reload fetch the
            // emptied settings.
            Thread.Sleep(1100);
            // The menu must be open before the header image can be tapped seven times.
            var reload = new[] { "menu" }.Concat(Enumerable.Repeat("tap image", 7)).ToArray();
            Do(reload);
            var screen = Do(reload);
            Assert.Contains("Не удалось загрузить данные. Попробуйте перезапустить приложение.", screen);
            // The error must appear only as the page's message, with no raw error text on screen.
            Assert.DoesNotContain("error:", screen);
        }

        [Fact]
        public void UnknownAppIdShowsTheLoadErrorPage()
        {
            // A new random Guid matches no known app, so loading fails.
            Assert.Contains("Не удалось загрузить данные. Попробуйте перезапустить приложение.", Start(System.Guid.NewGuid()));
        }
    }
}
