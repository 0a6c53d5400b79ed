/*
 * The camera's surface view. It keeps a scan area in preview coordinates and draws it as a green
 * outline, scaled to the view's pixels.
 */
using Android.Content;
using Android.Gms.Vision;
using Android.Graphics;
using Android.Views;

namespace BarcodeScanner.Droid
{
    // The camera's surface; draws the scan band (area of interest) over the preview.
    public class SurfaceViewWithOverlay : SurfaceView
    {
        CameraSource mCameraSource;
        Rect mAreaOfInterest;
        float mScaleX = 1.0f;
        float mScaleY = 1.0f;
        /// <summary>
        /// Built once, so OnDraw does not allocate.
        /// </summary>
        readonly Paint mPaint;

        public SurfaceViewWithOverlay(Context context) : base(context)
        {
            mPaint = new Paint();
            mPaint.Color = Color.Green;
            mPaint.SetStyle(Paint.Style.Stroke);
            mPaint.StrokeWidth = 3.0f;
        }

        public void SetCamera(CameraSource cameraSource)
        {
            mCameraSource = cameraSource;
        }

        // Scale from preview coordinates to the surface's pixels.
        public void SetScaleX(int width, int previewWidth)
        {
            // A zero preview width gives a scale of 1. For example, a 1080-pixel surface over a
            // 1920 preview gives 0.5625.
            mScaleX = previewWidth == 0 ? 1.0f : (float)width / previewWidth;
        }

        public void SetScaleY(int height, int previewHeight)
        {
            mScaleY = previewHeight == 0 ? 1.0f : (float)height / previewHeight;
        }

        public void SetAreaOfInterest(Rect areaOfInterest)
        {
            mAreaOfInterest = areaOfInterest;
            // PostInvalidate is used because the area may be set from a thread other than the UI
            // thread.
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // No outline is drawn until both a camera and an area have been given.
            if (mCameraSource == null || mAreaOfInterest == null)
            {
                return;
            }

            // Each edge is scaled on its own axis, so the outline keeps its place when the preview
            // and the surface have different aspect ratios.
            canvas.DrawRect(mAreaOfInterest.Left * mScaleX, mAreaOfInterest.Top * mScaleY, mAreaOfInterest.Right * mScaleX, mAreaOfInterest.Bottom * mScaleY, mPaint);
        }
    }
}
