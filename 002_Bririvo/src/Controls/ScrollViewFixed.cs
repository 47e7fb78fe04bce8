/*
 * On iOS, a scroll event that jumps to the top from more than 15 units down is undone by scrolling
 * back, without animation, to the last recorded position. On every platform, each nonzero ScrollY
 * is recorded.
 */
using Xamarin.Forms;

namespace Bririvo.Controls
{
    public class ScrollViewFixed : ScrollView
    {
        public ScrollViewFixed()
        {
            Scrolled += (sender, e) =>
            {
                if (Device.RuntimePlatform == Device.iOS && e.ScrollY == 0 && _lastScrollY > 15)
                {
                    ScrollToAsync(0, _lastScrollY, false);
                    return;
                }

                if (ScrollY != 0)
                    _lastScrollY = ScrollY;
            };
        }

        double _lastScrollY;
    }
}
