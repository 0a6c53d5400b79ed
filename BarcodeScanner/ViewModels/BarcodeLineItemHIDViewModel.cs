/*
 * Scanning of one list with a keyboard-wedge PDA: the Bluetooth page's view model, where the code
 * the scanner types into the entry is taken as a scan when the entry completes.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeLineItemHIDViewModel : BarcodeLineItemBLEViewModel
    {
        public ICommand NewProductCompletedCommand { get; }

        public BarcodeLineItemHIDViewModel()
        {
            NewProductCompletedCommand = new Command<Entry>(async (Entry entry) => await NewProductCompleted(entry));
        }

        private async Task NewProductCompleted(Entry entry)
        {
            var code = NewProduct?.Trim();
            NewProduct = string.Empty;
            await ScannerResultReceived(code);
            entry?.Focus();
        }
    }
}
