/*
 * Abstracts device features: a device identifier, push registration, keyboard and status bar
 * control, launching another app by URI, and the screen size.
 */
using System;
using System.Threading.Tasks;

namespace Bririvo.Security
{
    public interface IDevice
    {
        Guid DeviceId { get; }

        Task RegisterPushAsync();
        Task UnregisterPushAsync();

        void HideKeyboard();

        void HideStatusBar();
        void ShowStatusBar();

        Task<bool> LaunchApp(string uri);

        int ScreenHeight { get; }
        int ScreenWidth { get; }
    }
}
