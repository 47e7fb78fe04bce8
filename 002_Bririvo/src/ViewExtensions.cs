using Bririvo.Security;
using Xamarin.Forms;

namespace Bririvo
{
    /// <summary>
    /// Fluent setters that return the element, and the rem size of the device.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// One rem is the default label font size.
        /// </summary>
        public static double GetRemSize(this IDevice device, double rem)
        {
            return rem * Device.GetNamedSize(NamedSize.Default, typeof(Label));
        }

        public static T SetStyle<T>(this T element, Styles.Name name) where T : VisualElement
        {
            element.Style = Styles.GetStyle(name);
            return element;
        }

        public static Label SetTextAlignment(this Label label, TextAlignment alignment)
        {
            label.HorizontalTextAlignment = alignment;
            return label;
        }

        public static T SetVisibility<T>(this T view, bool isVisible) where T : VisualElement
        {
            view.IsVisible = isVisible;
            return view;
        }
    }
}
