/*
 * A ViewGroup hosting one SurfaceViewWithOverlay, on which a Mobile Vision CameraSource draws its
 * preview. Starting depends on two flags: Start records a start request, the surface callback
 * records that the surface exists, and StartIfReady begins the camera only when both are set, then
 * clears the request. OnLayout and SurfaceCreated each retry StartIfReady. SurfaceChanged scales
 * the surface to cover the view and sets an area of interest. isAlive follows Start and Stop, and
 * the renderer reads it to decide whether to restart.
 */
using System;
using Android.Content;
using Android.Gms.Common.Images;
using Android.Gms.Vision;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.IO;
using Size = Android.Gms.Common.Images.Size;
using Android.Graphics;
using Android.Widget;

namespace BarcodeScanner.Droid
{
    public class CameraSourcePreview : ViewGroup
    {
        const String TAG = "CameraSourcePreview";

        Context mContext;
        public SurfaceViewWithOverlay mSurfaceView;
        bool mStartRequested;
        public bool SurfaceAvailable { get; set; }
        public bool isAlive;
        public CameraSource mCameraSource;
        SeekBar _seekBar;
        /// <summary>
        /// Margins cut from each side of the area of interest, in percent: 10% of its width at left
        /// and right, and 42% of its height at top and bottom. That leaves a central band 80% wide
        /// and 16% high.
        /// </summary>
        int AreaOfInterestMargin_PercentOfWidth = 10;
        int AreaOfInterestMargin_PercentOfHeight = 42;
        /// <summary>
        /// Degrees between the back camera sensor and the display, set by OnLayout and read by
        /// SurfaceChanged. It stays -1 until OnLayout runs, or when there is no back camera.
        /// </summary>
        public int orientation = -1;
        GraphicOverlay mOverlay;
        /// <summary>
        /// Both constructors create the surface view and hook its holder callback before adding it
        /// as a child, so surface events reach this preview.
        /// </summary>
        [Obsolete]
        public CameraSourcePreview(Context context) : base(context)
        {
            mContext = context;
            mStartRequested = false;
            SurfaceAvailable = false;

            mSurfaceView = new SurfaceViewWithOverlay(context);
            mSurfaceView?.Holder?.AddCallback(new SurfaceCallback(this));
            AddView(mSurfaceView);
        }

        [Obsolete]
        public CameraSourcePreview(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mContext = context;
            mStartRequested = false;
            SurfaceAvailable = false;

            mSurfaceView = new SurfaceViewWithOverlay(context);
            mSurfaceView?.Holder?.AddCallback(new SurfaceCallback(this));
            AddView(mSurfaceView);
        }

        [Obsolete]
        public void Start(CameraSource cameraSource)
        {
            // A null source stops the current camera first; the field then becomes null and
            // nothing else happens.
            if (cameraSource == null)
            {
                Stop();
            }

            mCameraSource = cameraSource;

            if (mCameraSource != null)
            {
                // isAlive becomes true even when the surface is not ready yet. In that case the
                // camera starts later, from SurfaceCreated or OnLayout.
                mStartRequested = true;
                StartIfReady();
                mSurfaceView.SetCamera(cameraSource);
                isAlive = true;
            }
        }

        [Obsolete]
        public void Start(CameraSource cameraSource, GraphicOverlay overlay, SeekBar seekBar)
        {
            // The overlay and slider must be stored before Start, because StartIfReady reads the
            // overlay and SurfaceCreated reads the slider.
            _seekBar = seekBar;
            mOverlay = overlay;
            Start(cameraSource);
        }

        public void Stop()
        {
            // Only stops the source and keeps the reference, so a later Start or SurfaceCreated
            // can start it again; Release is what drops it.
            if (mCameraSource != null)
            {
                mCameraSource.Stop();
                isAlive = false;
            }
        }

        public void Release()
        {
            if (mCameraSource != null)
            {
                mCameraSource.Release();
                mCameraSource = null;
            } 

            mSurfaceView?.Holder?.Surface?.Release();
        }

