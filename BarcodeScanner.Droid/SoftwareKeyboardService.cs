using Android.Views.InputMethods;
using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(SoftwareKeyboardService))]
namespace BarcodeScanner.Droid
{
    // The keyboard is up while a text view of the app takes input.
    public class SoftwareKeyboardService : ISoftwareKeyboardService
    {
        public bool IsKeyboardVisible
        {
            get
            {
                var inputMethodManager = (InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
                return inputMethodManager.IsAcceptingText;
            }
        }
    }
}
