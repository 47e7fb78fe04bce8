/*
 * Page that opens the tour site in a WebView. The parameterless constructor uses a fixed title and
 * no starting scene.
 */
using Xamarin.Forms;

namespace Bririvo.Pages
{
    /// <summary>
    /// Виртуальный тур
    /// </summary>
    public class VirtualTour : ContentPage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public VirtualTour() : this("3D-тур по больнице", null)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="key">Начальная сцена тура</param>
        public VirtualTour(string title, string key) : base()
        {
            Title = title;

            string url = "https://hospital.example/Tour";

            // Example: a key of "A1" adds "?startScene=A1" to the address; a null key leaves the
            // base address unchanged.
            if (key != null)
            {
                url += $"?startScene={key}";
            }

            Content = new WebView
            {
                Source = new UrlWebViewSource
                {
                    Url = url
                }
            };
        }
    }
}
