// Stand-in for Xamarin.CommunityToolkit's Extensions.NavigationExtensions.ShowPopupAsync.
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        // The host that shows popups sets this; it shows the popup and later calls its Dismiss.
        // Without a host a popup is light-dismissed at once.
        public static Action<BasePopup> PopupHost { get; set; }

        public static Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup<T> popup)
        {
            var host = PopupHost;
            if (host == null)
            {
                popup.Dismiss(default);
                return popup.Result;
            }
            popup.OnOpened();
            host(popup);
            return popup.Result;
        }
    }
}
