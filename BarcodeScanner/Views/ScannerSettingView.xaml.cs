/*
 * A settings page that shows each stored Settings value in a picker, slider or switch and writes
 * it back as soon as that control changes. The constructor fills the two pickers' item lists
 * before Init copies the stored values into the controls, so the stored indexes point at existing
 * items. The reset toolbar handler overwrites the stored values with fixed defaults and then calls
 * Init to repaint the page. Changing the resolution or the scan view height deletes a set of
 * stored a_ and i_ Preferences keys, and the duplicate and quantity switches turn each other off
 * so conflicting modes are not left on together.
 */
using System;
using System.Collections.Generic;
using BarcodeScanner.Helpers;
using BarcodeScanner.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerSettingView : Xamarin.Forms.ContentPage
    {
        public ScannerSettingView()
        {
            // Must run first, because every named control used below is created here.
            InitializeComponent();

            // Resolution
            List<string> resolutions = new List<string>();
            // A resolution's position in this list is the value stored as
            // Settings.ScanningResolution, so reordering or inserting entries changes what
            // already-saved indexes mean.
            resolutions.Add("Default");
            resolutions.Add("SD(720X480)");
            resolutions.Add("HD(1280x720)");
            resolutions.Add("FHD(1920x1080)");
            resolutions.Add("FHD+(2400x1080)");
            resolutions.Add("UHD(3840x2160)");
            ScanResolution.ItemsSource = resolutions;
            // If the selection handler fires here, it sees the stored index unchanged and removes
            // no Preferences keys.
            ScanResolution.SelectedIndex = Settings.ScanningResolution;

            // 新規登録位置
            List<string> positions = new List<string>();
            // Index 0 or 1 is what Settings.NewBarcodePosition stores, so this order must match
            // the stored values.
            positions.Add("First");
            positions.Add("Last");
            NewBarcodePosition.ItemsSource = positions;
            NewBarcodePosition.SelectedIndex = Settings.NewBarcodePosition;

            Init();
        }

        /// <summary>
        /// Pushes every stored value into its control; runs at construction and again after the
        /// reset handler has rewritten Settings.
        /// </summary>
        private void Init()
        {
            // Initialization
            TranslateExtension translateSecond = new TranslateExtension();
            translateSecond.Text = AppResources.Second;
            // A stored time of 3 shows as 3 followed by the localized unit text from
            // AppResources.Second.
            ScannerCoutinueTimeLabel.Text = string.Format("{0} {1}", Settings.ScannerCoutinueTime.ToString(), translateSecond.Text);
            // Setting a slider value can raise its ValueChanged handler, which stores the same
            // value again.
            ScannerCoutinueTimeSlider.Value = Settings.ScannerCoutinueTime;
            ScannerCoutinueSwitch.On = Settings.IsScannerCoutinue;
            FocusAreaOfScanBox.On = Settings.IsFocusAreaOfScanBox;
            FpsLabel.Text = Settings.Fps.ToString();
            FpsSlider.Value = Settings.Fps;
            ScanResolution.SelectedIndex = Settings.ScanningResolution;
            NewBarcodePosition.SelectedIndex = Settings.NewBarcodePosition;
            ScanViewHeightLabel.Text = Settings.ScanViewHeight.ToString();
            ScanViewHeightSlider.Value = Settings.ScanViewHeight;
            BarcodeScanButtonHeightLabel.Text = Settings.BarcodeScanButtonHeight.ToString();
            BarcodeScanButtonHeightSlider.Value = Settings.BarcodeScanButtonHeight;
            DecimalPoint.On = Settings.DecimalPoint;
            InspectionMode.On = Settings.InspectionMode;
            ScanRightAway.On = Settings.IsScanRightAway;
            ScanDuplicate.On = Settings.IsScanDuplicate;
            ScanDuplicateCount.On = Settings.IsScanDuplicateCount;
            ScanDuplicateInput.On = Settings.IsScanDuplicateInput;
            DoubleScanVibrate.On = Settings.IsDoubleScanVibrate;
            DoubleScanBeep.On = Settings.IsDoubleScanBeep;
            ScanBeep.On = Settings.IsScanBeep;
            ScanVibrate.On = Settings.IsScanVibrate;
            BarcodeMasterDeleteInsert.On = Settings.IsBarcodeMasterDeleteInsert;
            OnlyScanBarcodeMaster.On = Settings.IsOnlyScanBarcodeMaster;
            HUD.On = Settings.IsHUD;
            AlterBarcode.On = Settings.IsAlterBarcode;
            // Enabled unconditionally, whatever the stored settings are.
            ScanViewHeightSlider.IsEnabled = true;
            QuantityInputPopup.On = Settings.IsQuantityInputPopup;
            ScanDefaultQuantityZero.On = Settings.IsScanDefaultQuantityZero;
        }

        /// <summary>
        /// Reset handler: writes every default first and only then calls Init, because Init reads
        /// Settings. Since ScanningResolution is already stored as Default before Init moves the
        /// picker, the resolution handler then sees equal indexes and keeps the a_ and i_
        /// Preferences keys.
        /// </summary>
        void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            Settings.ScannerCoutinueTime = 1;
            Settings.IsScannerCoutinue = true;
            Settings.IsFocusAreaOfScanBox = false;
            Settings.Fps = 30;
            // Converts the enum member to its integer so it can be stored as a picker index.
            Settings.ScanningResolution = Convert.ToInt32(Helpers.ScanResolution.Default);
            Settings.NewBarcodePosition = Convert.ToInt32(InsertPosition.First);
            Settings.ScanViewHeight = 170;
            Settings.BarcodeScanButtonHeight = 50;
            Settings.DecimalPoint = false;
            Settings.InspectionMode = false;
            Settings.IsScanRightAway = true;
            Settings.IsScanDuplicate = false;
            Settings.IsScanDuplicateCount = true;
            Settings.IsScanDuplicateInput = false;
            Settings.IsDoubleScanVibrate = false;
            Settings.IsDoubleScanBeep = false;
            Settings.IsScanBeep = true;
            Settings.IsScanVibrate = true;
            Settings.IsBarcodeMasterDeleteInsert = false;
            Settings.IsOnlyScanBarcodeMaster = false;
            Settings.IsHUD = false;
            Settings.IsAlterBarcode = false;
            Settings.IsQuantityInputPopup = false;
            Settings.IsScanDefaultQuantityZero = false;
            Init();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest whole number with ties to even, so 2.6 becomes 3
        /// and 2.5 becomes 2. Writing the rounded value back snaps the slider, which raises this
        /// handler once more with a whole number that changes nothing further.
        /// </summary>
        void Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            System.Console.WriteLine(e.NewValue);
            // The label, slider and stored value are updated inside a call queued on the main
            // thread rather than directly in the handler.
            MainThread.BeginInvokeOnMainThread(() => {
                TranslateExtension translateSecond = new TranslateExtension();
                translateSecond.Text = AppResources.Second;
                ScannerCoutinueTimeLabel.Text = string.Format("{0} {1}", Convert.ToInt32(e.NewValue).ToString(), translateSecond.Text);
                ScannerCoutinueTimeSlider.Value = Convert.ToInt32(e.NewValue);
                Settings.ScannerCoutinueTime = Convert.ToInt32(e.NewValue);
            });
        }

        /// <summary>
        /// Same rounding and snap-back as the continue-time slider, but the update runs directly in
        /// the handler.
        /// </summary>
        void FpsSlider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            System.Console.WriteLine(e.NewValue);
            FpsLabel.Text = string.Format("{0}", Convert.ToInt32(e.NewValue).ToString());
            FpsSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.Fps = Convert.ToInt32(e.NewValue);
        }

        /// <summary>
        /// The comparison has to happen before the stored index is overwritten at the end of this
        /// method; otherwise the two values would always match.
        /// </summary>
        void ScanResolution_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (Settings.ScanningResolution != (sender as Xamarin.Forms.Picker).SelectedIndex)
            {
                // Deletes the eight a_ and i_ keys only when the resolution really changes, so
                // nothing stored under them carries over to the new resolution.
                Preferences.Remove("a_left");
                Preferences.Remove("a_top");
                Preferences.Remove("a_right");
                Preferences.Remove("a_bottom");

                Preferences.Remove("i_X");
                Preferences.Remove("i_Y");
                Preferences.Remove("i_Width");
                Preferences.Remove("i_Height");
            }
            Settings.ScanningResolution = (sender as Xamarin.Forms.Picker).SelectedIndex;
        }

        /// <summary>
        /// Opens the barcode type selection page on top of this one in the navigation stack.
        /// </summary>
        async void BarcodeTypeSelect_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new BarcodeTypeSelectView());
        }

        void ScanViewHeightSlider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Compares against the rounded value: with 170 stored, a new value of 170.4 rounds to
            // 170 and the keys are kept.
            if (Settings.ScanViewHeight != Convert.ToInt32(e.NewValue))
            {
                Preferences.Remove("a_left");
                Preferences.Remove("a_top");
                Preferences.Remove("a_right");
                Preferences.Remove("a_bottom");

                Preferences.Remove("i_X");
                Preferences.Remove("i_Y");
                Preferences.Remove("i_Width");
                Preferences.Remove("i_Height");
            }

            ScanViewHeightLabel.Text = string.Format("{0}", Convert.ToInt32(e.NewValue).ToString());
            ScanViewHeightSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.ScanViewHeight = Convert.ToInt32(e.NewValue);
        }

        /// <summary>
        /// Rounds, snaps the slider and stores the height; this slider clears no Preferences keys.
        /// </summary>
        void BarcodeScanButtonHeightSlider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            BarcodeScanButtonHeightLabel.Text = string.Format("{0}", Convert.ToInt32(e.NewValue).ToString());
            BarcodeScanButtonHeightSlider.Value = Convert.ToInt32(e.NewValue);
            Settings.BarcodeScanButtonHeight = Convert.ToInt32(e.NewValue);
        }

        /// <summary>
        /// Stores the picker position directly; 0 is the first list entry and 1 the last.
        /// </summary>
        void NewBarcodePosition_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            Settings.NewBarcodePosition = (sender as Xamarin.Forms.Picker).SelectedIndex;
        }

        void ScannerCoutinueSwitch_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScannerCoutinue = e.Value;
        }

        void FocusAreaOfScanBox_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsFocusAreaOfScanBox = e.Value;
        }

        void ScanBeep_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanBeep = e.Value;
        }

        void ScanVibrate_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanVibrate = e.Value;
        }

        void ScanRightAway_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanRightAway = e.Value;
        }

        /// <summary>
        /// Turning this on forces both duplicate sub-options off, both stored and on screen, and
        /// disables their switches. Turning it off only re-enables them and leaves them off,
        /// without restoring what they were before.
        /// </summary>
        void ScanDuplicate_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanDuplicate = e.Value;
            if (e.Value)
            {
                Settings.IsScanDuplicateCount = false;
                Settings.IsScanDuplicateInput = false;
                ScanDuplicateCount.On = false;
                ScanDuplicateInput.On = false;
                ScanDuplicateCount.IsEnabled = false;
                ScanDuplicateInput.IsEnabled = false;
            }
            else
            {
                ScanDuplicateCount.IsEnabled = true;
                ScanDuplicateInput.IsEnabled = true;
            }
        }

        /// <summary>
        /// Count excludes duplicate input, default-zero quantity and the quantity popup. Only the
        /// switch states change here; the stored values follow only through those switches' own
        /// change handlers.
        /// </summary>
        void ScanDuplicateCount_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanDuplicateCount = e.Value;
            if (e.Value)
            {
                ScanDuplicateInput.On = false;
                ScanDefaultQuantityZero.On = false;
                QuantityInputPopup.On = false;
            }
        }

        /// <summary>
        /// Duplicate input excludes count and the quantity popup, but leaves default-zero quantity
        /// as it is.
        /// </summary>
        void ScanDuplicateInput_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanDuplicateInput = e.Value;
            if (e.Value)
            {
                ScanDuplicateCount.On = false;
                QuantityInputPopup.On = false;
            }
        }

        void DoubleScanVibrate_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsDoubleScanVibrate = e.Value;
        }

        void DoubleScanBeep_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsDoubleScanBeep = e.Value;
        }

        void OnlyScanBarcodeMaster_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsOnlyScanBarcodeMaster = e.Value;
        }

        void BarcodeMasterDeleteInsert_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsBarcodeMasterDeleteInsert = e.Value;
        }

        void DecimalPoint_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.DecimalPoint = e.Value;
        }

        void InspectionMode_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.InspectionMode = e.Value;
        }

        void HUD_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsHUD = e.Value;
        }

        void AlterBarcode_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsAlterBarcode = e.Value;
        }

        /// <summary>
        /// Default-zero quantity clears only the count switch; the duplicate input and popup
        /// switches are left as they are.
        /// </summary>
        void ScanDefaultQuantityZero_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsScanDefaultQuantityZero = e.Value;
            if (e.Value)
            {
                ScanDuplicateCount.On = false;
            }
        }

        /// <summary>
        /// The popup excludes both duplicate input and count, as set through their switches.
        /// </summary>
        void QuantityInputPopup_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Settings.IsQuantityInputPopup = e.Value;

            if (e.Value)
            {
                ScanDuplicateInput.On = false;
                ScanDuplicateCount.On = false;
            }
        }
    }
}
