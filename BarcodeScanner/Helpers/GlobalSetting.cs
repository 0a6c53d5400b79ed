/*
 * Addresses of the services the app talks to, kept as preferences so that a run can point them
 * elsewhere. The defaults are placeholders for the deployed ones, like the code's
 * YOUR_FUNCTION_KEY.
 */
using Xamarin.Essentials;

namespace BarcodeScanner.Helpers
{
    public class GlobalSetting
    {
        public static GlobalSetting Instance { get; } = new GlobalSetting();

        /// <summary>Base address of the cloud functions: scheme, host and port.</summary>
        public string ApiUri
        {
            get => Preferences.Get(nameof(ApiUri), "https://YOUR_FUNCTION_APP.azurewebsites.net");
            set => Preferences.Set(nameof(ApiUri), value);
        }

        /// <summary>Host name or address of the NTP server that TimerServerUtcSync asks.</summary>
        public string TimeServer
        {
            get => Preferences.Get(nameof(TimeServer), "time.windows.com");
            set => Preferences.Set(nameof(TimeServer), value);
        }
    }
}
