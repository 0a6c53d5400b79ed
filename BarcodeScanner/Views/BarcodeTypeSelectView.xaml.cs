/*
 * Code-behind page that calls vm.Search each time it appears and awaits vm.Save each time it
 * disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Services;
using BarcodeScanner.Models;
using Xamarin.Essentials;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeTypeSelectView : ContentPage
    {
        public BarcodeTypeSelectView()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            vm.Search();
        }
        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            // The override is async void, so its caller cannot await it and continues before Save
            // finishes.
            await vm.Save();
        }
    }
}
