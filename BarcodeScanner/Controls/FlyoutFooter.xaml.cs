/*
 * Shows the app's version in the side menu footer.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Controls
{ 
    public partial class FlyoutFooter : ContentView
    {
        public FlyoutFooter()
        {
            InitializeComponent();
            // Records this launch in the version history before the current version is read.
            VersionTracking.Track();
            // A version of 1.2 displays as "Ver 1.2".
            AppVersion.Text = String.Format("Ver {0}",VersionTracking.CurrentVersion);
        }
    }
}
