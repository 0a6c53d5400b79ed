/*
 * Subclasses the Mobile Vision focusing processor, which passes detections to the single tracker
 * chosen by SelectFocus. Here ReceiveDetections replaces the base handling and only walks the
 * detected items. SelectFocus returns -1 for every input, and Release calls the base release
 * before writing to the console.
 */
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Util;
using Java.Lang;
using System;
using Console = System.Console;

namespace BarcodeScanner.Droid
{
    public class CentralBarcodeFocusingProcessor : FocusingProcessor
    {
        public CentralBarcodeFocusingProcessor(Detector detector, Tracker tracker) : base(detector, tracker)
        {
        }

        public override void ReceiveDetections(Detector.Detections detections)
        {
            if (detections.DetectedItems.Size() > 0)
            {
                SparseArray items = detections.DetectedItems;

                // Items are visited by position and then fetched by key, because SparseArray keys
                // are detection ids and need not be contiguous.
                for (int i = 0; i < items.Size(); ++i)
                {
                    int key = items.KeyAt(i);
                    var b = (Barcode)items.Get(key);
                }

                var frameMetadata = detections.FrameMetadata;
            }
        }

        public override int SelectFocus(Detector.Detections detections)
        {
            SparseArray barcodes = detections.DetectedItems;
            var frameMetadata = detections.FrameMetadata;

            int index = -1;
            for (int i = 0; i < barcodes.Size(); ++i)
            {
                int key = barcodes.KeyAt(i);
                var b = (Barcode)barcodes.Get(key);
            }
            return index;
        }

        public override void Release()
        {
            base.Release();
            Console.WriteLine("test");
        }
    }
}
