// Stand-in for Xamarin.Essentials.Platform on Android: the start hands it the activity and the permission results.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // This machine has no activity lifecycle to follow, and Permissions grants when asked,
        // so no request waits here for its result.
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
