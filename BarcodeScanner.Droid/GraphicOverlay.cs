/*
 * Keeps a set of graphics and draws them over the camera preview. Graphics are added and removed
 * from other threads while OnDraw runs on the UI thread, so every access goes through one lock.
 * Each OnDraw derives the scale from the view size and the preview size given in
 * SetImageSourceInfo. Graphics read that scale through TranslateX and TranslateY while they draw.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace BarcodeScanner.Droid
{
    // Draws the graphics of the detected barcodes over the camera preview, scaled from preview
    // coordinates to view coordinates.
    public class GraphicOverlay : View
    {
        /// <summary>
        /// Guards the graphic set, the preview size and the scale factors.
        /// </summary>
        readonly object mLock = new object();
        /// <summary>
        /// A set, so adding the same graphic twice keeps one copy.
        /// </summary>
        readonly HashSet<Graphic> mGraphics = new HashSet<Graphic>();
        int mPreviewWidth;
        int mPreviewHeight;
        /// <summary>
        /// Stays 1 until a preview size is known, so coordinates pass through unscaled.
        /// </summary>
        float mWidthScaleFactor = 1.0f;
        float mHeightScaleFactor = 1.0f;

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Clear()
        {
            lock (mLock)
            {
                mGraphics.Clear();
            }
            // PostInvalidate rather than Invalidate, because these calls may come from threads
            // other than the UI thread.
            PostInvalidate();
        }

        public void Add(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Add(graphic);
            }
            PostInvalidate();
        }

        public void Remove(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Remove(graphic);
            }
            PostInvalidate();
        }

        public bool Contains(Graphic graphic)
        {
            lock (mLock)
            {
                return mGraphics.Contains(graphic);
            }
        }

        // Size of the camera preview the graphics' coordinates refer to.
        public void SetImageSourceInfo(int previewWidth, int previewHeight)
        {
            lock (mLock)
            {
                mPreviewWidth = previewWidth;
                mPreviewHeight = previewHeight;
            }
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            lock (mLock)
            {
                // With no preview size yet, the previous factors are kept and no division by zero
                // occurs.
                if (mPreviewWidth != 0 && mPreviewHeight != 0)
                {
                    // For example, a view 1080 wide over a 720-wide preview gives 1.5, so a
                    // preview x of 100 is drawn at 150.
                    mWidthScaleFactor = (float)Width / mPreviewWidth;
                    mHeightScaleFactor = (float)Height / mPreviewHeight;
                }

                // Drawing inside the lock keeps the set from changing during the loop.
                foreach (var graphic in mGraphics)
                {
                    graphic.Draw(canvas);
                }
            }
        }

        public abstract class Graphic
        {
            readonly GraphicOverlay mOverlay;

            protected Graphic(GraphicOverlay overlay)
            {
                mOverlay = overlay;
            }

            public abstract void Draw(Canvas canvas);

            public float TranslateX(float x)
            {
                // Uses the factor from the most recent OnDraw.
                return x * mOverlay.mWidthScaleFactor;
            }

            public float TranslateY(float y)
            {
                return y * mOverlay.mHeightScaleFactor;
            }

            public void PostInvalidate()
            {
                mOverlay.PostInvalidate();
            }
        }
    }
}
