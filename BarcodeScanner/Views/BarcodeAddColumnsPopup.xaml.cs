/*
 * Shows a popup for adding a new barcode column or renaming an existing one, depending on which
 * constructor built it. Setup fills the type picker and, in edit mode, preloads the name and locks
 * the type. Okay_Clicked checks the input, then inserts or updates a BarcodeAddColumnModel through
 * the shared BarcodeDatabase. It passes the matching DTO to ClosedEvent and dismisses with true.
 * The two numeric-entry handlers keep a row-number field digits-only and never empty.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeAddColumnsPopup : Popup
    {
        /// <summary>
        /// Set once the main-thread callback posted by the constructor has awaited
        /// BarcodeDatabase.Instance; Okay_Clicked reads it for every lookup and write.
        /// </summary>
        private BarcodeDatabase database;

        /// <summary>
        /// Receives the saved DTO, carrying its database ID, just before the popup dismisses with
        /// true.
        /// </summary>
        public Action<BarcodeAddColumnDto> ClosedEvent;
        /// <summary>
        /// Null selects add mode; a value selects edit mode, where its ID, RowNumber and ColumnType
        /// are carried over unchanged.
        /// </summary>
        private BarcodeAddColumnDto _barcodeAddColumnDto;

        public BarcodeAddColumnsPopup()
        {
            InitializeComponent();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });
            Setup();
        }

        public BarcodeAddColumnsPopup(BarcodeAddColumnDto barcodeAddColumnDto)
        {
            InitializeComponent();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });
            _barcodeAddColumnDto = barcodeAddColumnDto;
            Setup();
        }

        private void Setup()
        {
            var teText = new TranslateExtension { Text = AppResources.Text };
            var teNumeric = new TranslateExtension { Text = AppResources.Numeric };
            var teDate = new TranslateExtension { Text = AppResources.Date };
            // The list order matters: the switch below maps TEXT, NUMERIC and DATE to indexes 0, 1
            // and 2.
            List<TypeModel> _types = new List<TypeModel>
            {
                new TypeModel()
                {
                    Code = "TEXT",
                    Name = teText.Text
                },
                new TypeModel()
                {
                    Code = "NUMERIC",
                    Name = teNumeric.Text
                },
                new TypeModel()
                {
                    Code = "DATE",
                    Name = teDate.Text
                },
            };
            pickerColumnType.ItemsSource = _types;
            pickerColumnType.ItemDisplayBinding = new Binding("Name");
            // In edit mode the picker is preselected from the stored type code, and changing the
            // type is then blocked.
            if (_barcodeAddColumnDto != null)
            {
                txtColumnName.Text = _barcodeAddColumnDto.ColumnName;
                switch (_barcodeAddColumnDto.ColumnType)
                {
                    case "TEXT":
                        pickerColumnType.SelectedIndex = 0;
                        break;
                    case "NUMERIC":
                        pickerColumnType.SelectedIndex = 1;
                        break;
                    case "DATE":
                        pickerColumnType.SelectedIndex = 2;
                        break;
                    // An unknown code leaves nothing selected, and because the picker is disabled,
                    // Okay_Clicked then stops at the type prompt.
                    default:
                        pickerColumnType.SelectedIndex = -1;
                        break;
                }
                pickerColumnType.IsEnabled = false;
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancelling never raises ClosedEvent.
            Dismiss(false);
        }

        private async void Okay_Clicked(object sender, EventArgs e)
        {
            Console.WriteLine(pickerColumnType.SelectedItem);
            Console.WriteLine($"{txtColumnName.Text}");
            var teColumnNameInput = new TranslateExtension { Text = AppResources.ColumnNameInput };
            var teColumnTypeInput = new TranslateExtension { Text = AppResources.ColumnTypeInput };
            var teDuplicateColumnName = new TranslateExtension { Text = AppResources.DuplicateColumnName };
            var teAddColumn = new TranslateExtension { Text = AppResources.AddColumn };

            // Validation runs name first, then type, and shows only the first failure; the popup
            // stays open.
            if (string.IsNullOrEmpty(txtColumnName.Text))
            {
                await Application.Current.MainPage.DisplayAlert(teAddColumn.Text,
                teColumnNameInput.Text, "OK");
                return;
            }

            if (pickerColumnType.SelectedItem == null)
            {
                await Application.Current.MainPage.DisplayAlert(teAddColumn.Text,
                teColumnTypeInput.Text, "OK");
                return;
            }
            if (_barcodeAddColumnDto == null)
            {
                // The current column count becomes the new column's RowNumber, so with three
                // existing columns the new one gets 3.
                var rowCount = await database.GetBarcodeColumnCountAsync();
                var columnType = await database.GetBarcodeColumnTypeAsync(txtColumnName.Text.Trim());
                // A non-null type for the trimmed name means the name is taken, so " Qty " is
                // rejected when "Qty" exists.
                if (columnType == null)
                {
                    var result = new BarcodeAddColumnDto
                    {
                        ColumnName = txtColumnName.Text.Trim(),
                        ColumnType = (pickerColumnType.SelectedItem as TypeModel).Code,
                        RowNumber = rowCount,
                    };
                    var addColumn = new BarcodeAddColumnModel
                    {
                        ColumnName = txtColumnName.Text.Trim(),
                        ColumnType = (pickerColumnType.SelectedItem as TypeModel).Code,
                        RowNumber = rowCount,
                    };
                    var addResult = await database.InsertAsync(addColumn);
                    // The value returned by InsertAsync is copied into the DTO, so the listener
                    // sees the stored ID.
                    result.ID = addResult;
                    ClosedEvent?.Invoke(result);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(teAddColumn.Text,
                        teDuplicateColumnName.Text, "OK");
                    // Returning here skips Dismiss, so the user can type another name.
                    return;
                }

            }
            else
            {
                // The row is looked up by ID before updating; if it is not found, nothing is
                // written and ClosedEvent is not raised, but the popup still dismisses with true.
                var exist = await database.GetBarcodeColumnTypeAsync(_barcodeAddColumnDto.ID);
                if (exist != null)
                {
                    var result = new BarcodeAddColumnDto
                    {
                        ID = _barcodeAddColumnDto.ID,
                        RowNumber = _barcodeAddColumnDto.RowNumber,
                        ColumnName = txtColumnName.Text.Trim(),
                        ColumnType = _barcodeAddColumnDto.ColumnType
                    };
                    var updateColumn = new BarcodeAddColumnModel
                    {
                        ID = _barcodeAddColumnDto.ID,
                        RowNumber = _barcodeAddColumnDto.RowNumber,
                        ColumnName = txtColumnName.Text.Trim(),
                        ColumnType = _barcodeAddColumnDto.ColumnType
                    };
                    await database.UpdateAsync(updateColumn);
                    ClosedEvent?.Invoke(result);
                }
            }

            Dismiss(true);
        }

        /// <summary>
        /// On each edit, if the new text has any non-digit, the last character is dropped, so
        /// typing "12a" leaves "12"; blank or whitespace text is left alone.
        /// </summary>
        private void RowNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                var isvalid = e.NewTextValue.ToCharArray().All(x => char.IsDigit(x));
                (sender as Entry).Text =
                               isvalid ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// An empty field is reset to "0" on losing focus, so the value is never blank afterwards.
        /// </summary>
        private void RowNumber_UnFocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty((sender as ExtendedEntryNumber).Text))
            {
                (sender as ExtendedEntryNumber).Text = "0";
            }
        }
    }
}
