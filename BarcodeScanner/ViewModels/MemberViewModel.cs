/*
 * Backs a team-member screen: it loads the current team's members and subscription details from
 * the backend service, and lets the user grant, revoke or delete the selected members or sort the
 * grid by a column. Each service-backed action disables the controls, sets the busy flag, sends
 * one request for the whole selection, then reloads through Search so the grid shows server state.
 * The four service-backed commands share IsControlEnable as their can-execute condition, and every
 * service call uses the token from one shared source. OnAppearing starts the load.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.ViewModels
{
    public class MemberViewModel : ViewModelBase
    {
        /// <summary>
        /// Its token is handed to every service call below, so one source covers all requests this
        /// view model makes.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// Resolved from the application's current main page on every read, so it follows whichever
        /// page is main at that moment.
        /// </summary>
        private INavigation Navigation
        {
            get
            {
                return Application.Current.MainPage.Navigation;
            }
        }

        public ICommand SearchCommand { get; private set; }
        public ICommand MultiDeleteCommand { get; private set; }
        public ICommand GrantCommand { get; private set; }
        public ICommand RevokeCommand { get; private set; }
        public ICommand SortedCommand { get; private set; }

        /// <summary>
        /// Sorting and searching refill this instance with Clear and AddRange rather than assigning
        /// a new collection, so bindings keep the same object.
        /// </summary>
        private ObservableRangeCollection<Member> _members = new ObservableRangeCollection<Member>();
        public ObservableRangeCollection<Member> Members
        {
            get { return _members; }
            set { SetProperty(ref _members, value); }
        }
        private List<Member> _innerList = new List<Member>();
        /// <summary>
        /// Holds selected grid items as plain objects; Grant, Revoke and MultiDelete cast each back
        /// with "as", so any non-Member entry would go into the request as null.
        /// </summary>
        private ObservableRangeCollection<object> _selectedMembers = new ObservableRangeCollection<object>();
        public ObservableRangeCollection<object> SelectedMembers
        {
            get { return _selectedMembers; }
            set { SetProperty(ref _selectedMembers, value); }
        }

        private TeamInfo _teamInfo;
        public TeamInfo TeamInfo
        {
            get { return _teamInfo; }
            set { SetProperty(ref _teamInfo, value); }
        }

        private string _skuId;
        public string SkuId
        {
            get { return _skuId; }
            set { SetProperty(ref _skuId, value); }
        }
        private string _subscriptionState;
        public string SubscriptionState
        {
            get { return _subscriptionState; }
            set { SetProperty(ref _subscriptionState, value); }
        }
        private string _subExpirationDate;
        public string SubExpirationDate
        {
            get { return _subExpirationDate; }
            set { SetProperty(ref _subExpirationDate, value); }
        }
        /// <summary>
        /// Falls back to 0 when the admin response carries no team admin info.
        /// </summary>
        private int _memberMaxConnection;
        public int MemberMaxConnection
        {
            get { return _memberMaxConnection; }
            set { SetProperty(ref _memberMaxConnection, value); }
        }
        private bool _isPayTeam;
        public bool IsPayTeam
        {
            get { return _isPayTeam; }
            set { SetProperty(ref _isPayTeam, value); }
        }
        /// <summary>
        /// Number of loaded members whose IsUse is "Y", recomputed on each Search.
        /// </summary>
        private int _memberUseCount;
        public int MemberUseCount
        {
            get { return _memberUseCount; }
            set { SetProperty(ref _memberUseCount, value); }
        }

        /// <summary>
        /// IsControlEnable is read only when ChangeCanExecute is raised, so each action raises it
        /// after toggling the flag to refresh its bound button. SortedCommand has no such condition
        /// and can run at any time.
        /// </summary>
        public MemberViewModel()
        {
            SearchCommand = new Command(async () => await Search(), () => IsControlEnable);
            MultiDeleteCommand = new Command(async () => await MultiDelete(), () => IsControlEnable);
            GrantCommand = new Command(async () => await Grant(), () => IsControlEnable);
            RevokeCommand = new Command(async () => await Revoke(), () => IsControlEnable);

            SortedCommand = new Command<DataGridHeader>(Sorted);
        }
        private void Sorted(DataGridHeader e)
        {
            if (!e.SortingEnabled)
            {
                return;
            }

            // Toggles the header's order: None or Ascendant becomes Descendant, and Descendant
            // becomes Ascendant, so the first click on an unsorted column sorts descending.
            e.SortFlag = e.SortFlag == SortingOrder.None || e.SortFlag == SortingOrder.Ascendant ? SortingOrder.Descendant : SortingOrder.Ascendant;

            // SortList takes the list by ref, so the sort runs on a copy and the result then
            // replaces the observable collection's contents.
            List<Member> _sortedMembers = Members.ToList();
            SortData.SortList<Member>(ref _sortedMembers, e.SortFlag, e.FieldName);

            Members.Clear();
            Members.AddRange(_sortedMembers);

            _sortedMembers.Clear();
        }

        /// <summary>
        /// Sends every selected member in one request with status "ENABLE". Unlike MultiDelete
        /// there is no empty-selection check, so an empty Members list can be sent.
        /// </summary>
        private async Task Grant()
        {
            IsControlEnable = false;
            IsBusy = true;
            (GrantCommand as Command).ChangeCanExecute();

            List<Member> _targetMembers = new List<Member>();
            foreach (var i in SelectedMembers)
            {
                _targetMembers.Add(i as Member);
            }

            MembersPutReq memberPutReq = new MembersPutReq
            {
                Status = "ENABLE",
                Members = _targetMembers,
            };

            await AzureFunctionService.Instance.PutMembers(memberPutReq, _source.Token);
            // Search raises ChangeCanExecute only for SearchCommand, so the call after the flags
            // are reset is what refreshes this button.
            await Search();

            IsControlEnable = true;
            IsBusy = false;
            (GrantCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Same flow as Grant, with status "DISABLE".
        /// </summary>
        private async Task Revoke()
        {
            IsControlEnable = false;
            IsBusy = true;
            (RevokeCommand as Command).ChangeCanExecute();

            List<Member> _targetMembers = new List<Member>();
            foreach (var i in SelectedMembers)
            {
                _targetMembers.Add(i as Member);
            }

            MembersPutReq memberPutReq = new MembersPutReq
            {
                Status = "DISABLE",
                Members = _targetMembers,
            };

            await AzureFunctionService.Instance.PutMembers(memberPutReq, _source.Token);
            await Search();

            IsControlEnable = true;
            IsBusy = false;
            (RevokeCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Clears selection, rows and the use count first; if the member response is null or its
        /// Code is not "00" the grid stays empty. The team admin request runs either way, and the
        /// subscription fields change only when it succeeds, otherwise keeping their previous
        /// values.
        /// </summary>
        private async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            SelectedMembers.Clear();
            Members.Clear();
            MemberUseCount = 0;

            MembersGetReq membersGetReq = new MembersGetReq
            {
                Team = Settings.Team,
            };

            MembersGetRes membersGetRes = await AzureFunctionService.Instance.GetMembers(membersGetReq, _source.Token);
            if (membersGetRes != null && membersGetRes.Code == "00")
            {
                // Reset raises one collection notification for the whole batch rather than one per
                // added member.
                Members.AddRange(membersGetRes.Members, NotifyCollectionChangedAction.Reset);

                // For example, IsUse values Y, Y, N, Y, N give 3.
                MemberUseCount = Members.Where(i => i.IsUse == "Y").Count();
            }

            TeamAdminGetRes teamAdminGetRes = await AzureFunctionService.Instance.GetTeamAdmin2(TeamInfo, _source.Token);
            if (teamAdminGetRes != null && teamAdminGetRes.Code == "00")
            {
                SkuId = teamAdminGetRes.TeamInfoAdmin?.SkuId;
                SubscriptionState = teamAdminGetRes.TeamInfoAdmin?.SubscriptionState;
                SubExpirationDate = teamAdminGetRes.TeamInfoAdmin?.SubExpirationDate;
                MemberMaxConnection = teamAdminGetRes.TeamInfoAdmin?.MemberMaxConnection ?? 0;
                IsPayTeam = teamAdminGetRes.IsPayTeam;
            }

            IsControlEnable = true;
            IsBusy = false;
            (SearchCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Returns before touching the busy state when nothing is selected, so no request is made.
        /// </summary>
        private async Task MultiDelete()
        {
            if (SelectedMembers.Count == 0)
            {
                return;
            }

            IsControlEnable = false;
            IsBusy = true;
            (MultiDeleteCommand as Command).ChangeCanExecute();

            List<Member> _delMembers = new List<Member>();
            foreach (var i in SelectedMembers)
            {
                _delMembers.Add(i as Member);
            }

            MembersDelReq memberDelReq = new MembersDelReq
            {
                Members = _delMembers,
            };

            // The response is not inspected; Search reloads the list whether or not the delete
            // succeeded.
            await AzureFunctionService.Instance.DelMembers(memberDelReq, _source.Token);
            await Search();

            IsControlEnable = true;
            IsBusy = false;
            (MultiDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Queues Search on the main thread, so the collection and property changes it raises occur
        /// there; each call starts a fresh load.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () => await Search());
        }
    }
}
