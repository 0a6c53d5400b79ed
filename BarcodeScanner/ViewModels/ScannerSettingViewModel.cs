/*
 * An empty view model that adds no state or behavior to ViewModelBase.
 */
namespace BarcodeScanner.ViewModels
{
    public class ScannerSettingViewModel : ViewModelBase
    {
        public ScannerSettingViewModel()
        {
           
        }
    }
}
