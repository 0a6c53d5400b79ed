/*
 * Edits one scanned product line in a popup. The constructor fills the fixed fields from the list
 * item whose ID matches itemIndex, then on the main thread adds one grid row per extra column
 * (text, numeric or date entry), prefilled from the item's AddInfo JSON. On OK, the entries are
 * read back by grid row in the same column order and serialized to JSON keyed by column ID. The
 * line is then saved, the item is replaced in the caller's list, and the barcode master record is
 * inserted or updated. Cancel and OK both reselect the item in the passed CollectionView and raise
 * EditItemClosedEvent before dismissing.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Converts;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Triggers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditItemPage : Popup
    {
        /// <summary>
        /// Assigned asynchronously from the shared BarcodeDatabase instance once the constructor
        /// has queued its work, and later used to load column definitions and to save edits.
        /// </summary>
        private BarcodeDatabase database;
        /// <summary>
        /// Raised by Cancel and by both outcomes of OK, just before the popup is dismissed.
        /// </summary>
        public Action EditItemClosedEvent;
        /// <summary>
        /// The caller's own collection; OK replaces one element in place so anything bound to it
        /// shows the edit.
        /// </summary>
        private ObservableRangeCollection<ProductListItem> _listItemToEdit;
        private int _mainIndex;
        /// <summary>
        /// Holds an item ID, not a position: the constructor matches it against ProductListItem.ID.
        /// </summary>
        private int _itemIndex;
        private ProductListItem _productListItem;
        /// <summary>
        /// Position in _listItemToEdit of the item whose ID equals itemIndex; stays 0 if no item
        /// matches.
        /// </summary>
        private int _rowNum;
        public CollectionView _collectionView;
        /// <summary>
        /// Column definitions in load order; that order decides which grid row each extra entry
        /// occupies, and Okay_Clicked walks the same list to find them again.
        /// </summary>
        private IList<BarcodeAddColumnDto> _lstBarcodeAddColumnDto = new List<BarcodeAddColumnDto>();
        /// <summary>
        /// itemIndex must be the ID of an item in listItemToEdit, because the fixed fields are read
        /// straight from the item found by that ID.
        /// </summary>
        public EditItemPage(ObservableRangeCollection<ProductListItem> listItemToEdit, int mainIndex, int itemIndex, CollectionView collectionView)
        {
            InitializeComponent();

            // The database handle is fetched in queued main-thread work, so it is not yet set
            // while the rest of the constructor runs.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });

            // iOS and Android both get the large popup size; other platforms keep whatever size
            // the XAML gives.
            if (Device.RuntimePlatform == Device.iOS)
            {
                EditItemView.Size = PopupSize.Large;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                EditItemView.Size = PopupSize.Large;
            }

            _collectionView = collectionView;
            _listItemToEdit = listItemToEdit;
            _mainIndex = mainIndex;
            _itemIndex = itemIndex;
            _productListItem = _listItemToEdit.FirstOrDefault(i => i.ID == itemIndex);

            barocde.Text = _productListItem.Barcode;
            barcodeName.Text = _productListItem.BarcodeName ?? "";
            Location.Text = _productListItem.Location ?? "";
            ExpiryDate.Text = _productListItem.ExpiryDate;
            Comment.Text = _productListItem.Comment ?? "";
            InstructQty.Text = _productListItem.InstructQty.ToString();

            // Remembers the item's list position so OK can replace that exact element.
            for (int i = 0; i < _listItemToEdit.Count; i++)
            {
                if (_listItemToEdit[i].ID == itemIndex)
                {
                    _rowNum = i;
                    break;
                }
            }

            // Null AddInfo becomes an empty string so deserialization below gets a string;
            // Json.NET then returns null, which each column type checks before reading saved
            // values. This also changes the caller's item.
            if (_productListItem.AddInfo == null)
            {
                _productListItem.AddInfo = "";
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _lstBarcodeAddColumnDto = await database.GetBarcodeColumnAsync();

                //Extra Add Info
                Dictionary<int, string> deserializedAddInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(_productListItem.AddInfo);

                // Extra columns start at grid row 6, one row each; for example the third column
                // lands in row 8. Okay_Clicked starts at the same row.
                int lastRow = 6;

                foreach (var column in _lstBarcodeAddColumnDto)
                {
                    // Each column adds a fixed 45-unit row, with its name label in grid column 0
                    // and its input in grid column 1.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });

                    grid.Children.Add(
                        new Label
                        {
                            Text = column.ColumnName,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.End
                        },
                        0,
                        lastRow);

                    // Types are compared exactly; a column of any other type gets a label but no
                    // input, so Okay_Clicked finds nothing in its row and leaves it out of
                    // AddInfo.
                    if (column.ColumnType == "TEXT")
                    {
                        var entryText = new Entry
                        {
                            ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                            IsTextPredictionEnabled = false
                        };

                        // Saved values are keyed by column ID; a column with no saved key starts
                        // blank.
                        if(deserializedAddInfo != null)
                        {
                            if (deserializedAddInfo.ContainsKey(column.ID))
                            {
                                entryText.Text = deserializedAddInfo[column.ID];
                            }
                        }                

                        grid.Children.Add(entryText, 1, lastRow);
                    }
                    else if (column.ColumnType == "NUMERIC")
                    {
                        var entryNumeric = new ExtendedEntryNumber
                        {
                            Keyboard = Keyboard.Numeric,
                            ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                            IsTextPredictionEnabled = false
                        };

                        if (deserializedAddInfo != null)
                        {
                            if (deserializedAddInfo.ContainsKey(column.ID))
                            {
                                entryNumeric.Text = deserializedAddInfo[column.ID];
                            }
                        }

                        // Applies the same digit filter as the instruction quantity field.
                        entryNumeric.TextChanged += EntryNumeric_TextChanged;


                        grid.Children.Add(entryNumeric, 1, lastRow);
                    }
                    else if (column.ColumnType == "DATE")
                    {
                        // Dates are typed on the numeric keyboard; the mask below supplies the
                        // dashes.
                        var entryDate = new ExtendedEntryNumber
                        {
                            Keyboard = Keyboard.Numeric,
                            Placeholder = "yyyy-mm-dd",
                            VerticalTextAlignment = TextAlignment.Center,
                            ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                            IsTextPredictionEnabled = false
                        };

                        if (deserializedAddInfo != null)
                        {
                            if (deserializedAddInfo.ContainsKey(column.ID))
                            {
                                entryDate.Text = deserializedAddInfo[column.ID];
                            }
                        }

                        // Each X in the mask is a slot for a typed character, so eight digits fill
                        // the XXXX-XX-XX pattern with the dashes in place.
                        var mask = new MaskedBehavior();
                        mask.Mask = "XXXX-XX-XX";
                        mask.UnMaskedCharacter = 'X';


                        entryDate.Behaviors.Add(mask);

                        // DateValidationTriggerAction runs on every text change of this date
                        // entry.
                        var dateEventTrigger = new EventTrigger();
                        dateEventTrigger.Event = "TextChanged";
                        dateEventTrigger.Actions.Add(new DateValidationTriggerAction());
                        entryDate.Triggers.Add(dateEventTrigger);

                        grid.Children.Add(entryDate, 1, lastRow);
                    }
                    // Advances once per column whatever its type, keeping row numbers aligned with
                    // column order.
                    lastRow += 1;
                }

            });



        }
        /// <summary>
        /// When Settings.DecimalPoint is off, a change that leaves any non-digit loses its last
        /// character, so typing "12." gives "12". Setting Text raises TextChanged again, and that
        /// pass keeps the all-digit text. With DecimalPoint on, nothing is filtered.
        /// </summary>
        private void EntryNumeric_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Settings.DecimalPoint && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                var result = e.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers
                ((Entry)sender).Text = result ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1); //If not, remove the last character
            }
        }
        /// <summary>
        /// Leaves the item and database unchanged and only restores scroll position and selection
        /// on the original item.
        /// </summary>
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            _collectionView.ScrollTo(_productListItem, -1, ScrollToPosition.MakeVisible, false);
            _collectionView.SelectedItem = _productListItem;

            EditItemClosedEvent?.Invoke();

            Dismiss(false);
        }

        private async void Okay_Clicked(object sender, EventArgs e)
        {
            // Barcode is the only field that must be filled before saving.
            if (string.IsNullOrEmpty(barocde.Text))
            {
                await Application.Current.MainPage.DisplayAlert("Barcode", "Please Input Barcode", "OK");

                return;
            }

            int lastRow = 6;

            Dictionary<int, string> dynamicAddInfo = new Dictionary<int, string>();

            foreach (var column in _lstBarcodeAddColumnDto)
            {
                // Finds the input placed in grid column 1 of the current row; rows without one are
                // skipped.
                var child = grid.Children.Where(c => Grid.GetRow(c) == lastRow && Grid.GetColumn(c) == 1).ElementAtOrDefault(0);

                if(child != null)
                {
                    dynamicAddInfo.Add(column.ID, ((Entry)child).Text);
                }


                lastRow += 1;
            }

            // Json.NET writes the integer keys as JSON property names, producing an object such as
            // {"3":"abc"}.
            string jsonString = JsonConvert.SerializeObject(dynamicAddInfo);

            double qty = 0;

            qty = StringToDouble.Instance.ConvertToDouble(InstructQty.Text);


            // Fields the popup does not show are copied from the original item; ModifyDate uses
            // local time to the millisecond and IsChange is set to "Y".
            BarcodeItemsModel model = new BarcodeItemsModel
            {
                ID = _productListItem.ID,
                HeaderID = _productListItem.HeaderID,
                Barcode = barocde.Text.Trim(),
                BarcodeName = barcodeName.Text.Trim(),
                OrderQty = _productListItem.OrderQty,
                ScanDate = _productListItem.ScanDate,
                Location = Location.Text.Trim(),
                ExpiryDate = ExpiryDate.Text,
                Comment = Comment.Text.Trim(),
                InstructQty = qty,
                ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                AddInfo = jsonString,
                Team = _productListItem.Team,
                ServerHeaderID = _productListItem.ServerHeaderID,
                ServerLineID = _productListItem.ServerLineID,
                Guid = _productListItem.Guid,
                IsUse = _productListItem.IsUse,
                IsChange = "Y"
            };

            // A result above zero counts as a successful update; otherwise the popup falls through
            // to the else branch.
            var result = await database.UpdateAsync(model);

            if (result > 0)
            {
                DateTime scanDate;
                string shortDate = string.Empty;

                // ScanDate must match "yyyy-MM-dd HH:mm:ss" exactly; a value ending in "14:05:09"
                // gives a short value of "14:05:09", and any other format leaves it empty.
                if (DateTime.TryParseExact(model.ScanDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out scanDate))
                {
                    shortDate = scanDate.ToString("HH:mm:ss");
                }
                else
                {
                    shortDate = string.Empty;
                }

                // A new object is built and assigned by index so the observable collection reports
                // a replacement and the bound view redraws the row.
                ProductListItem product = new ProductListItem()
                {
                    ID = model.ID,
                    HeaderID = model.HeaderID,
                    Barcode = model.Barcode,
                    BarcodeName = model.BarcodeName,
                    OrderQty = model.OrderQty,
                    Location = model.Location,
                    ExpiryDate = model.ExpiryDate,
                    Comment = model.Comment,
                    InstructQty = model.InstructQty,
                    ModifyDate = model.ModifyDate,
                    ScanDate = model.ScanDate,
                    ScanDateShort = shortDate,
                    AddInfo = jsonString,
                    Team = model.Team,
                    ServerHeaderID = model.ServerHeaderID,
                    ServerLineID = model.ServerLineID,
                    Guid = model.Guid,
                    IsUse = model.IsUse
                };

                _listItemToEdit[_rowNum] = product;

                _collectionView.ScrollTo(product, -1, ScrollToPosition.MakeVisible, false);
                _collectionView.SelectedItem = product;

                // Keeps the barcode master record in step with the edit: a new record gets empty
                // category and comment, while an existing one keeps its category, comment,
                // alternate barcode and quantity but takes the edited name, location and AddInfo.
                var loBarcodeModel = await database.GetBarcodeAsync(model.Barcode);

                if (loBarcodeModel == null)
                {
                    await database.InsertAsync(new BarcodeModel
                    {
                        Barcode = model.Barcode,
                        BarcodeName = model.BarcodeName,
                        Category = "",
                        Location = model.Location,
                        Comment = "",
                        AddInfo = model.AddInfo,
                        AlterBarcode = "",
                        AlterQty = 0
                    });
                }
                else
                {

                    await database.UpdateAsync(new BarcodeModel
                    {
                        ID = loBarcodeModel.ID,
                        Barcode = loBarcodeModel.Barcode,
                        BarcodeName = model.BarcodeName,
                        Category = loBarcodeModel.Category,
                        Location = model.Location,
                        Comment = loBarcodeModel.Comment,
                        AddInfo = model.AddInfo,
                        AlterBarcode = loBarcodeModel.AlterBarcode,
                        AlterQty = loBarcodeModel.AlterQty
                    });
                }

                EditItemClosedEvent?.Invoke();
            }
            else
            {
                // The update changed no rows, so the original item is reselected unchanged.
                _collectionView.ScrollTo(_productListItem, -1, ScrollToPosition.MakeVisible, false);
                _collectionView.SelectedItem = _productListItem;
                EditItemClosedEvent?.Invoke();
            }

            // Both OK outcomes close with true, unlike Cancel, which closes with false.
            Dismiss(true);
        }

        /// <summary>
        /// Same digit-only filter for the instruction quantity entry, applied only while
        /// Settings.DecimalPoint is off.
        /// </summary>
        private void InstructQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Settings.DecimalPoint && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                var result = e.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers
                ((Entry)sender).Text = result ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1); //If not, remove the last character
            }
        }
    }
}
