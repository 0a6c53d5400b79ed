/*
 * Lists barcode symbologies, each with a flag for whether it is accepted, saves the accepted set,
 * and opens a settings popup for one symbology. Search reads a JSON list of BarcodeFormat values
 * from Application.Current.Properties under "SupportBarcodeFormat" and builds the rows from it, so
 * that key must already exist when Search runs. Save writes the checked rows back under the same
 * key, so SearchResult must have been filled by Search first. BarcodeTypeSettingCommand is gated
 * on IsControlEnable, which BarcodeTypeSetting switches off while its popup is open.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeTypeSelectViewModel : ViewModelBase
    {
        public ICommand SearchCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand BarcodeTypeSettingCommand { get; private set; }

        private ObservableCollection<BarcodeTypesModel> _searchResult = new ObservableCollection<BarcodeTypesModel>();

        public ObservableCollection<BarcodeTypesModel> SearchResult
        {
            get { return _searchResult; }
            set { SetProperty(ref _searchResult, value); }
        }

        public BarcodeTypeSelectViewModel()
        {
            SearchCommand = new Command(() => Search());
            SaveCommand = new Command(async () => await Save());
            // The can-execute check reads IsControlEnable, but Command only re-evaluates it when
            // ChangeCanExecute is called, which is why BarcodeTypeSetting calls that after each
            // change.
            BarcodeTypeSettingCommand = new Command<BarcodeFormat>(async (BarcodeFormat obj) => await BarcodeTypeSetting(obj) , (BarcodeFormat obj) => IsControlEnable);
        }


        public async Task Save()
        {
            try
            {
                // Keeps SearchResult order: rows Code128 checked, Ean8 unchecked and QrCode
                // checked give [Code128, QrCode], which Newtonsoft serializes as numeric enum
                // values. Unchecking everything stores an empty array, which Search then reads
                // back as no accepted formats.
                List<BarcodeFormat> supportBarcode = new List<BarcodeFormat>();
                foreach (BarcodeTypesModel item in SearchResult)
                {
                    if (item.IsSupport)
                    {
                        supportBarcode.Add(item.BarcodeType);
                    }
                }
                Application.Current.Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(supportBarcode);
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception)
            {
          
            }
        }

        public void Search()
        {
            List<BarcodeTypesModel> Types = new List<BarcodeTypesModel>();
            List<BarcodeFormat> supportBarcode = JsonConvert.DeserializeObject<List<BarcodeFormat>>(Application.Current.Properties["SupportBarcodeFormat"].ToString());
            // Walks every BarcodeFormat member in declaration order, so the row order follows the
            // enum.
            foreach (BarcodeFormat objFormat in Enum.GetValues(typeof(BarcodeFormat)).OfType<BarcodeFormat>().Distinct().ToList())
            {
                // On iOS every enum member gets a row, and only Code128 is marked as having
                // settings.
                if ((Device.RuntimePlatform == "iOS"))
                {
                    Types.Add(new BarcodeTypesModel() { BarcodeType = objFormat , IsSupport = (supportBarcode.Contains(objFormat)?true:false) , IsSetting = (objFormat == BarcodeFormat.Code128 ? true : false) });
                }
                else
                {
                    // On other platforms only the listed formats get rows. Any other member
                    // matches no case, since the switch has no default, and is left out.
                    switch (objFormat)
                    {
                        case BarcodeFormat.Code128:
                            Types.Add(new BarcodeTypesModel() { BarcodeType = objFormat, IsSupport = (supportBarcode.Contains(objFormat) ? true : false), IsSetting = true });
                            break;
                        case BarcodeFormat.Code39:
                        case BarcodeFormat.Code93:
                        case BarcodeFormat.Codabar:
                        case BarcodeFormat.DataMatrix:
                        case BarcodeFormat.Ean13:
                        case BarcodeFormat.Ean8:
                        case BarcodeFormat.Itf:
                        case BarcodeFormat.QrCode:
                        case BarcodeFormat.UpcA:
                        case BarcodeFormat.UpcE:
                        case BarcodeFormat.Pdf417:
                        case BarcodeFormat.AztecCode:
                            Types.Add(new BarcodeTypesModel() { BarcodeType = objFormat, IsSupport = (supportBarcode.Contains(objFormat) ? true : false), IsSetting = false });
                            break;
                    }
                }
            }

            // Assigns a new collection rather than editing the old one, so SetProperty raises a
            // single change notification for the whole list.
            SearchResult = new ObservableCollection<BarcodeTypesModel>(Types);
        }

        private async Task BarcodeTypeSetting(BarcodeFormat barcodeType)
        {
            // Turning the command off here stops a second tap from opening another popup.
            // ShowPopupAsync completes only when the popup is dismissed, so the command stays off
            // until then.
            this.IsControlEnable = false;
            (BarcodeTypeSettingCommand as Command).ChangeCanExecute();
            Console.WriteLine(barcodeType);
            BarcodeTypeSettingPage settingPage = new BarcodeTypeSettingPage(barcodeType);
            await Application.Current.MainPage.Navigation.ShowPopupAsync(settingPage);
            this.IsControlEnable = true;
            (BarcodeTypeSettingCommand as Command).ChangeCanExecute();
        }
    }
}