        public void StartIfReady()
        {
            // Needs both a pending request and a live surface. In portrait the overlay gets the
            // preview size with the shorter side as width, so 1920×1080 becomes 1080×1920; in
            // landscape the size is passed unchanged. Clearing mStartRequested keeps later layout
            // passes from starting the camera twice.
            if (mStartRequested && SurfaceAvailable)
            {
                mCameraSource.Start(mSurfaceView.Holder);
                if (mOverlay != null)
                {
                    Size size = mCameraSource.PreviewSize;
                    int min = Math.Min(size.Width, size.Height);
                    int max = Math.Max(size.Width, size.Height);
                    if (IsPortraitMode())
                    {
                        // Swap width and height sizes when in portrait, since it will be rotated by
                        // 90 degrees
                        mOverlay.SetImageSourceInfo(min, max);
                    }
                    else
                    {
                        mOverlay.SetImageSourceInfo(max, min);
                    }
                    mOverlay.Clear();
                }

                mStartRequested = false;
            }
        }
        [Obsolete]
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Every child is laid out to fill the whole view. The camera is then started if ready
            // and the sensor-to-display rotation is recomputed; failures are only logged.
            int width = 16;
            int height = 9;
            if (mCameraSource != null)
            {
                Size size = mCameraSource.PreviewSize;
                if (size != null)
                {
                    width = size.Width;
                    height = size.Height;
                }
            }

            // Swap width and height sizes when in portrait, since it will be rotated 90 degrees
            if (IsPortraitMode())
            {
                int tmp = width;
                width = height;
                height = tmp;
            }


            int layoutWidth = right - left;
            int layoutHeight = bottom - top;

            // Computes height and width for potentially doing fit width.
            int childWidth = layoutWidth;
            int childHeight = layoutHeight;
            // If height is too tall using fit width, does fit height instead.
            if (childHeight > layoutHeight)
            {
                childHeight = layoutHeight;
                childWidth = layoutWidth;
            }
            for (int i = 0; i < ChildCount; ++i)
            {
                GetChildAt(i).Layout(0, 0, childWidth, childHeight);
            }

            try
            {
                StartIfReady();
                orientation = CameraOrientation();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Could not start camera source.", ex);
            }
        }


        #region CameraOrientation
        /// <summary>
        /// Any orientation other than Landscape or Portrait, such as Undefined, counts as
        /// landscape.
        /// </summary>
        bool IsPortraitMode()
        {
            var orientation = mContext.Resources.Configuration.Orientation;
            if (orientation == Android.Content.Res.Orientation.Landscape)
            {
                return false;
            }
            if (orientation == Android.Content.Res.Orientation.Portrait)
            {
                return true;
            }

            Log.Debug(TAG, "isPortraitMode returning false by default");
            return false;
        }

        /// <summary>
        /// Converts the display rotation to degrees and combines it with the first back-facing
        /// camera's sensor orientation as (sensor − display + 360) % 360, so a sensor at 90 with
        /// the display at 270 gives 180. The result is always based on a back camera, whichever
        /// facing was chosen, and is -1 when there is none.
        /// </summary>
        [Obsolete]
        public int CameraOrientation()
        {
            Display display = Android.Runtime.Extensions.JavaCast<IWindowManager>(Context.GetSystemService(Context.WindowService)).DefaultDisplay;
            int rotation = 0;
            switch (display.Rotation)
            {
                case SurfaceOrientation.Rotation0: rotation = 0; break;
                case SurfaceOrientation.Rotation90: rotation = 90; break;
                case SurfaceOrientation.Rotation180: rotation = 180; break;
                case SurfaceOrientation.Rotation270: rotation = 270; break;
            }

            for (int i = 0; i < Android.Hardware.Camera.NumberOfCameras; i++)
            {
                Android.Hardware.Camera.CameraInfo info = new Android.Hardware.Camera.CameraInfo();
                Android.Hardware.Camera.GetCameraInfo(i, info);
                if (info.Facing == Android.Hardware.CameraFacing.Back)
                {
                    return (info.Orientation - rotation + 360) % 360;
                }
            }

            return -1;
        }


