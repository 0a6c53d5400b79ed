using System.Collections.Generic;
using Xamarin.Forms;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Models;
using System.Linq;
using BarcodeScanner.Services;
using Acr.UserDialogs;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        /// <summary>
        /// Unchecks every item in the list view and rebinds it sorted by ID, but only when at least
        /// one item is checked.
        /// </summary>
        public void AutoSelect()
        {
            var filteredList = ItemsListView.ItemsSource as List<ProductListItem>;
            if (filteredList.Any(x => x.IsChecked == true))
            {
                // Select clears IsChecked on the existing item objects, then a new ordered list is
                // assigned to ItemsSource.
                ItemsListView.ItemsSource = filteredList.Select(c => { c.IsChecked = false; return c; }).ToList().OrderBy(a => a.ID).ToList();
            }
        }
    }
}
