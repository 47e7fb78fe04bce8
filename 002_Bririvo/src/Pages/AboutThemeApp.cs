/*
 * Builds an article page from theme settings, passing the settings' about-article id and using the
 * about title for both title arguments.
 */
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data;

namespace Bririvo.Pages
{
    public class AboutThemeApp : ArticleBase
    {
        public AboutThemeApp(Bririvo.WebApi.Shared.Data.ThemeAppModel.Settings settings) : base(settings.AboutArticleId, settings.AboutTitle, settings.AboutTitle, null, true, false) { }
    }
}
