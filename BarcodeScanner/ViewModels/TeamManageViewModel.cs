/*
 * Backs a popup that creates a team or edits its admin settings. The view fills the text fields
 * and the separation checkbox. Save validates them, builds a TeamInfo and sends it to the create
 * call or the set-admin call, depending on Mode. On code "00" it raises the matching event and
 * dismisses the popup. Each command's CanExecute reads IsControlEnable, so handlers clear it and
 * call ChangeCanExecute before their work and restore it afterwards, which disables the controls
 * while a call is in flight. The constructor's mode argument only decides whether the checkbox
 * starts from the stored IsTeamMemberSeparation setting.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using System.Threading.Tasks;
using BarcodeScanner.Resources;
using System.Threading;
using BarcodeScanner.Models;
using BarcodeScanner.Services;
using BarcodeScanner.Models.Response;

namespace BarcodeScanner.ViewModels
{
    public class TeamManageViewModel : ViewModelBase
    {
        
        private string _team;
        public string Team
        {
            get { return _team; }
            set { SetProperty(ref _team, value); }
        }

        private string _accessKey;
        public string AccessKey
        {
            get { return _accessKey; }
            set { SetProperty(ref _accessKey, value); }
        }

        private string _adminPassword;
        public string AdminPassword
        {
            get { return _adminPassword; }
            set { SetProperty(ref _adminPassword, value); }
        }

        private string _oldAdminPassword;
        public string OldAdminPassword
        {
            get { return _oldAdminPassword; }
            set { SetProperty(ref _oldAdminPassword, value); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        private string _adminEmail;
        public string AdminEmail
        {
            get { return _adminEmail; }
            set { SetProperty(ref _adminEmail, value); }
        }

        private bool _isAdmin;
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetProperty(ref _isAdmin, value); }
        }

        private string _mode;
        public string Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        private bool _isEnabledTeam;
        public bool IsEnabledTeam
        {
            get { return _isEnabledTeam; }
            set { SetProperty(ref _isEnabledTeam, value); }
        }

        private bool _isTeamMemberSeparationChecked;
        public bool IsTeamMemberSeparationChecked
        {
            get { return _isTeamMemberSeparationChecked; }
            set { SetProperty(ref _isTeamMemberSeparationChecked, value); }
        }

        /// <summary>
        /// Its token is handed to both service calls, and nothing in this class cancels or disposes
        /// it.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// Raised with the TeamInfo that was sent, just before the popup closes after a successful
        /// create. ReturnTeamInfoEdit does the same for the edit path.
        /// </summary>
        public event ReturnTeamInfoEventHandler ReturnTeamInfoNew;
        public event ReturnTeamInfoEventHandler ReturnTeamInfoEdit;



        public delegate void ReturnTeamInfoEventHandler(TeamInfo teamInfo);

        /// <summary>
        /// Builds the three commands, each gated by IsControlEnable. Only "EDIT", compared
        /// case-sensitively, copies the stored separation flag into the checkbox; any other mode
        /// leaves it false. The argument is not stored in Mode.
        /// </summary>
        public TeamManageViewModel(string mode)
        {
            CancelCommand = new Xamarin.Forms.Command<object>((obj) =>
            {
                Cancel(obj);
            }, (obj) =>
            {
                return IsControlEnable;
            });

            SaveCommand = new Xamarin.Forms.Command<object>(async (obj) =>
            {
                await Save(obj);
            }, (obj) =>
            {
                return IsControlEnable;
            });

            TeamMemberSeparationChangedCommand = new Xamarin.Forms.Command<CheckBox>((obj) =>
            {
                TeamMemberSeparationChanged(obj);
            }, (obj) =>
            {
                return IsControlEnable;
            });

            if (mode == "EDIT")
            {
                if (BarcodeScanner.Helpers.Settings.IsTeamMemberSeparation)
                {
                    IsTeamMemberSeparationChecked = true;
                }
                else
                {
                    IsTeamMemberSeparationChecked = false;
                }

            }

        }

        /// <summary>
        /// Sets and then immediately restores the busy flags with no work between them, so the
        /// command's enabled state ends unchanged. The checked value reaches Save only through
        /// IsTeamMemberSeparationChecked.
        /// </summary>
        private void TeamMemberSeparationChanged(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (this.TeamMemberSeparationChangedCommand as Command).ChangeCanExecute();

            IsControlEnable = true;
            IsBusy = false;
            (this.TeamMemberSeparationChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// The command parameter must be the Popup&lt;object&gt; itself. The false result tells it
        /// apart from the true passed after a successful save.
        /// </summary>
        private void Cancel(object obj)
        {
            ((Popup<object>)obj).Dismiss(false);
        }



        /// <summary>
        /// Expects the hosting Popup&lt;object&gt; as obj and dismisses it only on code "00". Every
        /// other outcome keeps the popup open with the fields as entered.
        /// </summary>
        private async Task Save(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (this.SaveCommand as Command).ChangeCanExecute();

            // All five fields must be non-empty, AdminEmail included. OldAdminPassword is not
            // checked and may stay null.
            if (string.IsNullOrEmpty(this.Team) || string.IsNullOrEmpty(this.AccessKey) || string.IsNullOrEmpty(this.AdminPassword) || string.IsNullOrEmpty(this.AdminEmail) || string.IsNullOrEmpty(this.UserName))
            {
                TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamWarning };
                await DisplayAlert("Warning", tranceExt.Text);

                IsControlEnable = true;
                IsBusy = false;
                (this.SaveCommand as Command).ChangeCanExecute();
                // Each early return restores the controls itself, because the shared restore at
                // the end of the method is skipped.
                return;
            }
            else if (this.Team.Length <= 1 || this.AccessKey.Length <= 1 || this.AdminPassword.Length <= 1 || this.UserName.Length <= 1)
            {
                TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamInfoMinLength };
                await DisplayAlert("Warning", tranceExt.Text);

                IsControlEnable = true;
                IsBusy = false;
                (this.SaveCommand as Command).ChangeCanExecute();
                return;
            }

            bool isTeamMemberSeparation = IsTeamMemberSeparationChecked;

            // Values are trimmed as they are copied, but OldAdminPassword is passed as entered.
            // The checkbox travels as the string "Y" or "N".
            var teamInfo = new TeamInfo
            {
                Team = this.Team.Trim(),
                AccessKey = this.AccessKey.Trim(),
                AdminPassword = this.AdminPassword.Trim(),
                AdminEmail = this.AdminEmail.Trim(),
                UserName = this.UserName.Trim(),
                OldAdminPassword = this.OldAdminPassword,
                IsTeamMemberSeparation = isTeamMemberSeparation ? "Y" : "N"
            };

            // The local setting is written before the service call, so it keeps the new value even
            // when the call fails.
            if(isTeamMemberSeparation)
            {
                BarcodeScanner.Helpers.Settings.IsTeamMemberSeparation = true;
            }
            else
            {
                BarcodeScanner.Helpers.Settings.IsTeamMemberSeparation = false;
            }


            // Any Mode other than exactly "CREATE", including null, takes the set-admin path.
            if (this.Mode == "CREATE")
            {
                HttpResult2 res = await AzureFunctionService.Instance.ScannerDbCreate(teamInfo, _source.Token);
                // A null response matches no branch, so no alert appears and the controls are
                // simply re-enabled.
                if (res != null && res.Code == "00")
                {
                    ReturnTeamInfoNew?.Invoke(teamInfo);
                    ((Popup<object>)obj).Dismiss(true);
                }
                else if (res?.Code == "91")
                {
                    // Codes 91 and 40 show the same localized warning as the empty-field check,
                    // with the code as the alert title.
                    TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamWarning };
                    await DisplayAlert(res.Code, tranceExt.Text);
                }
                else if (res?.Code == "40")
                {
                    TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamWarning };
                    await DisplayAlert(res.Code, tranceExt.Text);
                }
                else if (res?.Code == "20")
                {
                    TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.PayTeamWarning20 };
                    await DisplayAlert(res.Code, tranceExt.Text);
                }
                else if (res != null)
                {
                    // Any other code shows the message returned with it.
                    await DisplayAlert(res.Code, res.Message);
                }
            }
            else
            {
                TeamAdminSetRes teamAdminSetRes = await AzureFunctionService.Instance.SetTeamAdmin(teamInfo, _source.Token);
                if (teamAdminSetRes.Code == "00")
                {
                    ReturnTeamInfoEdit?.Invoke(teamInfo);
                    ((Popup<object>)obj).Dismiss(true);

                }
                else if (teamAdminSetRes.Code == "22")
                {
                    TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamMsg22 };
                    await DisplayAlert(teamAdminSetRes.Code, tranceExt.Text);
                }
                else if (teamAdminSetRes.Code == "25")
                {
                    TranslateExtension tranceExt = new TranslateExtension() { Text = AppResources.TeamMsg25 };
                    await DisplayAlert(teamAdminSetRes.Code, tranceExt.Text);
                }
                else
                {
                    // Codes other than 00, 22 and 25 display the message returned by the service.
                    await DisplayAlert(teamAdminSetRes.Code, teamAdminSetRes.Message);
                }

            }

            // Also runs after success, once the popup has already been dismissed.
            IsControlEnable = true;
            IsBusy = false;
            (this.SaveCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// CanExecute for these commands is re-queried only through the ChangeCanExecute calls in
        /// the handlers.
        /// </summary>
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand TeamMemberSeparationChangedCommand { get; }
    }
}
