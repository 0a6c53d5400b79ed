// Stand-in for Xamarin.GooglePlayServices.Vision: camera source, detectors, trackers and processors the head calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Common.Images
{
    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    // A preview frame: its luminance plane and its size.
    public sealed class Frame : Java.Lang.Object
    {
        internal Frame(byte[] luminance, Metadata metadata)
        {
            Luminance = luminance;
            FrameMetadata = metadata;
        }

        internal byte[] Luminance { get; }

        internal Metadata FrameMetadata { get; }

        public Metadata GetMetadata() => FrameMetadata;

        public sealed class Metadata : Java.Lang.Object
        {
            internal Metadata(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }
    }

    public abstract class Detector : Java.Lang.Object
    {
        readonly object gate = new object();
        IProcessor processor;

        public abstract SparseArray Detect(Frame frame);

        public void SetProcessor(IProcessor value)
        {
            lock (gate)
                processor = value;
        }

        public void ReceiveFrame(Frame frame)
        {
            lock (gate)
            {
                // With no processor this stub drops the frame without a word, whereas the real
                // Detector throws an IllegalStateException that asks for SetProcessor first.
                if (processor == null)
                    return;
                processor.ReceiveDetections(new Detections(Detect(frame), frame.GetMetadata()));
            }
        }

        public virtual void Release()
        {
            lock (gate)
            {
                processor?.Release();
                processor = null;
            }
        }

        public sealed class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray detectedItems, Frame.Metadata frameMetadata)
            {
                DetectedItems = detectedItems;
                FrameMetadata = frameMetadata;
            }

            public SparseArray DetectedItems { get; }

            public Frame.Metadata FrameMetadata { get; }
        }

        public interface IProcessor : Android.Runtime.IJavaObject
        {
            void ReceiveDetections(Detections detections);

            void Release();
        }
    }

    public class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int id, Java.Lang.Object item)
        {
        }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }

        public virtual void OnMissing(Detector.Detections detections)
        {
        }

        public virtual void OnDone()
        {
        }
    }

    // Follows one item that SelectFocus picks until it is lost.
    public abstract class FocusingProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly Detector detector;
        readonly Tracker tracker;
        int focusId = -1;

        protected FocusingProcessor(Detector detector, Tracker tracker)
        {
            this.detector = detector;
            this.tracker = tracker;
        }

        public abstract int SelectFocus(Detector.Detections detections);

        public virtual void ReceiveDetections(Detector.Detections detections)
        {
            var items = detections.DetectedItems;
            // Here a focused item that misses a single frame is given up at once, whereas the real
            // FocusingProcessor allows a gap of missing frames, set by SetMaxGapFrames, before it
            // calls OnDone and picks a new focus.
            if (focusId >= 0 && items.Get(focusId) == null)
            {
                tracker.OnMissing(detections);
                tracker.OnDone();
                focusId = -1;
            }
            if (focusId < 0)
            {
                var id = SelectFocus(detections);
                if (id < 0 || items.Get(id) == null)
                    return;
                focusId = id;
                tracker.OnNewItem(id, items.Get(id));
            }
            tracker.OnUpdate(detections, items.Get(focusId));
        }

        public virtual void Release()
        {
            if (focusId >= 0)
                tracker.OnDone();
            focusId = -1;
        }
    }

    // Gives each detected item a tracker of its own from the factory; a tracker is done after the item is missing for more than maxGapFrames frames.
    public sealed class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly IFactory factory;
        readonly int maxGapFrames;
        readonly Dictionary<int, (Tracker tracker, int gap)> trackers = new Dictionary<int, (Tracker, int)>();

        MultiProcessor(IFactory factory, int maxGapFrames)
        {
            this.factory = factory;
            this.maxGapFrames = maxGapFrames;
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            var items = detections.DetectedItems;
            var seen = new HashSet<int>();
            for (var i = 0; i < items.Size(); i++)
            {
                var key = items.KeyAt(i);
                var item = items.Get(key);
                seen.Add(key);
                if (!trackers.TryGetValue(key, out var entry))
                {
                    entry = (factory.Create(item), 0);
                    if (entry.tracker == null)
                        continue;
                    entry.tracker.OnNewItem(key, item);
                }
                trackers[key] = (entry.tracker, 0);
                entry.tracker.OnUpdate(detections, item);
            }
            foreach (var key in trackers.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                var (tracker, gap) = trackers[key];
                if (gap + 1 > maxGapFrames)
                {
                    trackers.Remove(key);
                    tracker.OnDone();
                }
                else
                {
                    trackers[key] = (tracker, gap + 1);
                    tracker.OnMissing(detections);
                }
            }
        }

        public void Release()
        {
            foreach (var entry in trackers.Values)
                entry.tracker.OnDone();
            trackers.Clear();
        }

        public interface IFactory : Android.Runtime.IJavaObject
        {
            Tracker Create(Java.Lang.Object item);
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly IFactory factory;
            int maxGapFrames = 3;

            public Builder(IFactory factory) => this.factory = factory;

            public Builder SetMaxGapFrames(int value)
            {
                maxGapFrames = value;
                return this;
            }

            public MultiProcessor Build() => new MultiProcessor(factory, maxGapFrames);
        }
    }

    // Runs a camera and hands each preview frame to the detector.
    public sealed class CameraSource : Java.Lang.Object
    {
        readonly Context context;
        readonly Detector detector;
        readonly CameraFacing facing;
        readonly int requestedWidth;
        readonly int requestedHeight;
        readonly float requestedFps;
        readonly bool autoFocus;
        readonly string focusMode;
        Android.Hardware.Camera mCamera;

        CameraSource(Builder builder)
        {
            context = builder.Context;
            detector = builder.Detector;
            facing = builder.Facing;
            requestedWidth = builder.Width;
            requestedHeight = builder.Height;
            requestedFps = builder.Fps;
            autoFocus = builder.AutoFocus;
            focusMode = builder.FocusMode;
        }

        public Common.Images.Size PreviewSize { get; private set; }

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            lock (this)
            {
                if (mCamera != null)
                    return this;
                if (surfaceHolder?.Surface == null)
                    throw new Java.IO.IOException("No surface to preview on");
                // When no camera faces the requested way, FirstOrDefault yields id 0 and that
                // camera opens, whereas the real CameraSource fails to start.
                var cameraId = Enumerable.Range(0, Android.Hardware.Camera.NumberOfCameras).FirstOrDefault(i =>
                {
                    var info = new Android.Hardware.Camera.CameraInfo();
                    Android.Hardware.Camera.GetCameraInfo(i, info);
                    return (int)info.Facing == (int)facing;
                });
                var camera = Android.Hardware.Camera.Open(cameraId);
                var parameters = camera.GetParameters();
                // The real CameraSource picks the supported preview size and frame-rate range
                // nearest the request, but this stub hands the request to the camera as it is, so
                // PreviewSize always equals the requested size, whatever the camera supports.
                parameters.SetPreviewSize(requestedWidth, requestedHeight);
                parameters.PreviewFrameRate = (int)Math.Round(requestedFps);
                if (autoFocus && focusMode != null)
                    parameters.FocusMode = focusMode;
                camera.SetParameters(parameters);
                PreviewSize = new Common.Images.Size(requestedWidth, requestedHeight);
                camera.SetPreviewCallback(new PreviewCallback(this, requestedWidth, requestedHeight));
                mCamera = camera;
                camera.StartPreview();
                return this;
            }
        }

        public void Stop()
        {
            Android.Hardware.Camera camera;
            lock (this)
            {
                camera = mCamera;
                mCamera = null;
            }
            if (camera != null)
            {
                camera.StopPreview();
                camera.SetPreviewCallback(null);
                camera.Release();
            }
        }

        public void Release()
        {
            Stop();
            detector.Release();
        }

        sealed class PreviewCallback : Java.Lang.Object, Android.Hardware.Camera.IPreviewCallback
        {
            readonly CameraSource source;
            readonly int width;
            readonly int height;

            public PreviewCallback(CameraSource source, int width, int height)
            {
                this.source = source;
                this.width = width;
                this.height = height;
            }

            public void OnPreviewFrame(byte[] data, Android.Hardware.Camera camera)
            {
                // Every frame is detected synchronously inside the preview callback, whereas the
                // real CameraSource hands frames to its own processing thread and drops those that
                // arrive while it is busy.
                source.detector.ReceiveFrame(new Frame(data, new Frame.Metadata(width, height)));
            }
        }

        public sealed class Builder : Java.Lang.Object
        {
            internal Context Context;
            internal Detector Detector;
            internal CameraFacing Facing = CameraFacing.Back;
            internal int Width = 1024;
            internal int Height = 768;
            internal float Fps = 30;
            internal bool AutoFocus;
            internal string FocusMode;

            public Builder(Context context, Detector detector)
            {
                Context = context;
                Detector = detector ?? throw new ArgumentException("No detector supplied.");
            }

            public Builder SetFacing(CameraFacing facing)
            {
                Facing = facing;
                return this;
            }

            public Builder SetRequestedPreviewSize(int width, int height)
            {
                Width = width;
                Height = height;
                return this;
            }

            public Builder SetRequestedFps(float fps)
            {
                Fps = fps;
                return this;
            }

            public Builder SetAutoFocusEnabled(bool enabled)
            {
                AutoFocus = enabled;
                return this;
            }

            public Builder SetFocusMode(string mode)
            {
                FocusMode = mode;
                return this;
            }

            public CameraSource Build() => new CameraSource(this);
        }
    }
}
