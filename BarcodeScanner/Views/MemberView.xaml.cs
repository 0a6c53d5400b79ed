/*
 * Page that passes a TeamInfo to its MemberViewModel binding context when built and forwards each
 * appearance to that view model's OnAppearing.
 */
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberView : ContentPage
    {
        public MemberView(TeamInfo ti)
        {
            // Runs first so BindingContext is a MemberViewModel; otherwise the as-cast yields null
            // and the next line throws.
            InitializeComponent();
            (BindingContext as MemberViewModel).TeamInfo = ti;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as MemberViewModel).OnAppearing();
        }
    }
}
