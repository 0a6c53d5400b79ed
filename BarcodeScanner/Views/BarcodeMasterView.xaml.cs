/*
 * Code-behind for the barcode list page: the constructor loads the XAML layout, then hands the
 * page's Navigation to the view model held in vm, so the view model can push or pop pages from
 * this page.
 */
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// バーコード情報一覧(BarcodeMasterViewのコードビハインド)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeMasterView : ContentPage
    {
        // 画面表示時
        protected override void OnAppearing()
        {
            // Only defers to the base ContentPage handling; no extra work runs when the page
            // appears.
            base.OnAppearing();
        }

        /// <summary>
        /// バーコード情報一覧画面のコンストラクタ
        /// </summary>
        public BarcodeMasterView()
        {
            // XAML表示
            this.InitializeComponent();

            // Navigationを設定
            this.vm.Navigation = this.Navigation;
        }
    }
}
