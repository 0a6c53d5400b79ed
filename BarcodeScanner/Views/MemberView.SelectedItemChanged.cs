/*
 * Declares a XAML-compiled page whose constructor loads its markup-declared controls and whose
 * appearing override only defers to the base page.
 */
namespace BarcodeScanner.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using BarcodeScanner.Views;
    using BarcodeScanner.DataAccess;
    using BarcodeScanner.Models;
    using BarcodeScanner.Utilities;
    using BarcodeScanner.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberView : ContentPage
    {
        public MemberView()
        {
            // Builds the controls declared in the matching XAML, so named elements stay null until
            // it has run.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returns void rather than Task so its signature fits an event handler.
        /// </summary>
        public async void OnSelectedItemChanged(object sender, EventArgs e)
        {

        }
    }
}
