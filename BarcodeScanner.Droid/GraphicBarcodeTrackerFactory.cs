using System;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Media;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Views;
using Xamarin.Forms;

namespace BarcodeScanner.Droid
{
    // Makes a tracker for each barcode the detector finds and hands the barcode to the shared code.
    public class GraphicBarcodeTrackerFactory : Java.Lang.Object, MultiProcessor.IFactory
    {
        readonly GraphicOverlay _graphicOverlay;
        readonly CameraSourcePreview _preview;
        readonly CameraPreview _element;
        readonly MediaPlayer _playerBeep;
        readonly object _lock = new object();
        bool _isScanning = true;
        DateTime _lastDetected = DateTime.MinValue;

        public GraphicBarcodeTrackerFactory(GraphicOverlay graphicOverlay, CameraSourcePreview preview, CameraPreview element, Android.Widget.RelativeLayout layout, MediaPlayer playerBeep)
        {
            _graphicOverlay = graphicOverlay;
            _preview = preview;
            _element = element;
            _playerBeep = playerBeep;

            _element.OnCameraScanningChanged += Element_OnCameraScanningChanged;
        }

        public Tracker Create(Java.Lang.Object item)
        {
            return new GraphicBarcodeTracker(this, _graphicOverlay, new BarcodeGraphic(_graphicOverlay));
        }

        // The exit button closed the camera.
        public void OnScannerClosed()
        {
            _graphicOverlay.Clear();

            Device.BeginInvokeOnMainThread(() =>
            {
                _element.OnScannerStatusChanged(new ScannerStatusModel { Status = "Disconnected", IsCameraViewHide = true });
            });
        }

        // The shared code pauses scanning while it shows a popup.
        void Element_OnCameraScanningChanged(object sender, bool e)
        {
            lock (_lock)
            {
                _isScanning = e;
            }
        }

        // A barcode came into view: report it unless scanning is paused or the continuous scan
        // period since the last one has not passed; without continuous scanning the camera stops.
        internal void OnBarcodeDetected(Barcode barcode)
        {
            // With the Code128 length mode on, a Code128 of another length is not taken.
            if (Settings.IsCode128LengthMode && barcode.Format == (int)Android.Gms.Vision.Barcodes.BarcodeFormat.Code128 && barcode.RawValue.Length != Settings.Code128Length)
            {
                return;
            }

            lock (_lock)
            {
                if (!_isScanning || DateTime.Now - _lastDetected < TimeSpan.FromSeconds(Settings.ScannerCoutinueTime))
                {
                    return;
                }
                _lastDetected = DateTime.Now;
            }

            if (Settings.IsScanBeep)
            {
                _playerBeep?.Start();
            }

            var rawValue = barcode.RawValue;

            Device.BeginInvokeOnMainThread(() =>
            {
                _element.OnBarcodeDetected(rawValue);

                if (!Settings.IsScannerCoutinue)
                {
                    _preview.Stop();
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _element.OnCameraScanningChanged -= Element_OnCameraScanningChanged;
            }

            base.Dispose(disposing);
        }
    }

    // Follows one barcode while it stays in view and keeps its graphic on the overlay.
    class GraphicBarcodeTracker : Tracker
    {
        readonly GraphicBarcodeTrackerFactory _factory;
        readonly GraphicOverlay _overlay;
        readonly BarcodeGraphic _graphic;

        public GraphicBarcodeTracker(GraphicBarcodeTrackerFactory factory, GraphicOverlay overlay, BarcodeGraphic graphic)
        {
            _factory = factory;
            _overlay = overlay;
            _graphic = graphic;
        }

        public override void OnNewItem(int id, Java.Lang.Object item)
        {
            _graphic.Id = id;
            _factory.OnBarcodeDetected((Barcode)item);
        }

        public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
            if (!_overlay.Contains(_graphic))
            {
                var barcode = (Barcode)item;
                _overlay.Add(_graphic);
                _graphic.UpdateBarcode(barcode, barcode.RawValue, _graphic.Id);
            }
        }

        public override void OnMissing(Detector.Detections detections)
        {
            _overlay.Remove(_graphic);
        }

        public override void OnDone()
        {
            _overlay.Remove(_graphic);
        }
    }
}
