/*
 * Page that builds its XAML-defined layout and, each time it appears, passes the appearing event
 * on to its bound TeamSettingsViewModel.
 */
using System.Runtime.CompilerServices;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamSettingsPage : ContentPage
    {
        public TeamSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must already be a TeamSettingsViewModel whenever the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as TeamSettingsViewModel).OnAppearing();
        }
    }
}
