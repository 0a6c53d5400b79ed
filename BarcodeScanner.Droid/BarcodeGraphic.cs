/*
 * Draws one detected barcode on the camera overlay: a white outlined rectangle around the code
 * and, above its top-left corner, a white filled label holding the raw value in black text.
 * UpdateBarcode stores the latest barcode and message and then calls PostInvalidate. Draw reads
 * that stored barcode and draws nothing until one has been set. The paints are built once in the
 * constructor and reused on every draw.
 */
using System;
using Android.Gms.Vision.Barcodes;
using BarcodeScanner.Helpers;

namespace BarcodeScanner.Droid
{
    internal class BarcodeGraphic : GraphicOverlay.Graphic
    {
        /// <summary>
        /// Shared by all instances: each construction moves it forward by one, modulo the four
        /// colours, so successive graphics get 1, 2, 3, 0, 1 and so on.
        /// </summary>
        static int mCurrentColorIndex = 0;

        public int Id { get; set; }

        private float TEXT_SIZE = 50.0f;
        private float STROKE_WIDTH = 3.0f;
        readonly Android.Graphics.Color[] COLOR_CHOICES = {
            Android.Graphics.Color.White,
            Android.Graphics.Color.Yellow,
            Android.Graphics.Color.Red,
            Android.Graphics.Color.Green,
        };
        String mMessage = string.Empty;
        private Android.Graphics.Paint rectPaint;
        private Android.Graphics.Paint barcodePaint;
        Barcode barcode;

        private Android.Graphics.Paint labelPaint;

        public BarcodeGraphic(GraphicOverlay overlay) : base(overlay)
        {
            mCurrentColorIndex = (mCurrentColorIndex + 1) % COLOR_CHOICES.Length;
            var selectedColor = COLOR_CHOICES[mCurrentColorIndex];

            rectPaint = new Android.Graphics.Paint();
            rectPaint.Color = Android.Graphics.Color.White;

            rectPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            rectPaint.StrokeWidth = 4.0f;

            // Instantiates the paint for drawing number/ string.
            barcodePaint = new Android.Graphics.Paint();
            barcodePaint.Color = Android.Graphics.Color.Black;
            barcodePaint.TextSize = 54.0f;

            // Instantiates the paint for box behind number/ string.
            labelPaint = new Android.Graphics.Paint();
            labelPaint.Color = Android.Graphics.Color.White;
            labelPaint.SetStyle(Android.Graphics.Paint.Style.Fill);
        }
        public void UpdateBarcode(Barcode barcode, string message, int colorIndex)
        {

            System.Console.WriteLine("Barcode Format: {0}", barcode.Format);
            System.Console.WriteLine("Value Format: {0}", barcode.ValueFormat);

            mMessage = message;
            this.barcode = barcode;
            PostInvalidate();
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            if (barcode == null)
            {
                return;
            }

            // The bounding box is in camera-frame coordinates, so each edge goes through
            // TranslateX or TranslateY before it is drawn on the canvas.
            var box = new Android.Graphics.RectF(barcode.BoundingBox);
            box.Left = TranslateX(box.Left);
            box.Top = TranslateY(box.Top);
            box.Right = TranslateX(box.Right);
            box.Bottom = TranslateY(box.Bottom);

            canvas.DrawRect(box, rectPaint);

            // Preparation of parameters for printing string
            var rawValueHeight = TEXT_SIZE + (2 * STROKE_WIDTH);

            // The label height is TEXT_SIZE plus one stroke width on each side, 50 + 2 × 3 = 56.
            // With a measured text width of 200, the label runs from box.Left − 3 to box.Left +
            // 206 and ends at the box's top edge.
            float rawValueWidth = barcodePaint.MeasureText(barcode.RawValue);

            // Process to print boxes and strings over the scanned barcode
            canvas.DrawRect(
                box.Left - STROKE_WIDTH, // Left
                box.Top - rawValueHeight, // Top
                box.Left + rawValueWidth + (2 * STROKE_WIDTH), // Right
                box.Top, // bottom
                labelPaint
            );

            // The text baseline sits 3 pixels above the box top, which keeps the text inside the
            // 56-pixel label.
            canvas.DrawText(
                barcode.RawValue, // String to be printed
                box.Left, // Left position of the string
                box.Top - STROKE_WIDTH, // Bottom position of the string
                barcodePaint
            );
        }
    }
}
