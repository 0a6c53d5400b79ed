/*
 * Drives the editable list of extra barcode columns. SearchResult is loaded from the
 * BarcodeDatabase singleton on construction, and again on refresh or when a popup closes. New and
 * edit open a BarcodeAddColumnsPopup whose close event triggers a reload. Delete asks for
 * confirmation, then removes the row from the list only if the database reports it deleted.
 * Drag-and-drop uses IsBeingDragged and IsBeingDraggedOver flags on the items, and a drop moves
 * the dragged item before its target and writes the whole list back. The commands are gated on
 * IsControlEnable, which each async action turns off while it runs.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeAddColumnsViewModel : ViewModelBase
    {
        public BarcodeAddColumnsViewModel()
        {
            NewColumnCommand = new Command(async () => await NewColumn(), () => IsControlEnable);
            RefreshCommand = new Command(async () => await RefreshAsync(), () => IsControlEnable);
            // CanExecute ignores the row item and reads only the shared IsControlEnable flag.
            EditTappedCommand = new Command<BarcodeAddColumnDto>(async (obj) => await EditTapped(obj), (obj) => IsControlEnable);
            DeleteTappedCommand = new Command<BarcodeAddColumnDto>(async (obj) => await DeleteTapped(obj), (obj) => IsControlEnable);
            SelectionChangedCommand = new Command<BarcodeAddColumnDto>((obj) => SelectionChanged(obj), (obj) => IsControlEnable);
            ItemDragged = new Command<BarcodeAddColumnDto>(OnItemDragged);
            ItemDraggedOver = new Command<BarcodeAddColumnDto>(OnItemDraggedOver);
            ItemDragLeave = new Command<BarcodeAddColumnDto>(OnItemDragLeave);
            ItemDropped = new Command<BarcodeAddColumnDto>((i) => OnItemDropped(i));
            // A constructor cannot await, so the first load is queued on the main thread; the
            // Reset notification lets the list redraw once instead of once per row.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var Database = await BarcodeDatabase.Instance;
                SearchResult.Clear();
                SearchResult.AddRange(await Database.GetBarcodeColumnAsync(), NotifyCollectionChangedAction.Reset);
            });
        }
        private void SelectionChanged(BarcodeAddColumnDto obj)
        {
        }

        private async Task EditTapped(BarcodeAddColumnDto obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (EditTappedCommand as Command).ChangeCanExecute();
            var popup = new BarcodeAddColumnsPopup(obj);
            // Each tap creates a new popup and subscribes that instance, so handlers do not pile
            // up on one object.
            popup.ClosedEvent += NewClosedEvent;
            // This awaits until the popup is dismissed, so the controls stay disabled for as long
            // as it is open.
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popup);

            IsControlEnable = true;
            IsBusy = false;
            (EditTappedCommand as Command).ChangeCanExecute();
        }

        private async Task DeleteTapped(BarcodeAddColumnDto obj)
        {
            IsControlEnable = false;
            // ChangeCanExecute is raised on both edit and delete because both row buttons depend
            // on the same flag.
            IsBusy = true;
            (EditTappedCommand as Command).ChangeCanExecute();
            (DeleteTappedCommand as Command).ChangeCanExecute();
            var DeleteQuestion = new TranslateExtension();
            DeleteQuestion.Text = AppResources.DeleteQuestion;
            var answer = await Application.Current.MainPage.DisplayAlert("Delete", DeleteQuestion.Text, "OK", "CANCEL");
            if (answer)
            {
                // The row is deleted by obj.ID, and the count of removed rows decides whether the
                // list changes; a count of zero leaves the row shown.
                var deletedCount = await ((await BarcodeDatabase.Instance).DeleteAsync<BarcodeAddColumnModel>(obj.ID));
                if (deletedCount > 0)
                {
                    SearchResult.Remove(obj);
                }
            }
            IsControlEnable = true;
            IsBusy = false;
            (EditTappedCommand as Command).ChangeCanExecute();
            (DeleteTappedCommand as Command).ChangeCanExecute();
        }
        #region Private Methods
        private async Task RefreshAsync()
        {
            IsControlEnable = false;
            IsBusy = true;
            IsRefreshing = true;//top pull down refresh animation true
            (RefreshCommand as Command).ChangeCanExecute();
            var Database = await BarcodeDatabase.Instance;
            SearchResult.Clear();
            // Clear then AddRange with Add replaces the whole list with the current database
            // contents.
            SearchResult.AddRange(await Database.GetBarcodeColumnAsync(), NotifyCollectionChangedAction.Add);
            IsControlEnable = true;
            IsBusy = false;//progress animation false
            IsRefreshing = false;//top pull down refresh animation false

            (RefreshCommand as Command).ChangeCanExecute();
        }

        private async Task NewColumn()
        {
            IsControlEnable = false;
            IsBusy = true;
            (NewColumnCommand as Command).ChangeCanExecute();
            var popup = new BarcodeAddColumnsPopup();
            popup.ClosedEvent += NewClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popup);

            IsControlEnable = true;
            IsBusy = false;
            (NewColumnCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// The passed item is not used; the list is always reloaded from the database, whether or
        /// not the popup saved anything.
        /// </summary>
        private void NewClosedEvent(BarcodeAddColumnDto obj)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var Database = await BarcodeDatabase.Instance;
                SearchResult.Clear();
                SearchResult.AddRange(await Database.GetBarcodeColumnAsync(), NotifyCollectionChangedAction.Add);
            });
        }
        private void OnItemDragged(BarcodeAddColumnDto item)
        {
            // Only the item that is reference-equal to the dragged one gets IsBeingDragged set;
            // all the others are cleared.
            SearchResult.ForEach(i => i.IsBeingDragged = (item == i));
        }

        private void OnItemDraggedOver(BarcodeAddColumnDto item)
        {
            var itemBeingDragged = SearchResult.FirstOrDefault(i => i.IsBeingDragged);

            // The drop target is highlighted only when it is not the dragged item itself.
            SearchResult.ForEach(i => i.IsBeingDraggedOver = (item == i) && (item != itemBeingDragged));
        }

        private void OnItemDragLeave(BarcodeAddColumnDto item)
        {
            SearchResult.ForEach(i => i.IsBeingDraggedOver = false);
        }

        private async void OnItemDropped(BarcodeAddColumnDto item)
        {
            // First throws if no item is flagged, so a drop depends on an earlier ItemDragged call
            // having marked the source.
            var itemBeingDragged = SearchResult.First(i => i.IsBeingDragged);
            var itemBeingDraggedOver = item;

            if (itemBeingDragged == null || itemBeingDraggedOver == null || itemBeingDragged == itemBeingDraggedOver)
            {
                return;
            }

            // The item is removed before IndexOf so the index is the target's position after
            // removal. With A,B,C,D, dropping A on C gives B,A,C,D, and dropping D on B gives
            // A,D,B,C; the dragged item always lands just before the target.
            SearchResult.Remove(itemBeingDragged);

            var index = SearchResult.IndexOf(itemBeingDraggedOver);
            SearchResult.Insert(index, itemBeingDragged);

            // The flags are cleared before the full list, in its new order, is passed to
            // UpdateBarcodeAddColumnModel.
            itemBeingDragged.IsBeingDragged = false;
            itemBeingDraggedOver.IsBeingDraggedOver = false;
            (await BarcodeDatabase.Instance).UpdateBarcodeAddColumnModel(SearchResult.ToList());
        }
        #endregion
        #region Public Properties
        private BarcodeAddColumnDto _selectedItem;
        public BarcodeAddColumnDto SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }
        private bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Every handler changes this one collection in place rather than assigning a new one, so
        /// the bound view keeps the same instance.
        /// </summary>
        private ObservableRangeCollection<BarcodeAddColumnDto> _searchResult = new ObservableRangeCollection<BarcodeAddColumnDto>();
        public ObservableRangeCollection<BarcodeAddColumnDto> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }
        public ICommand RefreshCommand { get; }
        public ICommand NewColumnCommand { get; }
        public ICommand EditTappedCommand { get; }
        public ICommand DeleteTappedCommand { get; }
        public ICommand SelectionChangedCommand { get; }
        public ICommand ItemDragged { get; }
        public ICommand ItemDraggedOver { get; }
        public ICommand ItemDragLeave { get; }
        public ICommand ItemDropped { get; }
        #endregion
    }
}
