/*
 * Team settings screen: it keeps the team name, access key, admin password and user name as bound
 * properties, copies them into the persisted Settings store, and checks them against a remote
 * service through AzureFunctionService. OnAppearing reloads the fields from Settings and may start
 * a background check. Confirm and the two popup callbacks (create and edit) run
 * TeamInfoCheckProcess. That method asks the admin or user endpoint depending on IsAdmin. When the
 * answer code is "00" it registers this device as a team member with SetMember, then fills
 * TeamInfoResult and PayTeamInfo for display. The checkbox commands write their flags straight to
 * Settings and set Settings.IsMainRefresh. Each command turns off IsControlEnable while it runs,
 * so the other commands cannot start.
 */
using Acr.UserDialogs;
using BarcodeScanner.Helpers;
using SQLite;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using BarcodeScanner.Views;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Models.Response;
using System.Net.Http;
using BarcodeScanner.Models.Request;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// IsControlEnable and IsBusy are not declared here and come from ViewModelBase. Most commands
    /// follow one pattern: set IsControlEnable false and IsBusy true, then call ChangeCanExecute so
    /// the command's predicate reads IsControlEnable again, then do the work, then restore both
    /// flags and call ChangeCanExecute again.
    /// </summary>
    public class TeamSettingsViewModel : ViewModelBase
    {
        #region Binding
        /// <summary>
        /// Backing fields for the bound properties. Each field is written only through the
        /// SetProperty call in its property setter.
        /// </summary>
        private string _team;
        private string _accessKey;
        private string _adminPassword;
        private string _userName;
        /// <summary>
        /// Holds either a localized role label after a good check, or "code,text" after a failed
        /// one.
        /// </summary>
        private string _teamInfoResult;
        /// <summary>
        /// IsAdmin decides which endpoint TeamInfoCheckProcess and EditTeam use.
        /// AdminCheckedChanged updates it from the checkbox. IsAdminChecked is set together with it
        /// only in OnAppearing, Clear and the create callback.
        /// </summary>
        private bool _isAdmin;
        private bool _isAdminChecked;
        /// <summary>
        /// Loaded from Settings.IsTeamMode on appearing and updated by check results.
        /// TeamCheckedChanged writes Settings.IsTeamMode but does not touch this field.
        /// </summary>
        private bool _isTeamModeChecked;
        private bool _isTeamDataShareChecked;
        /// <summary>
        /// Text built from the SetMember response. It is cleared at the start of every check, so an
        /// early return leaves it empty.
        /// </summary>
        private string _payTeamInfo;
        #endregion
        /// <summary>
        /// Captured once, when the object is built, from the current main page.
        /// Application.Current.MainPage must already be set when this view model is constructed,
        /// because this initializer reads it.
        /// </summary>
        public INavigation Navigation = Application.Current.MainPage.Navigation;
        #region Command
        public ICommand AdminCheckedChangedCommand { get; }
        public ICommand TeamCheckedChangedCommand { get; }
        public ICommand TeamDataShareChangedCommand { get; }
        public ICommand EditTeamCommand { get; }
        public ICommand CreateTeamCommand { get; }
        public ICommand ConfirmCommand { get; }
        public ICommand HowToUseManagerCommand { get; private set; }
        public ICommand HowToUseUserCommand { get; private set; }
        public ICommand MemberManageCommand { get; private set; }        

        /// <summary>
        /// ClearCommand has no can-execute predicate, so it is not blocked by IsControlEnable the
        /// way the other commands are.
        /// </summary>
        public ICommand ClearCommand { get; }
        #endregion
        public string Team
        {
            get { return _team; }
            set { SetProperty(ref _team, value); }
        }
        public string AccessKey
        {
            get { return _accessKey; }
            set { SetProperty(ref _accessKey, value); }
        }
        public string AdminPassword
        {
            get { return _adminPassword; }
            set { SetProperty(ref _adminPassword, value); }
        }
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetProperty(ref _isAdmin, value); }
        }
        public bool IsAdminChecked
        {
            get { return _isAdminChecked; }
            set { SetProperty(ref _isAdminChecked, value); }
        }
        public bool IsTeamModeChecked
        {
            get { return _isTeamModeChecked; }
            set { SetProperty(ref _isTeamModeChecked, value); }
        }
        public bool IsTeamDataShareChecked
        {
            get { return _isTeamDataShareChecked; }
            set { SetProperty(ref _isTeamDataShareChecked, value); }
        }
        public string PayTeamInfo
        {
            get { return _payTeamInfo; }
            set { SetProperty(ref _payTeamInfo, value); }
        }
        public string TeamInfoResult
        {
            get { return _teamInfoResult; }
            set { SetProperty(ref _teamInfoResult, value); }
        }
        /// <summary>
        /// One token source, shared by every service call in this view model: both lookup endpoints
        /// and SetMember.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// The three checkbox commands receive the CheckBox as their command parameter. Their
        /// predicates ignore that parameter and read only IsControlEnable.
        /// </summary>
        public TeamSettingsViewModel()
        {
            AdminCheckedChangedCommand = new Command<CheckBox>((obj) => { AdminCheckedChanged(obj); }, (obj) => { return IsControlEnable; });
            TeamCheckedChangedCommand = new Command<CheckBox>((obj) => { TeamCheckedChanged(obj); }, (obj) => { return IsControlEnable; });
            TeamDataShareChangedCommand = new Command<CheckBox>((obj) => { TeamDataShareChanged(obj); }, (obj) => { return IsControlEnable;});
            // Command runs these async lambdas without awaiting them. Overlapping runs are held
            // off only because each method turns off IsControlEnable and raises ChangeCanExecute
            // before its first await.
            CreateTeamCommand = new Command(async () => await CreateTeam(), () => { return IsControlEnable; });
            EditTeamCommand = new Command(async () => await EditTeam(), () => { return IsControlEnable; });
            ConfirmCommand = new Command(async () => await Confirm(), () => { return IsControlEnable; });
            HowToUseManagerCommand = new Command(async () => await HowToUseManager(), () => { return IsControlEnable; });
            HowToUseUserCommand = new Command(async () => await HowToUseUser(), () => { return IsControlEnable; });
            MemberManageCommand = new Command(async () => await MemberManage(), () => { return IsControlEnable; });
            ClearCommand = new Command(() =>  Clear());
        }

        /// <summary>
        /// Resets both the screen fields and the persisted team Settings, including the admin, pay,
        /// data-share and member-separation flags. After this the device is out of team mode until
        /// another check returns "00". Settings.UDID and Settings.IsMainRefresh are left as they
        /// are.
        /// </summary>
        private void Clear()
        {
            TeamInfoResult = "";
            PayTeamInfo = "";
            Team = "";
            AccessKey = "";
            AdminPassword = "";
            UserName = "";
            Settings.Team = "";
            Settings.AccessKey = "";
            Settings.AdminPassword = "";
            Settings.AdminEmail = "";
            Settings.TeamUserName = "";
            Settings.IsTeam = false;
            Settings.IsTeamAdmin = false;
            Settings.IsTeamMode = false;
            Settings.IsTeamDataShare = false;
            Settings.IsPayTeam = false;
            Settings.IsTeamMemberSeparation = false;
            IsAdmin = false;
            IsAdminChecked = false;
            IsTeamModeChecked = false;
            IsTeamDataShareChecked = false;
        }

        /// <summary>
        /// Builds TeamInfo from the current, untrimmed field values and opens MemberView. Controls
        /// are turned back on once PushAsync finishes, not when the member page is later closed.
        /// </summary>
        async Task MemberManage()
        {
            IsControlEnable = false; IsBusy = true;
            (MemberManageCommand as Command).ChangeCanExecute();
            // Tests the persisted Settings.IsTeamAdmin, which only a "00" admin check or a popup
            // callback sets. It does not test the IsAdmin checkbox state, so ticking the admin box
            // without confirming opens nothing.
            if (Settings.IsTeamAdmin)
            {                
                TeamInfo teamInfo = new TeamInfo
                {
                    Team = Team,
                    AccessKey = AccessKey,
                    UserName = UserName,
                    AdminPassword=AdminPassword
                };
                MemberView memberView = new MemberView(teamInfo);
                await Navigation.PushAsync(memberView, false);
            }
            IsControlEnable = true; IsBusy = false;            
            (MemberManageCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Chooses a help link with DeviceInfo.Platform, one link for Android and another for every
        /// other platform, and opens it with Launcher.OpenAsync.
        /// </summary>
        async Task HowToUseManager()
        {
            IsControlEnable = false; IsBusy = true;
            (HowToUseManagerCommand as Command).ChangeCanExecute();
            string url = string.Empty;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            { 
                url = "https://youtu.be/274YTNcBEX4";
            }
            else
            { 
                url = "https://youtu.be/ede_mKkxu5g";
            }
                
            // Controls stay off until OpenAsync returns.
            await Launcher.OpenAsync(url);
            IsControlEnable = true; IsBusy = false;
            (HowToUseManagerCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Same flow as HowToUseManager, using the links for the member role.
        /// </summary>
        async Task HowToUseUser()
        {
            IsControlEnable = false; IsBusy = true;
            (HowToUseUserCommand as Command).ChangeCanExecute();
            string url = string.Empty;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            { 
                url = "https://youtu.be/mbILk9xIFbk";
            }
            else
            { 
                url = "https://youtube.com/shorts/1FRNoxIB7RI";
            }

            await Launcher.OpenAsync(url);
            IsControlEnable = true; IsBusy = false;
            (HowToUseUserCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Runs again on each call, overwriting any unsaved edits with the Settings values and
        /// clearing both result texts. The data-share checkbox is synced before the team-mode test,
        /// so it is set even when team mode is off.
        /// </summary>
        public void OnAppearing()
        {
            TeamInfoResult = string.Empty;
            PayTeamInfo = string.Empty;
            Team = Settings.Team;
            AccessKey = Settings.AccessKey;
            AdminPassword = Settings.AdminPassword;
            UserName = Settings.TeamUserName;

            if(Settings.IsTeamDataShare)
                IsTeamDataShareChecked = true;
            else
                IsTeamDataShareChecked = false;

            if (Settings.IsTeamMode == true)
            {
                IsTeamModeChecked = true;
            }
            else
            {
                IsTeamModeChecked = false;
                // When team mode is off the method stops here. The admin fields and label are left
                // unchanged and no background check starts. IsAdmin keeps whatever value it had
                // before.
                return;
            }
            // The persisted admin flag, not the checkbox, picks the branch. This branch keeps the
            // stored password in the field.
            if (Settings.IsTeamAdmin == true)
            {
                IsAdmin = true;
                IsAdminChecked = true;
                AdminPassword = Settings.AdminPassword;
                // IsTeamMode is already known to be true at this point, so the label really
                // depends on Settings.IsTeam alone.
                if (Settings.IsTeamMode && Settings.IsTeam)
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamAdmin };
                    TeamInfoResult = translateExtension.Text;
                }
                // An admin check needs team, key and password. TeamInfoCheckProcess also needs
                // UserName, and if it is empty a warning alert appears on appearing.
                if (!string.IsNullOrEmpty(Team) && !string.IsNullOrEmpty(AccessKey) && !string.IsNullOrEmpty(AdminPassword))
                    Task.Run(async () => {
                        IsControlEnable = false; IsBusy = true;
                        await TeamInfoCheckProcess();
                        IsControlEnable = true; IsBusy = false;
                    });
            }
            else
            {
                // In the member branch the password field is blanked even if Settings still holds
                // one. For example, with Settings.IsTeamAdmin false and a stored password, the
                // field shows empty.
                IsAdmin = false;
                IsAdminChecked = false;
                AdminPassword = string.Empty;
                if (Settings.IsTeamMode && Settings.IsTeam)
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamUser };
                    TeamInfoResult = translateExtension.Text;
                }
                // A member check needs only team and key here. UserName is checked inside
                // TeamInfoCheckProcess.
                if (!string.IsNullOrEmpty(Team) && !string.IsNullOrEmpty(AccessKey))
                    Task.Run(async () => {
                        IsControlEnable = false; IsBusy = true;
                        await TeamInfoCheckProcess();
                        IsControlEnable = true; IsBusy = false;
                    }); ;
            }
        }

        /// <summary>
        /// Runs the check, then sets IsMainRefresh whatever the check produced, including a warning
        /// or a failure code.
        /// </summary>
        async Task Confirm()
        {
            IsControlEnable = false; IsBusy = true;
            (ConfirmCommand as Command).ChangeCanExecute();
            await TeamInfoCheckProcess();
            // Set after the await, so any Settings changes from the check are already written when
            // the flag is raised.
            Settings.IsMainRefresh = true;
            IsControlEnable = true; IsBusy = false;
            (ConfirmCommand as Command).ChangeCanExecute();
            return;
        }
        
        /// <summary>
        /// Checks the entered values against the server and, on "00", saves them and registers this
        /// device as a member. Results go into TeamInfoResult, PayTeamInfo and the Settings team
        /// flags.
        /// </summary>
        private async Task TeamInfoCheckProcess()
        {
            PayTeamInfo = "";
            // All three fields are needed for both roles. On failure the method shows an alert,
            // clears TeamInfoResult and returns without touching Settings.
            if (string.IsNullOrEmpty(Team) || string.IsNullOrEmpty(AccessKey) || string.IsNullOrEmpty(UserName))
            {
                TranslateExtension translateExtension99 = new TranslateExtension { Text = AppResources.TeamWarning };
                await DisplayAlert("Warning", translateExtension99.Text);
                TeamInfoResult = string.Empty;
                IsControlEnable = true; IsBusy = false;
                (ConfirmCommand as Command).ChangeCanExecute();
                return;
            }
            // Values are trimmed before they are sent. For example, " Alpha " is sent as "Alpha",
            // and the same trimmed strings are saved to Settings on "00".
            TeamInfo teamInfo = new TeamInfo { Team =Team.Trim(), AccessKey = AccessKey.Trim(), UserName = UserName.Trim() };
            // The IsAdmin checkbox state picks the endpoint, not the persisted
            // Settings.IsTeamAdmin.
            if (IsAdmin)
            {
                TeamAdminGetRes teamAdminGetRes;
                // The admin path also needs a password. A blank one ends the check the same way as
                // the earlier validation.
                if (string.IsNullOrEmpty(AdminPassword))
                {
                    TranslateExtension translateExtension99 = new TranslateExtension { Text = AppResources.TeamWarning };
                    await DisplayAlert("Warning", translateExtension99.Text);
                    TeamInfoResult = string.Empty;
                    IsControlEnable = true; IsBusy = false;
                    (ConfirmCommand as Command).ChangeCanExecute();
                    return;
                }
                teamInfo.AdminPassword = AdminPassword.Trim();
                teamAdminGetRes = await AzureFunctionService.Instance.GetTeamAdmin(teamInfo, _source.Token);
                // Only code "00" saves the team values and goes on to register the device. Every
                // other code turns off the team flags.
                if (teamAdminGetRes.Code == "00")
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamAdmin };
                    TeamInfoResult = translateExtension.Text;
                    IsTeamModeChecked = true;
                    Settings.IsTeamMode = true;
                    Settings.IsTeam = true;
                    Settings.IsTeamAdmin = true;
                    // Member separation is false when TeamInfoAdmin is null, its value is empty,
                    // or its value is "N". Any other value, for example "Y", sets it true.
                    if (teamAdminGetRes.TeamInfoAdmin == null || string.IsNullOrEmpty(teamAdminGetRes.TeamInfoAdmin.IsTeamMemberSeparation) || teamAdminGetRes.TeamInfoAdmin.IsTeamMemberSeparation == "N")
                        Settings.IsTeamMemberSeparation = false;
                    else
                        Settings.IsTeamMemberSeparation = true;
                    Settings.Team = Team.Trim();
                    Settings.AccessKey = AccessKey.Trim();
                    Settings.AdminPassword = AdminPassword.Trim();
                    Settings.TeamUserName = UserName.Trim();
                    // The SetMember request marks this device's member entry as admin and fills
                    // the member from DeviceInfo, VersionTracking and the current culture's
                    // display name.
                    MemberSetReq memberSetReq = new MemberSetReq();
                    memberSetReq.Team = Team.Trim();
                    memberSetReq.IsTeamAdmin = true;
                    Member member = new Member
                    {
                        Uuid = Settings.UDID,
                        UserName = UserName,
                        Device = DeviceInfo.Model,
                        Manufacturer = DeviceInfo.Manufacturer,
                        DeviceName = DeviceInfo.Name,
                        OSVersion = DeviceInfo.VersionString,
                        AppVersion = VersionTracking.CurrentVersion,
                        Region = System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName,
                        CreatedDate = "",
                        ModifiedDate = "",
                        IsUse = "Y",
                    };
                    memberSetReq.Member = member;
                    // 멤버저장
                    MemberSetRes memberSetRes = await AzureFunctionService.Instance.SetMember(teamInfo, memberSetReq, _source.Token);
                    // A null SetMember response sets IsPayTeam false and leaves PayTeamInfo empty
                    // from the start of the check. The team flags saved above stay set.
                    if (memberSetRes != null)
                    {
                        if (memberSetRes.Code == "00")
                        {
                            // The pay flag is saved from the response. PayTeamInfo becomes "SkuId,
                            // " followed by the localized pay message. A team that is not a pay
                            // team shows nothing in the admin path.
                            Settings.IsPayTeam = memberSetRes.IsPayTeam;
                            TranslateExtension translateExtension2 = new TranslateExtension { Text = AppResources.PayTeamMessage };
                            if (memberSetRes.IsPayTeam == true)
                                PayTeamInfo = memberSetRes.SkuId + ", " + translateExtension2.Text;
                            else
                                PayTeamInfo = "";
                        }
                        else
                        {
                            // Any code other than "00" here turns off IsPayTeam, but
                            // TeamInfoResult keeps the admin label and the team flags stay saved.
                            Settings.IsPayTeam = false;
                            TranslateExtension translateExtension26 = new TranslateExtension();
                            // Codes 26, 29, 30 and 32 show "code, warning". Codes 33 and 35 add
                            // the server Message on a new line, for example "33, <warning>" then a
                            // newline then Message. Any other code shows "code, Message".
                            switch (memberSetRes.Code)
                            {
                                case "26":
                                    translateExtension26.Text = AppResources.PayTeamWarning26;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "29":
                                    translateExtension26.Text = AppResources.PayTeamWarning29;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "30":
                                    translateExtension26.Text = AppResources.PayTeamWarning30;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "32":
                                    translateExtension26.Text = AppResources.PayTeamWarning32;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "33":
                                    translateExtension26.Text = AppResources.PayTeamWarning33;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text) + Environment.NewLine + memberSetRes.Message;
                                    break;
                                case "35":
                                    translateExtension26.Text = AppResources.PayTeamWarning35;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text) + Environment.NewLine + memberSetRes.Message;
                                    break;
                                default:
                                    PayTeamInfo = (memberSetRes.Code + ", " + memberSetRes.Message);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        Settings.IsPayTeam = false;
                    }
                }
                else if (teamAdminGetRes.Code == "21")
                {
                    TranslateExtension translateExtension99 = new TranslateExtension { Text = AppResources.TeamMsg21 };
                    // Only this case puts a space after the comma, giving "21, text". The cases
                    // for 24 and the default give "24,text".
                    TeamInfoResult = $"{teamAdminGetRes.Code}, {translateExtension99.Text}";
                    // Each failure branch turns off the team mode, team, admin and pay flags. The
                    // saved Team, AccessKey, password and member-separation values keep their
                    // earlier contents.
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
                else if (teamAdminGetRes.Code == "24")
                {
                    TranslateExtension translateExtension99 = new TranslateExtension { Text = AppResources.TeamMsg24 };
                    TeamInfoResult = $"{teamAdminGetRes.Code},{translateExtension99.Text}";
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
                else
                {
                    TranslateExtension translateExtension99 = new TranslateExtension { Text = AppResources.TeamWarning };
                    TeamInfoResult = $"{teamAdminGetRes.Code},{translateExtension99.Text}";
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
            } 
            else
            {
                // The member path sends no password, so teamInfo.AdminPassword stays unset.
                TeamUserGetRes teamUserGetRes = await AzureFunctionService.Instance.GetTeamUser(teamInfo, _source.Token);
                // On "00" the member path saves the values with an empty AdminPassword and
                // IsTeamAdmin false, so the next OnAppearing takes the member branch.
                if (teamUserGetRes.Code == "00")
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamUser };
                    TeamInfoResult = translateExtension.Text;
                    IsTeamModeChecked = true;
                    Settings.IsTeamMode = true;
                    Settings.IsTeam = true;
                    Settings.IsTeamAdmin = false;
                    Settings.Team = Team.Trim();
                    Settings.AccessKey = AccessKey.Trim();
                    Settings.AdminPassword = string.Empty;
                    Settings.TeamUserName = UserName.Trim();
                    MemberSetReq memberSetReq = new MemberSetReq();
                    memberSetReq.Team = Team.Trim();
                    memberSetReq.IsTeamAdmin = false;
                    // The same member record as the admin path, except that IsTeamAdmin is false
                    // and UserName is trimmed.
                    Member member = new Member
                    {
                        Uuid = Settings.UDID,
                        UserName = UserName.Trim(),
                        Device = DeviceInfo.Model,
                        Manufacturer = DeviceInfo.Manufacturer,
                        DeviceName = DeviceInfo.Name,
                        OSVersion = DeviceInfo.VersionString,
                        AppVersion = VersionTracking.CurrentVersion,
                        Region = System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName,
                        CreatedDate = "",
                        ModifiedDate = "",
                        IsUse = "Y",
                    };
                    memberSetReq.Member = member;
                    // 멤버저장
                    MemberSetRes memberSetRes = await AzureFunctionService.Instance.SetMember(teamInfo, memberSetReq, _source.Token);
                    // There is no else here, so a null SetMember response leaves
                    // Settings.IsPayTeam at its earlier value.
                    if (memberSetRes != null)
                    {
                        if (memberSetRes.Code == "00")
                        {
                            Settings.IsPayTeam = memberSetRes.IsPayTeam; 
                            TranslateExtension translateExtension2 = new TranslateExtension { Text = AppResources.PayTeamMessage };
                            // Unlike the admin path, a team that is not a pay team still shows
                            // "code, Message" from the response.
                            if (memberSetRes.IsPayTeam == true)
                                PayTeamInfo = memberSetRes.SkuId + ", " + translateExtension2.Text;
                            else
                                PayTeamInfo = memberSetRes.Code + ", " + memberSetRes.Message;
                        }
                        else
                        {
                            Settings.IsPayTeam = false;
                            TranslateExtension translateExtension26 = new TranslateExtension();
                            switch (memberSetRes.Code)
                            {
                                case "26":
                                    translateExtension26.Text = AppResources.PayTeamWarning26;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "29":
                                    translateExtension26.Text = AppResources.PayTeamWarning29;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "30":
                                    translateExtension26.Text = AppResources.PayTeamWarning30;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "32":
                                    translateExtension26.Text = AppResources.PayTeamWarning32;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text);
                                    break;
                                case "33":
                                    translateExtension26.Text = AppResources.PayTeamWarning33;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text) + Environment.NewLine + memberSetRes.Message;
                                    break;
                                case "35":
                                    translateExtension26.Text = AppResources.PayTeamWarning35;
                                    PayTeamInfo = (memberSetRes.Code + ", " + translateExtension26.Text) + Environment.NewLine + memberSetRes.Message;
                                    break;
                                default:
                                    PayTeamInfo = (memberSetRes.Code + ", " + memberSetRes.Message);
                                    break;
                            }
                        }
                    }
                }
                else if (teamUserGetRes.Code == "21")
                {
                    TranslateExtension translateExtension2 = new TranslateExtension { Text = AppResources.TeamMsg21 };
                    TeamInfoResult = $"{teamUserGetRes.Code}, {translateExtension2.Text}";
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
                else if (teamUserGetRes.Code == "26")
                {
                    TranslateExtension translateExtension2 = new TranslateExtension { Text = AppResources.TeamMsg26 };
                    TeamInfoResult = $"{teamUserGetRes.Code},{translateExtension2.Text}";
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
                else
                {
                    TranslateExtension translateExtension2 = new TranslateExtension { Text = AppResources.TeamWarning };
                    TeamInfoResult = $"{teamUserGetRes.Code},{translateExtension2.Text}";
                    IsTeamModeChecked = false;
                    Settings.IsTeamMode = false;
                    Settings.IsTeam = false;
                    Settings.IsTeamAdmin = false;
                    Settings.IsPayTeam = false;
                }
            }
        }

        /// <summary>
        /// Opens TeamManagePage as a popup bound to a new TeamManageViewModel in create mode. The
        /// popup reports back through ReturnTeamInfoNew. Controls turn back on once ShowPopupAsync
        /// returns after the popup is dismissed.
        /// </summary>
        private async Task CreateTeam()
        {
            IsControlEnable = false; IsBusy = true;
            (CreateTeamCommand as Command).ChangeCanExecute();
            // The mode string is passed to the constructor and also set on Mode.
            TeamManageViewModel teamManageViewModel = new TeamManageViewModel("CREATE");
            teamManageViewModel.Mode = "CREATE";
            // The create path sets IsEnabledTeam true, and EditTeam sets it false.
            teamManageViewModel.IsEnabledTeam = true;
            teamManageViewModel.ReturnTeamInfoNew += ViewModel_ReturnTeamInfoNew;
            TeamManagePage teamManagePage = new TeamManagePage
            {
                BindingContext = teamManageViewModel
            };
            await Navigation.ShowPopupAsync(teamManagePage);
            IsControlEnable = true; IsBusy = false;
            (CreateTeamCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// An async void event handler. It copies the returned team into the fields and Settings,
        /// forces the admin and team-mode flags, then runs Confirm. The fields and IsAdmin must be
        /// set before Confirm, because TeamInfoCheckProcess reads the properties and chooses the
        /// admin endpoint from IsAdmin.
        /// </summary>
        async void ViewModel_ReturnTeamInfoNew(TeamInfo teamInfo)
        {
            Team = teamInfo.Team;
            AccessKey = teamInfo.AccessKey;
            AdminPassword = teamInfo.AdminPassword;
            UserName = teamInfo.UserName;
            
            Settings.Team = teamInfo.Team;
            Settings.AccessKey = teamInfo.AccessKey;
            Settings.AdminPassword = teamInfo.AdminPassword;
            Settings.AdminEmail = teamInfo.AdminEmail;
            Settings.TeamUserName = teamInfo.UserName;
            Settings.IsTeam = true;
            Settings.IsTeamAdmin = true;
            Settings.IsTeamMode = true;
            // Without IsAdmin true the follow-up check would call the member endpoint and save an
            // empty admin password.
            IsAdmin = true;
            IsAdminChecked = true;
            IsTeamModeChecked = true;
            await Confirm();
        }

        /// <summary>
        /// Opens the edit popup only after the admin checkbox is set, the team, key and password
        /// fields are filled, and the server confirms the admin with code "00".
        /// </summary>
        private async Task EditTeam()
        {
            IsControlEnable = false; IsBusy = true;
            (EditTeamCommand as Command).ChangeCanExecute();
            // Tests the IsAdmin checkbox state, not Settings.IsTeamAdmin.
            if (!IsAdmin)
            {
                TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamAdminCheckbox };
                await DisplayAlert("Warning", translateExtension.Text);
                IsControlEnable = true; IsBusy = false;
                (EditTeamCommand as Command).ChangeCanExecute();
                return;
            }
            // UserName is not required here, unlike in TeamInfoCheckProcess.
            if (string.IsNullOrEmpty(Team) || string.IsNullOrEmpty(AccessKey) || string.IsNullOrEmpty(AdminPassword))
            {
                TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.TeamWarning };
                await DisplayAlert("Warning", translateExtension.Text);
                IsControlEnable = true; IsBusy = false;
                (EditTeamCommand as Command).ChangeCanExecute();
                return;
            }
            // 체크
            TeamInfo teamInfo = new TeamInfo { Team = Team, AccessKey = AccessKey, AdminPassword = AdminPassword,UserName=UserName };
            // Unlike TeamInfoCheckProcess, this sends the untrimmed field values.
            TeamAdminGetRes teamAdminGetRes = await AzureFunctionService.Instance.GetTeamAdmin(teamInfo, _source.Token);

            // The popup opens only when Code is "00" and TeamInfoAdmin is present. Codes 22 and 24
            // get localized texts. Anything else shows the raw code and message, so a null
            // response shows just ",".
            if(teamAdminGetRes?.TeamInfoAdmin== null || teamAdminGetRes.Code != "00")
            {
                if (teamAdminGetRes?.Code == "22")
                {
                    TranslateExtension translateExtension22 = new TranslateExtension { Text = AppResources.TeamMsg22 };
                    await DisplayAlert("Warning", $"{teamAdminGetRes.Code},{translateExtension22.Text}");
                }
                else if (teamAdminGetRes?.Code == "24")
                {
                    TranslateExtension translateExtension24 = new TranslateExtension { Text = AppResources.TeamMsg24 };
                    await DisplayAlert("Warning", $"{teamAdminGetRes.Code},{translateExtension24.Text}");
                }
                else
                {
                    await DisplayAlert("Warning", $"{teamAdminGetRes?.Code},{teamAdminGetRes?.Message}");
                }
                IsControlEnable = true; IsBusy = false;
                (EditTeamCommand as Command).ChangeCanExecute();
                return;
            }
            // 체크가 끝났서 EDIT화면으로             
            TeamManageViewModel teamManageViewModel = new TeamManageViewModel("EDIT");
            teamManageViewModel.Mode = "EDIT";
            // Here IsEnabledTeam is false, where the create path sets it true.
            teamManageViewModel.IsEnabledTeam = false;
            teamManageViewModel.Team = Team;
            teamManageViewModel.AccessKey = AccessKey;
            teamManageViewModel.AdminPassword = AdminPassword;
            // Both AdminPassword and OldAdminPassword get the current field value.
            teamManageViewModel.OldAdminPassword = AdminPassword;
            // AdminEmail and UserName come from the server response, not from the local fields.
            teamManageViewModel.AdminEmail = teamAdminGetRes.TeamInfoAdmin.AdminEmail;
            teamManageViewModel.UserName = teamAdminGetRes.TeamInfoAdmin.UserName;
            teamManageViewModel.IsAdmin = IsAdmin;
            teamManageViewModel.ReturnTeamInfoEdit += ViewModel_ReturnTeamInfoEdit;
            TeamManagePage teamManagePage = new TeamManagePage
            {
                BindingContext = teamManageViewModel
            };
            await Navigation.ShowPopupAsync(teamManagePage);
            IsControlEnable = true; IsBusy = false;
            (EditTeamCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Works like the create callback, but it does not set IsTeamMode or the admin flags on the
        /// view model. EditTeam only opened the popup with IsAdmin true, so the follow-up Confirm
        /// uses the admin endpoint.
        /// </summary>
        async void ViewModel_ReturnTeamInfoEdit(TeamInfo teamInfo)
        {
            Team = teamInfo.Team;
            AccessKey = teamInfo.AccessKey;
            AdminPassword = teamInfo.AdminPassword;
            UserName = teamInfo.UserName;

            Settings.Team = teamInfo.Team;
            Settings.AccessKey = teamInfo.AccessKey;
            Settings.AdminPassword = teamInfo.AdminPassword;
            Settings.AdminEmail = teamInfo.AdminEmail;
            Settings.TeamUserName = teamInfo.UserName;
            Settings.IsTeam = true;
            Settings.IsTeamAdmin = true;
            await Confirm();
        }

        /// <summary>
        /// Changes only the view model's IsAdmin. The saved admin role changes only after a check,
        /// and IsAdminChecked is not updated here.
        /// </summary>
        private void AdminCheckedChanged(object obj)
        {
            IsControlEnable = false; IsBusy = true;
            (AdminCheckedChangedCommand as Command).ChangeCanExecute();
            if ((obj as CheckBox).IsChecked)
            {
                IsAdmin = true;
            }
            else
            {
                IsAdmin = false;
            }
            IsControlEnable = true; IsBusy = false;
            (AdminCheckedChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Writes Settings.IsTeamMode straight from the checkbox without a server check, then
        /// raises IsMainRefresh. OnAppearing reads this flag to decide whether to load the admin
        /// state and start a check.
        /// </summary>
        private void TeamCheckedChanged(object obj)
        {
            IsControlEnable = false; IsBusy = true;
            (TeamCheckedChangedCommand as Command).ChangeCanExecute();
            if ((obj as CheckBox).IsChecked)
            {
                Settings.IsTeamMode = true;
            }
            else
            {
                Settings.IsTeamMode = false;
            }
            Settings.IsMainRefresh = true;
            IsControlEnable = true; IsBusy = false;
            (TeamCheckedChangedCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Writes Settings.IsTeamDataShare straight from the checkbox and raises IsMainRefresh.
        /// OnAppearing reads the same flag back into IsTeamDataShareChecked, and Clear resets it.
        /// </summary>
        private void TeamDataShareChanged(object obj)
        {
            IsControlEnable = false; IsBusy = true;
            (TeamDataShareChangedCommand as Command).ChangeCanExecute();
            if ((obj as CheckBox).IsChecked)
            {
                Settings.IsTeamDataShare = true;
            }
            else
            {
                Settings.IsTeamDataShare = false;
            }
            Settings.IsMainRefresh = true;
            IsControlEnable = true; IsBusy = false;
            (TeamDataShareChangedCommand as Command).ChangeCanExecute();
        }
    }
}
