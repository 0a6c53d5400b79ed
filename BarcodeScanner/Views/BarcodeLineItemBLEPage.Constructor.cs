/*
 * Builds the page from its compiled XAML layout and gives each new page its own view model, which
 * the layout's bindings read from.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Services;
using Xamarin.Essentials;
using static Xamarin.Essentials.Platform;




using System.ComponentModel.DataAnnotations;
using BarcodeScanner.Models;
using Xamarin.Forms.Internals;
using System.Security.Cryptography;
using BarcodeScanner.DAL;
using BarcodeScanner.ViewModels;
using BarcodeScanner.BarcodeParsers;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using System.Runtime.CompilerServices;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        public BarcodeLineItemBLEPage()
        {
            // Builds the controls declared in XAML, so it must run before any code that uses them.
            InitializeComponent();
            // A new view model per page instance means no state is shared between pages.
            BindingContext = new BarcodeLineItemBLEViewModel();
        }
    }
}
