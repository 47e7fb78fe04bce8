/*
 * Defines a page that hands ArticleBase a fixed article id, Russian title and heading texts, and
 * two flags.
 */
using Xamarin.Forms;
using Bririvo.Pages.Base;

namespace Bririvo.Pages
{
    public class About : ArticleBase
    {
        public About() : base
            (39, "О Приморской клинике", "Приморская —", "клиника, соответствующая мировым стандартам", true, false)
        { }
    }
}
