using Brimevex.Mobile.Adapters;

namespace Brimevex.Mobile
{
    /// <summary>
    /// Library-wide settings. The platform host sets AdapterFactory before the app starts.
    /// </summary>
    public static class App
    {
        public static AdapterFactory AdapterFactory { get; set; }
    }
}
