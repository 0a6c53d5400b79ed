/*
 * Passes the settings page's events on to the view model vm, checking the server port as it is
 * typed and again when focus leaves. Server IP edits are also passed on, unless the view model has
 * asked for the next one to be skipped. Backup and restore run through view model commands. On
 * Android, store review calls vm.StoreReview, and its result decides whether the in-app review
 * dialog or an error alert follows; other platforms open the in-app review directly.
 */
using BarcodeScanner.Core.Services;
using BarcodeScanner.Core.ViewModels;
using BarcodeScanner.Localize.Resources;
using BarcodeScanner.Utils;
using BarcodeScanner.ViewModels;
using System;
using System.Text.RegularExpressions;
using UserDialogs = Acr.UserDialogs.UserDialogs;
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
        }

        /// <summary>
        /// The button is disabled only on the Android path, but it is re-enabled after either path
        /// ends.
        /// </summary>
        async void StoreReview_Clicked(object sender, EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                StoreReview.IsEnabled = false;
                // The using declaration keeps the loading overlay up until the Android block ends,
                // so it covers the review call and any dialog or alert the switch shows.
                using var loadingFullScreen = UserDialogs.Instance.Loading("");
                await System.Threading.Tasks.Task.Delay(300);

                var result = await vm.StoreReview();

                switch (result.Result)
                {
                    // OpenStoreApp and OpenChrome need no further step here; only the review
                    // dialog and error cases act.
                    case ReviewResult.OpenStoreApp:
                        break;
                    case ReviewResult.OpenReviewDialog:
                        await DependencyService.Get<IInAppReviewService>().ReviewAsync();
                        break;
                    case ReviewResult.OpenChrome:
                        break;
                    case ReviewResult.Error:
                        await UserDialogs.Instance.AlertAsync(Strings.StoreReviewNG, Strings.AlertOk);
                        break;
                }
            }
            else
            {
                await System.Threading.Tasks.Task.Delay(300);
                await DependencyService.Get<IInAppReviewService>().ReviewAsync();
            }
            StoreReview.IsEnabled = true;
        }

        //レビュー
        async void StoreReview2_Clicked(object sender, EventArgs e)
        {
            // Unlike the handler above, this ignores the result of StoreReview and does the same
            // on every platform.
            StoreReview2.IsEnabled = false;
            await vm.StoreReview();
            StoreReview2.IsEnabled = true;
        }

        private void TxtServerIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry is null)
                return;

            // IsIgnoreServerIPChange is a one-shot flag: it swallows the next text change and is
            // then cleared, so a change the view model makes itself is not sent back as a user
            // edit.
            if (vm.IsIgnoreServerIPChange)
            {
                vm.IsIgnoreServerIPChange = false;
                return;
            }

            vm.SettingChangeEmit(nameof(ServerIP), entry.Text);
        }

        private void serverPortEntry_Unfocused(object sender, FocusEventArgs e)
        {
            //フォーカスが外れた時、数値が不正だったらデフォルト値にする
            var entry = (sender as BarcodeScanner.Controls.ExtendedEntryNumber) ?? throw new InvalidCastException();

            // Starting from Common.ServerPort means that text which does not parse, such as an
            // empty entry, falls back to the default port.
            var port = new TCPPort(Common.ServerPort);
            if (int.TryParse(entry.Text, out var i))
            {
                port.Number = i;
            }

            vm.SettingChangeEmit(nameof(ServerPort), port);

            // Writing port.Number back makes the entry show the value that was emitted; for
            // example, "abc" becomes the default port.
            entry.Text = port.Number.ToString();
        }
        private void serverPortEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as BarcodeScanner.Controls.ExtendedEntryNumber;

            // The pattern rejects empty text and any non-digit, so clearing the field or typing a
            // letter resets it to ServerPort. Setting Text raises TextChanged again, and that call
            // passes because the new text is all digits.
            if (Regex.IsMatch(entry.Text, @"^[0-9]+$"))
            {
                if (int.TryParse(entry.Text, out var i))
                {
                    // Only the upper bound is checked while typing.
                    if (i > TCPPort.PortMax)
                    {
                        //ポート範囲超えは最大値に丸める
                        entry.Text = TCPPort.PortMax.ToString();
                        return;
                    }
                }
            }
            else
            {
                entry.Text = ServerPort.ToString();
                return;
            }
        }

        void Backup_Clicked(object sender, EventArgs e)
        {
            // Both commands run with a null parameter.
            vm.BackupDatabaseCommand.Execute(null);
        }
        void Restore_Clicked(object sender, EventArgs e)
        {
            vm.RestoreDatabaseCommand.Execute(null);
        }

        void CameraFacing_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The camera and capture device handlers only log the choice. Because SelectedIndex is
            // compared with enum values, the picker items must stay in enum order.
            switch(CameraFacing.SelectedIndex)
            {
                case (int)OpenCVBarcodeScanner.CVCameraFacing.Front:
                    System.Diagnostics.Debug.Print("Front カメラ選択");
                    break;
                case (int)OpenCVBarcodeScanner.CVCameraFacing.Back:
                    System.Diagnostics.Debug.Print("Back カメラ選択");
                    break;
                default:
                    System.Diagnostics.Debug.Print("未知の選択肢");
                    break;
            }
        }
        void CaptureDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (CaptureDevice.SelectedIndex)
            {
                case (int)OpenCVBarcodeScanner.CameraCaptureDevice.AnyCamera: 
                    System.Diagnostics.Debug.Print("CaptureDevice AnyCamera 選択");
                    break;
                case (int)OpenCVBarcodeScanner.CameraCaptureDevice.ExternalCamera:
                    System.Diagnostics.Debug.Print("CaptureDevice ExternalCamera 選択");
                    break;
                default:
                    System.Diagnostics.Debug.Print("未知の選択肢");
                    break;
            }
        }
        void ItemDataTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (ItemDataTemplate.SelectedIndex)
            {
                case (int)ItemDataImageTemplate.Default:
                    System.Diagnostics.Debug.Print("作業マスタなし");
                    // The preview image is swapped by resource name on the main thread; an unknown
                    // index leaves the current image in place.
                    Device.BeginInvokeOnMainThread(() => ItemDataImage.Source = "nophoto_item_200");
                    break;
                case (int)ItemDataImageTemplate.Work:
                    System.Diagnostics.Debug.Print("作業マスタ");
                    Device.BeginInvokeOnMainThread(() => ItemDataImage.Source = "template_work");
                    break;
                case (int)ItemDataImageTemplate.WorkDetail:
                    System.Diagnostics.Debug.Print("作業マスタ明細");
                    Device.BeginInvokeOnMainThread(() => ItemDataImage.Source = "template_work_detail");
                    break;
                default:
                    System.Diagnostics.Debug.Print("未知の選択肢");
                    break;
            }
        }
    }
}
