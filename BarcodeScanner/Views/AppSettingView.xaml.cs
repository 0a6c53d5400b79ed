/*
 * A settings page that fills its pickers and entries from the static Settings store when built,
 * then writes each edit straight back to Settings from the control's change handler. The template
 * picker also swaps a preview image taken from embedded resources. Backup exports the database
 * through ExportToShare and hands the file to a platform share path. Two pick handlers copy a
 * chosen file over the app's local database file. Backup needs internet access plus a subscription
 * flag, restore only the flag, and OnAppearing needs the BindingContext to be an
 * AppSettingViewModel.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Resources;
using BarcodeScanner.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSettingView : ContentPage
    {
        public AppSettingView()
        {
            InitializeComponent();
            List<string> cameraFacing = new List<string>();
            cameraFacing.Add("Back");
            cameraFacing.Add("Front");
            CameraFacing.ItemsSource = cameraFacing;
            // The stored CameraFace value is used as an index into the two-item list, so 0 selects
            // "Back" and 1 selects "Front"; the list order must match the values Settings holds.
            CameraFacing.SelectedIndex = Settings.CameraFace;
            // The capture device list is filled on every platform, but the picker is only enabled
            // on iOS.
            CaptureDevice.ItemsSource = Settings.IOSCaptureDeviceType;
            CaptureDevice.SelectedItem = Settings.SelectedCaptureDeviceType;
            if (Device.RuntimePlatform == Device.iOS)
            {
                CaptureDevice.IsEnabled = true;
            }
            else
            {
                CaptureDevice.IsEnabled = false;
            }
            List<string> itemDataTemplate = new List<string>();
            itemDataTemplate.Add("DefaultTemplate");
            itemDataTemplate.Add("OneTemplate");
            ItemDataTemplate.ItemsSource = itemDataTemplate;
            ItemDataTemplate.SelectedItem = Settings.ItemDataTemplate;
            // A stored template name that matches neither entry still shows the default preview,
            // so the image never stays empty.
            if (Settings.ItemDataTemplate == "DefaultTemplate")
            {
                // Resources are looked up in the assembly that defines ImageResourceExtension, so
                // the resource names must match embedded resource IDs in that assembly.
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templatedefault.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            else if(Settings.ItemDataTemplate == "OneTemplate")
            {
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templateone.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            else
            {
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templatedefault.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            TxtServerIP.Text = Settings.ServerIP;
            serverPortEntry.Text = Settings.Port;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as AppSettingViewModel).Init();
        }

        private void StoreReview_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IOpenStoreService>().OpenStore();
        }

        private void TxtServerIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke stores the trimmed text, so surrounding spaces never reach Settings
            // even though they stay visible in the entry.
            Settings.ServerIP = e.NewTextValue.Trim();
        }

        private void serverPortEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only edits while the entry has focus are filtered and stored; whitespace-only or
            // empty text is skipped, so clearing the field keeps the previous Settings.Port.
            if ((sender as Entry).IsFocused && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                int parseVal;
                // Parsing normalizes the text, e.g. "0080" becomes "80"; on failure the last
                // character is dropped, so typing "80a" gives "80", and "99999999999" (beyond int
                // range) loses its last digit.
                if (Int32.TryParse(e.NewTextValue, out parseVal))
                {
                    (sender as Entry).Text = parseVal.ToString();
                }
                else
                {
                    (sender as Entry).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }

                // The port is saved from the entry after normalization, so Settings holds what the
                // user sees.
                Settings.Port = (sender as Entry).Text;
            }
        }

        private void serverPortEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Null text is replaced with an empty string; any exception here, including a
                // sender that is not an Entry, is swallowed.
                if (String.IsNullOrEmpty((sender as Entry).Text))
                {
                    (sender as Entry).Text = "";
                }
            }
            catch (Exception)
            {
            }
        }

        private void CameraFacing_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker index is stored as is, so the order of the constructor's list defines the
            // saved value.
            Settings.CameraFace = (sender as Picker).SelectedIndex;
        }
        private void CaptureDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings.SelectedCaptureDeviceType = (sender as Picker).SelectedItem.ToString();
        }
        private void ItemDataTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The name-to-image mapping repeats the constructor's and must be kept in step with it
            // and with the two names in the list.
            Settings.ItemDataTemplate = (sender as Picker).SelectedItem.ToString();
            if (Settings.ItemDataTemplate == "DefaultTemplate")
            {
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templatedefault.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            else if (Settings.ItemDataTemplate == "OneTemplate")
            {
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templateone.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            else
            {
                ItemDataImage.Source = ImageSource.FromResource("BarcodeScanner.Images.templatedefault.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
        }

        private async void DBBackupFileSelect_Clicked(object sender, EventArgs e)
        {
            // Without storage permission the app settings screen is opened and the handler stops
            // before any file dialog.
            var askPermission = await PermissionMethods.AskForRequiredStoragePermission();
            if (!askPermission)
            {
                DependencyService.Get<IPermissionSettingsService>()
                  .OpenAppSettings();
                return;
            }
            // Each platform gets its own accepted type list; iOS uses a type identifier plus a
            // MIME type, Android MIME types only.
            FilePickerFileType customFileType =
            new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                { DevicePlatform.iOS, new[] { "public.data", "application/octet-stream" } },
                { DevicePlatform.Android, new[] { "application/x-binary", "application/octet-stream", "application/vnd.sqlite3","application/x-sqlite3" } }
                });
            
            PickOptions options = new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType
            };
            var result = await FilePicker.PickAsync(options);
            if (result != null)
            {
                Console.WriteLine(result.FullPath);
                Console.WriteLine(result.ContentType);
                // Value resolves to the list for the running platform, so a picked file reported
                // as, e.g., "text/plain" is ignored without any message.
                if (!customFileType.Value.Contains(result.ContentType))
                    return;
                // The destination is a fixed file name under LocalApplicationData, and the copy's
                // overwrite flag replaces whatever database is there.
                string dstPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "barcodedsit.db3");
                try
                {
                    // Copy errors are shown in an alert because an exception escaping an async
                    // void handler reaches no caller.
                    System.IO.File.Copy(result.FullPath, dstPath, true);
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", e1.Message, "OK");
                }
            }
        }

        private async void Backup_Clicked(object sender, EventArgs e)
        {
            // Export is refused unless the device reports full internet access.
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {

                await DisplayAlert("No internet", AppResources.InternetCheck, "OK");
                return;
            }
            // Any one of the three subscription flags is enough to continue.
            if (!Settings.IsSubValid && !Settings.IsSubValidTeam && !Settings.IsPayTeam)
            {
                await DisplayAlert("No Valid", AppResources.FreeWarning2, "OK");
                return;
            }
            // An empty path or a file that does not exist ends the handler without a message.
            var filepath = await ExportToShare.Instance.DBToExport();
            if (!string.IsNullOrEmpty(filepath))
            {
                if (System.IO.File.Exists(filepath))
                {
                    // Android passes the file and its MIME type to a platform service; other
                    // platforms use the Xamarin.Essentials share sheet.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        try
                        {
                            DependencyService.Get<IShareFilePermission>()
                            .GrantPermission(filepath, "application/octet-stream");
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                        }
                    }
                    else
                    {
                        try
                        {
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = "DB File",
                                File = new ShareFile(filepath)
                            });
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                        }
                    }
                }
                
            }
        }

        private async void Restore_Clicked(object sender, EventArgs e)
        {
            // The subscription check comes before the permission prompt, so users without a valid
            // flag are never asked for storage access.
            if (!Settings.IsSubValid && !Settings.IsSubValidTeam && !Settings.IsPayTeam)
            {
                await DisplayAlert("No Valid", AppResources.FreeWarning2, "OK");
                return;
            }
            var askPermission = await PermissionMethods.AskForRequiredStoragePermission();
            if (!askPermission)
            {
                DependencyService.Get<IPermissionSettingsService>()
                  .OpenAppSettings();
                return;
            }
            FilePickerFileType customFileType =
            new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                { DevicePlatform.iOS, new[] { "public.data", "application/octet-stream" } },
                { DevicePlatform.Android, new[] { "application/x-binary", "application/octet-stream", "application/vnd.sqlite3","application/x-sqlite3" } }
                });
            
            PickOptions options = new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType
            };
            var result = await FilePicker.PickAsync(options);
            if (result != null)
            {
                Console.WriteLine(result.FullPath);
                Console.WriteLine(result.ContentType);
                if (!customFileType.Value.Contains(result.ContentType))
                    return;
                // Same fixed destination as DBBackupFileSelect_Clicked, so both handlers overwrite
                // the same local database.
                string dstPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "barcodedsit.db3");
                try
                {
                    System.IO.File.Copy(result.FullPath, dstPath, true);
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", e1.Message, "OK");
                }
            }
        }

        private void StoreReview2_Clicked(object sender, EventArgs e)
        {
            IStoreReview storeReview = DependencyService.Get<IStoreReview>();

            // The identifier passed to the review service is chosen by platform: a package name on
            // Android, a store ID elsewhere.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                storeReview.OpenStoreReviewPage("YOUR_ANDROID_PACKAGE_NAME");
            }
            else
            {
                storeReview.OpenStoreReviewPage("YOUR_APP_STORE_ID");
            }
        }
    }
}