        private class SurfaceCallback : Java.Lang.Object, ISurfaceHolderCallback
        {
            public SurfaceCallback(CameraSourcePreview parent)
            {
                Parent = parent;
            }

            public CameraSourcePreview Parent { get; private set; }

            [Obsolete]
            public void SurfaceCreated(ISurfaceHolder surface)
            {
                // Setting both flags means a surface recreated after SurfaceDestroyed restarts the
                // camera. The slider range then becomes 0 to the camera's MaxZoom. Without an open
                // camera the range is left alone, and errors, including a slider that was never
                // supplied, are logged.
                Parent.SurfaceAvailable = true;
                Parent.mStartRequested = true;
                try
                {
                    if (Parent.mCameraSource != null)
                    {
                        Parent.StartIfReady();
                    } 

                    var camera = CameraInfo.GetCamera(Parent.mCameraSource);

                    if (camera == null)
                    {
                        return;
                    }

                    var parameters = camera.GetParameters();


                    Parent._seekBar.Min = 0;
                    Parent._seekBar.Max = parameters.MaxZoom;
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "Could not start camera source.", ex);
                }
            }

            public void SurfaceDestroyed(ISurfaceHolder surface)
            {
                Parent.SurfaceAvailable = false;
                // The surface is marked gone before stopping, so StartIfReady cannot start on a
                // destroyed surface.
                Parent.Stop();
            }

            public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
            {
                try
                {
                    if (Parent?.mCameraSource == null)
                    {
                        return;
                    }

                    // The preview aspect ratio as displayed is width/height at 0 or 180 degrees
                    // and height/width at 90 or 270. The surface is stretched along one axis to
                    // cover the screen: at orientation 90, a 1920×1080 preview gives 0.5625
                    // against 0.4615 for a 1080×2340 surface, so scaleX = 1.219 and scaleY = 1.
                    float currentAspectRatio = 0f;
                    switch (Parent.orientation)
                    {
                        case 0:
                        case 180:
                            currentAspectRatio = (float)Parent.mCameraSource.PreviewSize.Width / (float)Parent.mCameraSource.PreviewSize.Height;
                            break;
                        case 90:
                        case 270:
                            currentAspectRatio = (float)Parent.mCameraSource.PreviewSize.Height / (float)Parent.mCameraSource.PreviewSize.Width;
                            break;
                    }
                    float ScreenAspectRatio = (float)Parent.mSurfaceView.Width / (float)Parent.mSurfaceView.Height;
                    float scaleX = 0f;
                    float scaleY = 0f;
                    if (currentAspectRatio < ScreenAspectRatio)
                    {
                        scaleX = 1;
                        scaleY = ScreenAspectRatio / currentAspectRatio;
                    }
                    else
                    {
                        scaleX = currentAspectRatio / ScreenAspectRatio;
                        scaleY = 1;
                    }
                    // The area of interest uses the preview's height as its width and its width as
                    // its height. For a 1920×1080 preview the truncated margins are 108 and 806,
                    // giving the rect (108, 806, 972, 1114). Exceptions here are swallowed.
                    var areaOfInterestWidth = Parent.mCameraSource.PreviewSize.Height;
                    var areaOfInterestHeight = Parent.mCameraSource.PreviewSize.Width;

                    Parent.mSurfaceView.SetScaleX(width, areaOfInterestWidth);
                    Parent.mSurfaceView.SetScaleY(height, areaOfInterestHeight);

                    var horizontal = Parent.AreaOfInterestMargin_PercentOfWidth * areaOfInterestWidth / 100;
                    var vertical = Parent.AreaOfInterestMargin_PercentOfHeight * areaOfInterestHeight / 100;
                    Parent.mSurfaceView.SetAreaOfInterest(new Rect(
                                            horizontal,
                                            vertical,
                             areaOfInterestWidth - horizontal,
                             areaOfInterestHeight - vertical
                    ));

                    Parent.mSurfaceView.ScaleX = scaleX;
                    Parent.mSurfaceView.ScaleY = scaleY;
                }
                catch (Exception ex)
                {

                }
            }
        }
        #endregion
    }
}
