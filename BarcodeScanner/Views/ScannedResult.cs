/*
 * Defines a Xamarin.Forms view that passes camera-scanner callbacks on to shared code, plus a
 * plain result holder. Three bindable ICommand properties let a page or view model bind handlers.
 * The matching On... methods forward barcode text, scanner status and maximum zoom to those
 * commands only when a command is set and its CanExecute allows it. Plain .NET events carry
 * scanned results, connection-state strings, scan toggles and the scanning flag, each raised
 * through its own method, and ScannedResult pairs a code with its type string for ResultReceived.
 */
using Xamarin.Forms;
using System;

namespace BarcodeScanner.Views
{
    public class CameraPreview : View
    {
        /// <summary>
        /// Each command is registered with BindingMode.TwoWay and a null default; while a command
        /// is null, its On... method does nothing.
        /// </summary>
        public static readonly BindableProperty BarcodeDetectedCommandProperty = BindableProperty.Create(nameof(BarcodeDetectedCommand), typeof (System.Windows.Input.ICommand), typeof (CameraPreview), null, BindingMode.TwoWay);
        public static readonly BindableProperty ScannerStatusChangedCommandProperty = BindableProperty.Create(nameof(ScannerStatusChangedCommand), typeof (System.Windows.Input.ICommand), typeof (CameraPreview), null, BindingMode.TwoWay);
        public static readonly BindableProperty CameraMaxZoomCommandProperty = BindableProperty.Create(nameof(CameraMaxZoomCommand), typeof (System.Windows.Input.ICommand), typeof (CameraPreview), null, BindingMode.TwoWay);

        public System.Windows.Input.ICommand BarcodeDetectedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(BarcodeDetectedCommandProperty);
            set => SetValue(BarcodeDetectedCommandProperty, value);
        }

        public System.Windows.Input.ICommand ScannerStatusChangedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ScannerStatusChangedCommandProperty);
            set => SetValue(ScannerStatusChangedCommandProperty, value);
        }

        public System.Windows.Input.ICommand CameraMaxZoomCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(CameraMaxZoomCommandProperty);
            set => SetValue(CameraMaxZoomCommandProperty, value);
        }

        public void OnBarcodeDetected(string barcodeData)
        {
            // A null barcode is dropped before CanExecute is asked, so the command never receives
            // null.
            if (barcodeData != null && BarcodeDetectedCommand != null && BarcodeDetectedCommand.CanExecute(barcodeData))
            {
                BarcodeDetectedCommand?.Execute(barcodeData);
            }
        }

        public void OnScannerStatusChanged(Models.ScannerStatusModel scannerStatusModel)
        {
            // Status must also be non-null; a model without a Status is not forwarded.
            if (scannerStatusModel != null && scannerStatusModel.Status != null && ScannerStatusChangedCommand != null && ScannerStatusChangedCommand.CanExecute(scannerStatusModel))
            {
                ScannerStatusChangedCommand?.Execute(scannerStatusModel);
            }
        }

        /// <summary>
        /// maxZoom reaches CanExecute and Execute as a boxed double, so the bound command must cast
        /// its parameter back to double.
        /// </summary>
        public void OnCameraMaxZoom(double maxZoom)
        {
            if (CameraMaxZoomCommand != null && CameraMaxZoomCommand.CanExecute(maxZoom))
            {
                CameraMaxZoomCommand?.Execute(maxZoom);
            }
        }

        /// <summary>
        /// Unlike the commands, these events reach subscribers directly with no CanExecute gate.
        /// </summary>
        public event EventHandler<ScannedResult> ResultReceived;

        public void OnResultReceived(ScannedResult args)
        {
            ResultReceived?.Invoke(this, args);
        }

        public event EventHandler OnToggleScanning;

        /// <summary>
        /// Raises OnToggleScanning with null EventArgs; any exception from a subscriber is caught
        /// and dropped, so the caller keeps running.
        /// </summary>
        public void ToggleScanning()
        {
            try {
                OnToggleScanning?.Invoke(this, null);
            }catch(Exception)
            {

            }
        }

        public event EventHandler<string> ConnectionStateChanged;

        public void OnConnectionStateChanged(string args)
        {
            ConnectionStateChanged?.Invoke(this, args);
        }

        public event EventHandler<bool> OnCameraScanningChanged;
        /// <summary>
        /// Uses the same catch-all as ToggleScanning and passes the new scanning flag to
        /// subscribers.
        /// </summary>
        public void CameraScanningChanged(bool args)
        {
            try
            {
                OnCameraScanningChanged?.Invoke(this, args);
            }
            catch (Exception)
            {

            }
        }

    }

    /// <summary>
    /// Holds a scanned code and its type; the parameterless constructor leaves both null until the
    /// setters run.
    /// </summary>
    public class ScannedResult 
    {
        private string resultCode;
        private string resultType;  

        public ScannedResult()
        {
        }

        public ScannedResult(string _resultCode, string _resultType)
        {
            resultCode = _resultCode;
            resultType = _resultType; 
        }

        public string ResultCode
        {
            get => resultCode;
            set => resultCode = value; 
        }

        public string ResultType
        {
            get => resultType;
            set => resultType = value; 
        }
    }
}
