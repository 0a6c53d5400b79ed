// Stand-in for Acr.UserDialogs' Android part: the activity hands itself over at start.
using Android.App;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        // The host that runs the activity shows the dialogs itself (it sets Instance), so there
        // is no window to find here.
        public static void Init(Activity activity)
        {
        }
    }
}
