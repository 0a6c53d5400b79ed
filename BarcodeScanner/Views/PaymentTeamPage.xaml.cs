/*
 * Whenever the page appears, it initializes the payment team view model bound to it.
 */
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    public partial class PaymentTeamPage : ContentPage
    {
        /// <summary>
        /// BindingContext must already be a PaymentTeamViewModel, or the as-cast yields null and
        /// Init throws.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as PaymentTeamViewModel).Init();
        }
    }
}
