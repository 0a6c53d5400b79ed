using BarcodeScanner.CustomControls;
using BarcodeScanner.Effects;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
    }
}
