/*
 * Supplies one shared, fixed list of the scanner devices the app offers, each a code paired with a
 * display name.
 */
using System.Collections.Generic;
using BarcodeScanner.Models;

namespace BarcodeScanner.Helpers
{
    public class ScannerDeviceSupport
    {
        private ScannerDeviceSupport()
        {
            // The constructor replaces the empty list created by the field initializer, so
            // Instance always exposes these three entries.
            _scannerDeviceList = new List<ScannerDeviceModel>
            {
                new ScannerDeviceModel{Device = "10", DeviceName = "Phone Camera"},
                new ScannerDeviceModel{Device = "20", DeviceName = "PDA"},
                new ScannerDeviceModel{Device = "30", DeviceName = "Barcode Scanner - BLE"}
            };
        }

        public static ScannerDeviceSupport Instance => _instance;
        private static readonly ScannerDeviceSupport _instance = new ScannerDeviceSupport();

        private List<ScannerDeviceModel> _scannerDeviceList = new List<ScannerDeviceModel>();
        /// <summary>
        /// Every caller gets the same list object, so a change made through this property is seen
        /// by all callers.
        /// </summary>
        public List<ScannerDeviceModel> ScannerDeviceList 
        { 
            get { return _scannerDeviceList; }
        }
    }
}
