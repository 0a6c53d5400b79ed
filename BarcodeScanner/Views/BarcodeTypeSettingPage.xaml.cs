/*
 * A popup that edits the Code 128 length settings: a switch turns length mode on or off and
 * enables the length entry, and the entry saves its digits to the settings while the user types.
 * Changes are saved as soon as they are made, so Cancel and OK differ only in the result passed to
 * Dismiss.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace BarcodeScanner.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.CommunityToolkit.Extensions;
    using Syncfusion.XForms.TextInputLayout;
    using BarcodeScanner.Controls;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeTypeSettingPage : Popup {
        private BarcodeScanner.Helpers.BarcodeFormat _barcodeType;

        public BarcodeTypeSettingPage(BarcodeScanner.Helpers.BarcodeFormat barcodeType) {
            InitializeComponent();
            _barcodeType = barcodeType;
            
            // Copies the saved settings into the controls, so the entry is enabled only when
            // length mode is on.
            if(Helpers.Settings.IsCode128LengthMode)
            {
                BarcodeLengthMode.IsToggled = true;
                BarcodeLength.IsEnabled = true;
            }
            else
            {
                BarcodeLengthMode.IsToggled = false;
                BarcodeLength.IsEnabled = false;
            }
            BarcodeLength.Text = Helpers.Settings.Code128Length.ToString();
        }

        void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            Dismiss(false);
        }

        void OK_Clicked(System.Object sender, System.EventArgs e)
        {
            Dismiss(true);
        }

        void BarcodeLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // If any character is not a digit, the last character is dropped. For example,
                // typing "a" after "12" gives "12a", which becomes "12".
                bool isValid = e.NewTextValue.ToCharArray().All(x => Char.IsDigit(x)); //Make sure all characters are numbers

                ((Entry)sender).Text = isValid ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1);

                // Parsing fails when no text is left or the number is too large for an int, such
                // as "99999999999". In that case both the setting and the text reset to 0.
                if (int.TryParse(((Entry)sender).Text ,out var value))
                    Helpers.Settings.Code128Length = value;
                else
                {
                    Helpers.Settings.Code128Length = 0;
                    ((Entry)sender).Text = "0";
                }    
                
            }           
        }

        void BarcodeLength_Unfocused(object sender, FocusEventArgs e)
        {
            // TextChanged ignores empty text, so clearing the field is handled here by storing 0.
            if(String.IsNullOrEmpty(((ExtendedEntryNumber)sender).Text))
            {
                ((ExtendedEntryNumber)sender).Text = "0";
                Helpers.Settings.Code128Length = 0;
            }
        }

        void BarcodeLengthMode_Toggled(Object sender, ToggledEventArgs e)
        {
            Console.WriteLine(e.Value);
            // Keeps the saved mode and the entry's enabled state in step.
            if (((Switch)sender).IsToggled)
            {
                Helpers.Settings.IsCode128LengthMode = true;
                BarcodeLength.IsEnabled = true;
            }         
            else
            {
                Helpers.Settings.IsCode128LengthMode = false;
                BarcodeLength.IsEnabled = false;
            }    
        }
    }
}
