/*
 * Groups ProductListItem rows under an ID and a display name. The constructor keeps the given
 * collection itself, so later changes to it show through ProductsList.
 */
using System.Collections.ObjectModel;

namespace BarcodeScanner.Models;

public class MainListItem
{
    public MainListItem(int id, string displayName, ObservableCollection<ProductListItem> productsList)
    {
        ID = id;
        DisplayName = displayName;
        ProductsList = productsList;
    }

    public int ID { get; set; }
    public string DisplayName { get; set; }
    public ObservableCollection<ProductListItem> ProductsList { get; set; }
}
