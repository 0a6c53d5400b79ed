// Stand-in for Xamarin.GooglePlayServices.Vision's barcode detector: it decodes preview frames with ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using ZXing;

namespace Android.Gms.Vision.Barcodes
{
    [Flags]
    public enum BarcodeFormat
    {
        AllFormats = 0,
        Code128 = 1,
        Code39 = 2,
        Code93 = 4,
        Codabar = 8,
        DataMatrix = 16,
        Ean13 = 32,
        Ean8 = 64,
        Itf = 128,
        QrCode = 256,
        UpcA = 512,
        UpcE = 1024,
        Pdf417 = 2048,
        Aztec = 4096,
    }

    public sealed class Barcode : Java.Lang.Object
    {
        public const int Product = 5;
        public const int Text = 7;

        public int Format { get; internal set; }

        public int ValueFormat { get; internal set; }

        public Rect BoundingBox { get; internal set; }

        public string RawValue { get; internal set; }
    }

    public sealed class BarcodeDetector : Detector
    {
        static readonly Dictionary<BarcodeFormat, ZXing.BarcodeFormat> Formats = new Dictionary<BarcodeFormat, ZXing.BarcodeFormat>
        {
            { BarcodeFormat.Code128, ZXing.BarcodeFormat.CODE_128 },
            { BarcodeFormat.Code39, ZXing.BarcodeFormat.CODE_39 },
            { BarcodeFormat.Code93, ZXing.BarcodeFormat.CODE_93 },
            { BarcodeFormat.Codabar, ZXing.BarcodeFormat.CODABAR },
            { BarcodeFormat.DataMatrix, ZXing.BarcodeFormat.DATA_MATRIX },
            { BarcodeFormat.Ean13, ZXing.BarcodeFormat.EAN_13 },
            { BarcodeFormat.Ean8, ZXing.BarcodeFormat.EAN_8 },
            { BarcodeFormat.Itf, ZXing.BarcodeFormat.ITF },
            { BarcodeFormat.QrCode, ZXing.BarcodeFormat.QR_CODE },
            { BarcodeFormat.UpcA, ZXing.BarcodeFormat.UPC_A },
            { BarcodeFormat.UpcE, ZXing.BarcodeFormat.UPC_E },
            { BarcodeFormat.Pdf417, ZXing.BarcodeFormat.PDF_417 },
            { BarcodeFormat.Aztec, ZXing.BarcodeFormat.AZTEC },
        };

        readonly BarcodeReaderGeneric reader;
        // Tracking ids of the values seen in the last frame; a value seen again keeps its id.
        Dictionary<string, int> trackingIds = new Dictionary<string, int>();
        int nextId;
        byte[] lastFrame;
        Result[] lastResults;

        BarcodeDetector(BarcodeFormat formats)
        {
            reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = Formats.Where(f => formats == BarcodeFormat.AllFormats || formats.HasFlag(f.Key)).Select(f => f.Value).ToList();
        }

        public override SparseArray Detect(Frame frame)
        {
            var metadata = frame.GetMetadata();
            // A frame with the same pixels as the last one gives the same barcodes.
            if (!ReferenceEquals(frame.Luminance, lastFrame))
            {
                lastFrame = frame.Luminance;
                var source = new RGBLuminanceSource(frame.Luminance, metadata.Width, metadata.Height, RGBLuminanceSource.BitmapFormat.Gray8);
                lastResults = reader.DecodeMultiple(source) ?? new Result[0];
            }
            var items = new SparseArray();
            var ids = new Dictionary<string, int>();
            foreach (var result in lastResults)
            {
                var format = Formats.First(f => f.Value == result.BarcodeFormat).Key;
                var key = format + ":" + result.Text;
                if (ids.ContainsKey(key))
                    continue;
                if (!trackingIds.TryGetValue(key, out var id))
                    id = nextId++;
                ids[key] = id;
                // The box comes from ZXing's result points, not from the code's corners as in the
                // real detector, so a one-dimensional code, which usually yields two points on one
                // row, gets an almost flat box.
                var xs = result.ResultPoints.Select(p => (int)p.X).DefaultIfEmpty(0).ToList();
                var ys = result.ResultPoints.Select(p => (int)p.Y).DefaultIfEmpty(0).ToList();
                // The real detector sorts values into many value formats, such as URL, ISBN or
                // contact info, but here EAN and UPC codes give Product and every other format
                // gives Text.
                items.Put(id, new Barcode
                {
                    Format = (int)format,
                    ValueFormat = format == BarcodeFormat.Ean13 || format == BarcodeFormat.Ean8 || format == BarcodeFormat.UpcA || format == BarcodeFormat.UpcE ? Barcode.Product : Barcode.Text,
                    BoundingBox = new Rect(xs.Min(), ys.Min(), xs.Max(), ys.Max()),
                    RawValue = result.Text,
                });
            }
            trackingIds = ids;
            return items;
        }

        public sealed class Builder : Java.Lang.Object
        {
            BarcodeFormat formats = BarcodeFormat.AllFormats;

            public Builder(Context context)
            {
            }

            public Builder SetBarcodeFormats(BarcodeFormat value)
            {
                formats = value;
                return this;
            }

            public BarcodeDetector Build() => new BarcodeDetector(formats);
        }
    }
}
