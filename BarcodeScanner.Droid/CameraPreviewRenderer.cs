/*
 * Xamarin.Forms Android renderer for CameraPreview that builds the native scanner screen. It
 * inflates a layout holding the preview, the graphic overlay, a zoom slider and the flash and exit
 * buttons, then wires a Mobile Vision barcode detector to a camera source. Frames flow from the
 * camera source into the detector, whose multi-processor hands each tracked barcode to a tracker
 * made by GraphicBarcodeTrackerFactory, which is given the overlay, element and beep player.
 * Formats, preview size, facing and frame rate are read from app properties and settings when the
 * element attaches. Button, slider and element events then act on the running camera until Dispose
 * releases everything.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using BarcodeScanner.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using BarcodeScanner.Views;
using Android.Widget;
using Android.Hardware;
using Android.Media;

[assembly: ExportRenderer(typeof(CameraPreview), typeof(CameraPreviewRenderer))]

namespace BarcodeScanner.Droid
{
    public class CameraPreviewRenderer : ViewRenderer<CameraPreview, Android.Widget.RelativeLayout>
    {
        CameraSourcePreview preview;
        GraphicOverlay graphicOverlay;
        CameraSource cameraSource;
        BarcodeDetector detector;

        Android.Widget.ImageButton buttonFlash;
        Android.Widget.ImageButton exitButton;
        SeekBar _zoomSlider;
        private GraphicBarcodeTrackerFactory graphicBarcodeTrackerFactory;
        private MediaPlayer _playerBeep;
        /// <summary>
        /// Loads the beep07.mp3 asset into a MediaPlayer and prepares it before any scan starts;
        /// the asset descriptor is closed once the player holds its data source. A failure is only
        /// written to the console, so _playerBeep can be null or unprepared when it is passed to
        /// the tracker factory.
        /// </summary>
        public CameraPreviewRenderer(Context context) : base(context)
        {
            try
            {
                var assets = Context.Assets;
                var file = assets.OpenFd("beep07.mp3");
                _playerBeep = new MediaPlayer();
                _playerBeep.SetDataSource(file.FileDescriptor, file.StartOffset, file.Length);
                file.Close();
                _playerBeep.Prepare();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        [Obsolete]
        protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
        {
            base.OnElementChanged(e);

            // Runs when the element is detached or replaced. It unhooks the button and toggle
            // handlers and returns, so a replacement element does not get a native view built
            // here.
            if (e.OldElement != null || Element == null)
            {
                buttonFlash.Click -= ButtonFlash_Click;
                exitButton.Click -= ExitButton_Click;

                if (e.OldElement != null)
                {
                    e.OldElement.OnToggleScanning -= Element_OnToggleScanning;
                }

                return;
            }

            if (e.NewElement != null)
            {
                // The layout is inflated through the application context's LayoutInflater, and
                // every later FindViewById searches inside this inflated RelativeLayout.
                var relativeLayout = (Android.Widget.RelativeLayout)((Android.Views.LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.content_scanner, FindViewById<Android.Widget.RelativeLayout>(Resource.Id.content_scanner));

                preview = relativeLayout.FindViewById<CameraSourcePreview>(Resource.Id.preview);
                graphicOverlay = relativeLayout.FindViewById<GraphicOverlay>(Resource.Id.graphicOverlay);

                _zoomSlider = relativeLayout.FindViewById<SeekBar>(Resource.Id.zoom_seekbar);
                _zoomSlider.ProgressChanged += _zoomSlider_ProgressChanged;

                buttonFlash = relativeLayout.FindViewById<Android.Widget.ImageButton>(Resource.Id.flashlightButton);
                buttonFlash.Click += ButtonFlash_Click;

                exitButton = relativeLayout.FindViewById<Android.Widget.ImageButton>(Resource.Id.exitButton);
                exitButton.Click += ExitButton_Click;

                if (Control == null)
                {
                    SetNativeControl(relativeLayout);
                }

                // The property must exist and hold a JSON array of shared BarcodeFormat values,
                // because a missing key throws from the dictionary indexer. The parsed list is
                // then folded into one Android format mask.
                var barcodeTypes = Application.Current.Properties["SupportBarcodeFormat"].ToString();
                  
                var barcodeFormats = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Helpers.BarcodeFormat>>(barcodeTypes);
                var androidBarcodeFormat = ConvertToAndroid(barcodeFormats);

                detector = new BarcodeDetector.Builder(Context).SetBarcodeFormats(androidBarcodeFormat).Build();
                 

                graphicBarcodeTrackerFactory = new GraphicBarcodeTrackerFactory(graphicOverlay, preview, Element, relativeLayout, _playerBeep);

                // A MaxGapFrames of 3 lets a tracked barcode go undetected for up to three frames
                // before its tracker is told the barcode is gone.
                detector.SetProcessor(new MultiProcessor.Builder(graphicBarcodeTrackerFactory).SetMaxGapFrames(3).Build());

                int width;
                int height;

                // Maps the ScanningResolution setting to a requested preview size. Values 0, 3 and
                // any unlisted value give 1920×1080, 1 gives 720×480, 2 gives 1280×720, 4 gives
                // 2400×1080 and 5 gives 3840×2160. The camera source picks the closest size it
                // supports.
                switch (Helpers.Settings.ScanningResolution)
                {
                    // 1080p
                    case 0:
                        width = 1920;
                        height = 1080;
                        break;
                    // 480p
                    case 1:
                        width = 720;
                        height = 480;
                        break;
                    // 720p
                    case 2:
                        width = 1280;
                        height = 720;
                        break;
                    // 1080p
                    case 3:
                        width = 1920;
                        height = 1080;
                        break;
                    case 4:
                        width = 2400;
                        height = 1080;
                        break;
                    // 4K
                    case 5:
                        width = 3840;
                        height = 2160;
                        break;
                    //AUTO
                    default:
                        width = 1920;
                        height = 1080;
                        break;
                }

                var cameraFacing = Android.Gms.Vision.CameraFacing.Back;

                // Only the Rear option selects the back camera; any other stored value selects the
                // front one.
                if (Helpers.Settings.CameraFace == (int)Helpers.CameraOption.Rear)
                {
                    cameraFacing = Android.Gms.Vision.CameraFacing.Back;
                }
                else
                {
                    cameraFacing = Android.Gms.Vision.CameraFacing.Front;
                }

                // The camera source feeds frames straight into the detector. Autofocus with
                // continuous-video focus mode keeps adjusting focus while scanning, and the frame
                // rate comes from the Fps setting.
                cameraSource = new CameraSource
                 .Builder(Context, detector)
                 .SetFacing(cameraFacing)
                 .SetRequestedPreviewSize(width, height)
                 .SetRequestedFps(Helpers.Settings.Fps)
                 .SetAutoFocusEnabled(true)
                 .SetFocusMode(Android.Hardware.Camera.Parameters.FocusModeContinuousVideo)
                 .Build();

                // Start also stores the overlay and slider in the preview. The camera itself
                // begins only once the preview surface exists.
                preview.Start(cameraSource, graphicOverlay, _zoomSlider);

                // Subscribed last, once the camera source exists, because the toggle handler
                // restarts that source.
                Element.OnToggleScanning += Element_OnToggleScanning;
            }
        }

        /// <summary>
        /// Applies the slider position as camera zoom, using the Android.Hardware.Camera found by
        /// reflection. The slider's Max is reset to MaxZoom each time and the progress is clamped
        /// to it, so MaxZoom 30 with progress 45 sets zoom 30. If no camera is open or zoom is
        /// unsupported, nothing changes; errors go to the console.
        /// </summary>
        [Obsolete]
        private void _zoomSlider_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            try
            {
                var camera = CameraInfo.GetCamera(cameraSource);

                if (camera == null)
                {
                    return;
                }

                var parameters = camera.GetParameters();
                 
                if (parameters.IsZoomSupported)
                {
                    _zoomSlider.Max = parameters.MaxZoom;

                    if (e.Progress >= parameters.MaxZoom)
                    {
                        parameters.Zoom = parameters.MaxZoom;
                    }
                    else
                    {
                        parameters.Zoom = e.Progress;
                    }
                    camera.SetParameters(parameters);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds an Android flag mask by OR-ing the mapped flag of each shared format, so QR_CODE
        /// and EAN_13 give QrCode | Ean13. Formats absent from the map are skipped and duplicates
        /// change nothing. An empty list yields 0, and a null list throws.
        /// </summary>
        public BarcodeFormat ConvertToAndroid(List<BarcodeScanner.Helpers.BarcodeFormat> barcodeFormat)
        {
            BarcodeFormat androidFormat = 0;

            Dictionary<BarcodeScanner.Helpers.BarcodeFormat, BarcodeFormat> _barcode_formats = new Dictionary<Helpers.BarcodeFormat, BarcodeFormat>();
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.AZTEC, BarcodeFormat.Aztec);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.CODABAR, BarcodeFormat.Codabar);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.CODE39, BarcodeFormat.Code39);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.CODE93, BarcodeFormat.Code93);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.CODE128, BarcodeFormat.Code128);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.DATA_MATRIX, BarcodeFormat.DataMatrix);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.EAN_8, BarcodeFormat.Ean8);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.EAN_13, BarcodeFormat.Ean13);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.ITF, BarcodeFormat.Itf);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.PDF_417, BarcodeFormat.Pdf417);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.QR_CODE, BarcodeFormat.QrCode);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.UPC_A, BarcodeFormat.UpcA);
            _barcode_formats.Add(BarcodeScanner.Helpers.BarcodeFormat.UPC_E, BarcodeFormat.UpcE);

            foreach (var item in barcodeFormat)
            {
                if (_barcode_formats.ContainsKey(item))
                {
                    androidFormat |= _barcode_formats[item];
                }
            }

            return androidFormat;
        }

        void ExitButton_Click(object sender, EventArgs e)
        {
            // The factory is told the scanner has closed before the preview stops the camera
            // source. Stopping clears the preview's isAlive flag, so a later toggle can restart
            // it.
            graphicBarcodeTrackerFactory.OnScannerClosed();
            preview.Stop();
        }

        [Obsolete]
        private void Element_OnToggleScanning(object sender, EventArgs e)
        {
            // Restarts only a stopped preview and reuses the existing camera source; any failure
            // during the restart is swallowed.
            if (!preview.isAlive)
            {
                try
                {
                    preview.Start(cameraSource, graphicOverlay, _zoomSlider);
                }
                catch (Exception ex)
                {
                }
            }
        }

        [Obsolete]
        void ButtonFlash_Click(object sender, EventArgs e)
        {
            try
            {
                Android.Hardware.Camera camera = CameraInfo.GetCamera(cameraSource);

                if (camera == null)
                {
                    return;
                }

                Android.Hardware.Camera.Parameters parameters = camera.GetParameters();
                // The flash toggles on the mode's string value: torch switches to off, and any
                // other mode, including none, switches to torch. Exceptions from reflection or
                // SetParameters are caught and leave the flash as it was.
                if (parameters.FlashMode == "torch")
                {
                    parameters.FlashMode = "off";
                }
                else
                {
                    parameters.FlashMode = "torch";
                }

                camera.SetParameters(parameters);
            }
            catch (Exception ex)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();

                var errors = new Dictionary<string, string>
                {
                    {
                        method.ReflectedType.FullName,
                        method.ReflectedType.Name
                    }
                };
            }
        }

        [Obsolete]
        protected override void Dispose(bool disposing)
        {
            // When disposing, the detector, camera source, overlay and preview are first released
            // natively; then their .NET wrappers are disposed and the fields set to null. Event
            // handlers are detached afterwards, and this renderer is unregistered from the element
            // only if it is still the registered one. Any exception is written to the console and
            // skips the remaining steps.
            base.Dispose(disposing);

            if (disposing)
            {
                try
                {
                    // Destroys and cleans up the detector and camera object.

                    if (detector != null)
                    {
                        detector.Release();
                    }

                    if (cameraSource != null)
                    {
                        cameraSource.Stop();
                        cameraSource.Release();
                    }
                    if (graphicOverlay != null)
                    {
                        graphicOverlay.Clear();
                    }

                    if (preview != null)
                    {
                        preview.Stop();
                        preview.Release();
                    }

                    graphicBarcodeTrackerFactory?.Dispose();
                    detector?.Dispose();
                    cameraSource?.Dispose();
                    graphicOverlay?.Dispose();
                    preview?.Dispose();
                    graphicBarcodeTrackerFactory = null;
                    detector = null;
                    cameraSource = null;
                    graphicOverlay = null;
                    preview = null;

                    if (buttonFlash != null)
                    {
                        buttonFlash.Click -= ButtonFlash_Click;
                        buttonFlash = null;
                    }

                    if (exitButton != null)
                    {
                        exitButton.Click -= ExitButton_Click;
                        exitButton = null;
                    }

                    if (_playerBeep != null)
                    {
                        _playerBeep?.Dispose();
                        _playerBeep = null;
                    }

                    if (_zoomSlider != null)
                    {
                        _zoomSlider.ProgressChanged -= _zoomSlider_ProgressChanged;
                        _zoomSlider?.Dispose();
                        _zoomSlider = null;
                    }

                    if (Element != null)
                    {
                        Element.OnToggleScanning -= Element_OnToggleScanning;

                        if (Platform.GetRenderer(Element) == this)
                        {
                            Platform.SetRenderer(Element, null);
                        }
                    }
                }
                catch (Exception ex)
                {

                    System.Console.WriteLine(ex.Message);

                    var method = System.Reflection.MethodBase.GetCurrentMethod();

                    var errors = new Dictionary<string, string>
                    {
                        {
                            method.ReflectedType.FullName,
                            method.ReflectedType.Name
                        }
                    };
                }
            }
        }
    }
}
