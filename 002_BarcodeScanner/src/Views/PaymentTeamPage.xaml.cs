using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentTeamPage : ContentPage
    {
        public PaymentTeamPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as PaymentTeamViewModel).Init();
        }
    }
}
