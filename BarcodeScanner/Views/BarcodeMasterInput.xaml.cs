/*
 * A popup form that creates a new barcode record or edits an existing one. It has fixed fields
 * declared in XAML, plus extra rows built at runtime from the column definitions the database
 * returns. Both constructors fill the fixed entries, then on the main thread load the column list
 * and append one label and one input per column, starting at grid row 7. Okay_Clicked walks the
 * same list from row 7, reads each input, stores the values as JSON keyed by column ID, and
 * inserts or updates depending on whether the trimmed barcode already exists. It then raises
 * NewClosedEvent or EditClosedEvent and dismisses the popup.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Triggers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeMasterInput : Popup
    {
        /// <summary>
        /// Assigned from BarcodeDatabase.Instance in each constructor's deferred load, and again in
        /// Okay_Clicked before it is used.
        /// </summary>
        BarcodeDatabase database;

        /// <summary>
        /// Invoked after an insert, with the saved model whose ID has been set from the InsertAsync
        /// result.
        /// </summary>
        public Action<BarcodeModel> NewClosedEvent;

        /// <summary>
        /// Invoked after an update, with a new model object carrying the stored record's ID and
        /// barcode rather than the one passed to the edit constructor.
        /// </summary>
        public Action<BarcodeModel> EditClosedEvent;

        /// <summary>
        /// Set only by the edit constructor; Okay_Clicked chooses insert or update by looking up
        /// the typed barcode, not by this field.
        /// </summary>
        BarcodeModel _barcodeModel;

        /// <summary>
        /// Starts empty and is replaced when the deferred load finishes. Okay_Clicked maps the row
        /// at index 7+i back to element i, so this order must match the layout order.
        /// </summary>
        IList<BarcodeAddColumnDto> _lstBarcodeAddColumnDto = new List<BarcodeAddColumnDto>();
        /// <summary>
        /// Constructor for a new record: blanks every fixed entry and lays out empty inputs for the
        /// extra columns.
        /// </summary>
        public BarcodeMasterInput()
        {
            InitializeComponent();

            // Both branches set Large; on any other platform the popup keeps the size set in XAML.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _view.Size = PopupSize.Large;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                _view.Size = PopupSize.Large;
            }

            // Blanked so the Trim calls in Okay_Clicked have a string to work on.
            barocde.Text = "";
            barcodeName.Text = "";
            category.Text = "";
            location.Text = "";
            Comment.Text = "";
            AlterBarcode.Text = "";
            AlterQty.Text = "";

            // The database calls are awaited and the grid is then changed, so the work runs on the
            // main thread after the constructor has returned.
            MainThread.BeginInvokeOnMainThread(async () => {

                database = await BarcodeDatabase.Instance;
                _lstBarcodeAddColumnDto = await database.GetBarcodeColumnAsync();

                // Rows 0 to 6 hold the fixed XAML fields; the extra rows start at 7, which must
                // equal the start row in Okay_Clicked.
                int lastRow = 7;

                foreach(var column in _lstBarcodeAddColumnDto)
                {
                    // Each extra column gets a 45-unit row, with its name in grid column 0 and its
                    // input in grid column 1.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });


                    grid.Children.Add(new Label() { Text = column.ColumnName, VerticalTextAlignment=TextAlignment.Center, HorizontalTextAlignment=TextAlignment.End }, 0, lastRow);

                    // ColumnType is compared exactly. Any other value gives a label with no input,
                    // and Okay_Clicked then finds nothing in column 1 and stores nothing for that
                    // column.
                    if (column.ColumnType =="TEXT")
                    {
                        var entryText = new Entry() {ClearButtonVisibility=ClearButtonVisibility.WhileEditing, IsTextPredictionEnabled=false };

                        grid.Children.Add(entryText, 1, lastRow);
                    }
                    else if (column.ColumnType == "NUMERIC")
                    {
                        // The handlers filter keystrokes while typing and put "0" back if the
                        // field is left empty.
                        var entryNumeric = new Controls.ExtendedEntryNumber() { Keyboard = Keyboard.Numeric, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, IsTextPredictionEnabled = false };

                        entryNumeric.TextChanged += EntryNumeric_TextChanged;
                        entryNumeric.Unfocused += EntryNumeric_Unfocused;
                        grid.Children.Add(entryNumeric, 1, lastRow);
                    }
                    else if (column.ColumnType == "DATE")
                    {
                        var entryDate = new Controls.ExtendedEntryNumber() { Keyboard = Keyboard.Numeric, Placeholder="yyyy-mm-dd", VerticalTextAlignment=TextAlignment.Center, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, IsTextPredictionEnabled = false };

                        // X marks each position the user fills, so typing 12345678 shows as
                        // 1234-56-78.
                        MaskedBehavior dateMaskBehavior = new MaskedBehavior();
                        dateMaskBehavior.Mask = "XXXX-XX-XX";
                        dateMaskBehavior.UnMaskedCharacter = 'X';
                        entryDate.Behaviors.Add(dateMaskBehavior);

                        // Runs DateValidationTriggerAction on every TextChanged of this entry.
                        EventTrigger dateEventTrigger = new EventTrigger();
                        dateEventTrigger.Event = "TextChanged";
                        dateEventTrigger.Actions.Add(new DateValidationTriggerAction());
                        entryDate.Triggers.Add(dateEventTrigger);

                        grid.Children.Add(entryDate, 1, lastRow);
                    }


                    lastRow++;
                }

            });
        }

        /// <summary>
        /// Constructor for editing: copies the model into the fixed entries, turning null strings
        /// into empty text, then rebuilds the extra rows with their stored values.
        /// </summary>
        public BarcodeMasterInput(BarcodeModel barcodeModel)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                _view.Size = PopupSize.Large;

            }
            else if (Device.RuntimePlatform == Device.Android)
            {

                _view.Size = PopupSize.Large;
            }

            this._barcodeModel = barcodeModel;
            barocde.Text = barcodeModel.Barcode;
            barcodeName.Text = barcodeModel.BarcodeName ?? "";
            category.Text = barcodeModel.Category ?? "";
            location.Text = barcodeModel.Location ?? "";
            Comment.Text = barcodeModel.Comment ?? "";
            // This writes to the caller's model object, so DeserializeObject always gets a string.
            if (barcodeModel.AddInfo == null)
            {
                barcodeModel.AddInfo = "";
            }
            AlterBarcode.Text = barcodeModel.AlterBarcode ?? "";
            AlterQty.Text = barcodeModel.AlterQty.ToString();

            MainThread.BeginInvokeOnMainThread(async () => {

                database = await BarcodeDatabase.Instance;
                _lstBarcodeAddColumnDto = await database.GetBarcodeColumnAsync();

                // Json.NET returns null for empty text, which the null checks below allow for.
                // Keys are column IDs, so a column with no stored value just shows an empty input.
                var lstBarcodeAddInfoModel = JsonConvert.DeserializeObject<Dictionary<int, string>>(barcodeModel.AddInfo);

                int lastRow = 7;

                foreach (var column in _lstBarcodeAddColumnDto)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });


                    grid.Children.Add(new Label() { Text = column.ColumnName, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End }, 0, lastRow);

                    if (column.ColumnType == "TEXT")
                    {
                        var entryText = new Entry();

                        if(lstBarcodeAddInfoModel !=null && lstBarcodeAddInfoModel.ContainsKey(column.ID))
                        {
                            entryText.Text= lstBarcodeAddInfoModel[column.ID];
                        }
                        grid.Children.Add(entryText, 1, lastRow);
                    }
                    else if (column.ColumnType == "NUMERIC")
                    {
                        var entryNumeric = new Controls.ExtendedEntryNumber() { Keyboard = Keyboard.Numeric, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, IsTextPredictionEnabled = false };

                        if (lstBarcodeAddInfoModel != null && lstBarcodeAddInfoModel.ContainsKey(column.ID))
                        {
                            // Text is set before the TextChanged handler is attached, so loading a
                            // stored value is not filtered.
                            entryNumeric.Text = lstBarcodeAddInfoModel[column.ID];
                        }

                        entryNumeric.TextChanged += EntryNumeric_TextChanged;
                        entryNumeric.Unfocused += EntryNumeric_Unfocused;
                        grid.Children.Add(entryNumeric, 1, lastRow);
                    }
                    else if (column.ColumnType == "DATE")
                    {
                        var entryDate = new Controls.ExtendedEntryNumber() { Keyboard = Keyboard.Numeric, Placeholder = "yyyy-mm-dd", VerticalTextAlignment = TextAlignment.Center, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, IsTextPredictionEnabled = false };

                        if (lstBarcodeAddInfoModel != null && lstBarcodeAddInfoModel.ContainsKey(column.ID))
                        {
                            // The stored value is set before the mask behavior and the validation
                            // trigger are attached.
                            entryDate.Text = lstBarcodeAddInfoModel[column.ID];
                        }

                        MaskedBehavior dateMaskBehavior = new MaskedBehavior();
                        dateMaskBehavior.Mask = "XXXX-XX-XX";
                        dateMaskBehavior.UnMaskedCharacter = 'X';
                        entryDate.Behaviors.Add(dateMaskBehavior);

                        EventTrigger dateEventTrigger = new EventTrigger();
                        dateEventTrigger.Event = "TextChanged";
                        dateEventTrigger.Actions.Add(new DateValidationTriggerAction());
                        entryDate.Triggers.Add(dateEventTrigger);

                        grid.Children.Add(entryDate, 1, lastRow);
                    }
                    

                    lastRow++;
                }
            });
        }

        /// <summary>
        /// Acts only while the entry has focus, so values set in code are left alone. Setting Text
        /// here raises TextChanged again; that second pass sees already-cleaned text and makes no
        /// further change.
        /// </summary>
        private void EntryNumeric_TextChanged(object sender, TextChangedEventArgs e)
        {
           
            if ((sender as Entry).IsFocused)
            {
                // With decimals on, text is rewritten when it fails to parse (the last character
                // is dropped) or when it parses but has no decimal separator. For example, "007"
                // becomes "7", while "1.5" is left as typed.
                if (Settings.DecimalPoint)
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        double result;
                        bool isValid = double.TryParse(e.NewTextValue, out result);
                        if (!isValid || !e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                            ((Entry)sender).Text = isValid ? result.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // Integer mode: "12a" fails to parse and loses its last character to
                        // become "12"; "05" parses and becomes "5".
                        int result;
                        bool isValid = int.TryParse(e.NewTextValue, out result);
                        ((Entry)sender).Text = isValid ? result.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    }
                }
                
            }
        }
        /// <summary>
        /// Restores "0" when a numeric field is left empty; any exception here is swallowed.
        /// </summary>
        private void EntryNumeric_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(((Entry)sender).Text))
                {
                    ((Entry)sender).Text = "0";
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Closes with false and raises neither callback.
        /// </summary>
        void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            Dismiss(false);
        }
        /// <summary>
        /// Validates, collects the extra-column values, saves the record, raises one callback, and
        /// dismisses; any exception shows an alert and leaves the popup open.
        /// </summary>
        async void Okay_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                // Only empty text is rejected here; spaces-only text passes this check and is
                // saved as an empty barcode after Trim.
                if (string.IsNullOrEmpty(barocde.Text))
                {
                    await Application.Current.MainPage.DisplayAlert("Barcode", "Please Input Barcode", "OK");
                    return;
                }

                var lastRow = 7;

                var tempAddInfoModel = new Dictionary<int, string>();

                foreach (var column in _lstBarcodeAddColumnDto)
                {
                    // Picks the input in grid column 1 of the current row; a column whose row
                    // holds no input is skipped.
                    var view = grid.Children.Where(c => Grid.GetRow(c) == lastRow && Grid.GetColumn(c) == 1).ElementAtOrDefault(0);

                    if (view != null)
                    {
                        // Dictionary.Add throws on a repeated column ID, and the outer catch shows
                        // that as an alert.
                        tempAddInfoModel.Add(column.ID, ((Entry)view).Text);
                    }

                    lastRow++;
                }

                var jsonString = JsonConvert.SerializeObject(tempAddInfoModel);

                database = await BarcodeDatabase.Instance;
                // The trimmed barcode decides the path: no stored match means insert, a match
                // means update.
                var barcodeExist = await database.GetBarcodeAsync(barocde.Text.Trim());

                if (barcodeExist == null)
                {
                    int BarcodeDatabaseID = 0;
                    // Non-integer or empty quantity text is saved as 0.
                    if (!int.TryParse(AlterQty.Text.Trim(), out int _alterQty))
                    {
                        _alterQty = 0;
                    }
                    var newBarcodeModel = new BarcodeModel() { Barcode = barocde.Text.Trim(), BarcodeName = barcodeName.Text.Trim(), Category = category.Text.Trim(), Location = location.Text.Trim(), Comment = Comment.Text.Trim(), AddInfo = jsonString, AlterBarcode= AlterBarcode.Text.Trim(), AlterQty= _alterQty };

                    BarcodeDatabaseID = await database.InsertAsync(newBarcodeModel);

                    // The value InsertAsync returns is stored as the ID before the model is passed
                    // to NewClosedEvent.
                    newBarcodeModel.ID = BarcodeDatabaseID;

                     NewClosedEvent?.Invoke(newBarcodeModel);

                }
                else
                {

                    if (!int.TryParse(AlterQty.Text.Trim(), out int _alterQty))
                    {
                        _alterQty = 0;
                    }
                    // Keeps the stored ID and barcode; every other field, including the whole
                    // AddInfo JSON, is replaced with the form's values.
                    var newBarcodeModel = new BarcodeModel() { ID = barcodeExist.ID, Barcode = barcodeExist.Barcode, BarcodeName = barcodeName.Text.Trim(), Category = category.Text.Trim(), Location = location.Text.Trim(), Comment = Comment.Text.Trim(), AddInfo = jsonString, AlterBarcode = AlterBarcode.Text.Trim(), AlterQty = _alterQty };

                    await database.UpdateAsync(newBarcodeModel);

                    EditClosedEvent?.Invoke(newBarcodeModel);
                }

                // Reached only after a successful save and callback.
                Dismiss(true);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same integer filter as the numeric extra columns, applied only while the entry has
        /// focus.
        /// </summary>
        void AlterQty_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if ((sender as Entry).IsFocused)
            {

                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    int result;
                    bool isValid = int.TryParse(e.NewTextValue, out result);
                    ((Entry)sender).Text = isValid ? result.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
        }
        /// <summary>
        /// Puts "0" back when the quantity is left empty; exceptions are swallowed.
        /// </summary>
        void AlterQty_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(((Entry)sender).Text))
                {
                    ((Entry)sender).Text = "0";
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
