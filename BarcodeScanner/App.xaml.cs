/*
 * The app's start: app-wide resources, the texts of every {xct:Translate}, the first-run values
 * the pages read, and the Shell as main page.
 */
using System;
using System.Collections.Generic;
using BarcodeScanner.Helpers;
using BarcodeScanner.Resources;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace BarcodeScanner
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);

            // The barcode type page and the camera read this unguarded: all formats the app offers.
            if (!Properties.ContainsKey("SupportBarcodeFormat"))
            {
                Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(new List<BarcodeFormat>
                {
                    BarcodeFormat.Code128, BarcodeFormat.Code39, BarcodeFormat.Code93, BarcodeFormat.Codabar,
                    BarcodeFormat.DataMatrix, BarcodeFormat.Ean13, BarcodeFormat.Ean8, BarcodeFormat.Itf,
                    BarcodeFormat.QrCode, BarcodeFormat.UpcA, BarcodeFormat.UpcE, BarcodeFormat.Pdf417,
                    BarcodeFormat.AztecCode
                });
            }

            // This device's id, sent with every team request.
            if (string.IsNullOrEmpty(Settings.UDID))
            {
                Settings.UDID = Guid.NewGuid().ToString();
            }

            MainPage = new AppShell();
        }
    }
}
