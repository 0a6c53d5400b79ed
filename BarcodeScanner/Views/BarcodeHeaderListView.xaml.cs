/*
 * Lists barcode headers and lets the user delete one. The constructor gives the view model, which
 * the XAML sets as the binding context, the page's navigation and collection view. Tapping delete
 * looks up the tapped item, asks for confirmation and removes its child item rows. It then updates
 * the header and drops it from the list. For shared team data it also sends a remote delete
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;

using BarcodeScanner.Resources;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Helpers;
using BarcodeScanner.Services;
using BarcodeScanner.Data;
using BarcodeScanner.ViewModels;
using System.Net.Http;

namespace BarcodeScanner.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BarcodeHeaderListView : ContentPage
	{
		/// <summary>
		/// Its token is passed to the remote delete request.
		/// </summary>
		CancellationTokenSource _source = new CancellationTokenSource();

		public BarcodeHeaderListView ()
		{
			// The casts after this assume the binding context is a BarcodeHeaderListViewModel;
			// otherwise they throw NullReferenceException.
			InitializeComponent ();
			(BindingContext as BarcodeHeaderListViewModel).Navigation = Navigation;
			(BindingContext as BarcodeHeaderListViewModel)._collectionView = collection;
		}

		protected async override void OnAppearing()
        {
			base.OnAppearing();

			// Both flags must be true; for example, team "A" gives the title "A Team".
			if (Settings.IsTeamMode && Settings.IsTeam)
            {
				Title = string.Format("{0} {1}", Settings.Team, "Team");
			}
			else
            {
				Title = AppResources.BarcodeScanner;
			}
        }

		private async void Delete_Tapped(object sender, EventArgs e)
		{
			System.Console.WriteLine("Delete : " + (e as TappedEventArgs).Parameter?.ToString());

			// The tap parameter must be an int ID, or the cast throws; an ID with no match yields
			// null.
			BarcodeHeaderModel selectedItem = (BindingContext as BarcodeHeaderListViewModel).SearchResult.FirstOrDefault(i => i.ID == (int)(e as TappedEventArgs).Parameter);
			collection.SelectedItem = selectedItem;

            var database = await BarcodeDatabase.Instance;

			// A null item or an ID of zero or less skips the dialog and counts as cancelled.
			bool answer = (selectedItem != null && selectedItem.ID > 0) ? await DisplayAlert("Delete", string.Format("{0}\n{1}", AppResources.DeleteQuestion, selectedItem.DisplayName), "OK", "CANCEL") : false;
			if (answer)
			{
                // 하위자료를 먼저 삭제한다
                await database.ExecuteDeleteSubTableAsync<BarcodeItemsModel>(selectedItem.ID);

                // 헤더를 삭제하는 대신에 집계 데이터를 업데이트하여 조회에서 제외하도록한다
                if (await database.UpdateBarcodeHeaderAsync(selectedItem.ID) > 0)
                {
                    (BindingContext as BarcodeHeaderListViewModel).SearchResult.Remove(selectedItem);
                }

				// This check does not depend on the local header update succeeding.
				if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare && Settings.Team == selectedItem.Team && selectedItem.ServerHeaderID > 0)
				{
					BarcodeHeaderDelReq request = new BarcodeHeaderDelReq()
					{
						BarcodeHeader = selectedItem
					};
					await AzureFunctionService.Instance.DelBarcodeHeader(request, _source.Token);
				}
			}
		}
	}
}
