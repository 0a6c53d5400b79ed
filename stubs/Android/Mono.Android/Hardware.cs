// Stand-in for Mono.Android's Android.Hardware.Camera: the host's cameras look at an image file the user points them at.
using System;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android.Hardware
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    [Android.Runtime.Register("android/hardware/Camera")]
    public sealed class Camera : Java.Lang.Object
    {
        static string scene;
        static int sceneVersion;
        static int previewingCount;
        static int framesOfScene;

        readonly int cameraId;
        Parameters parameters = new Parameters();
        IPreviewCallback previewCallback;
        Thread previewThread;
        volatile bool previewing;
        byte[] frame;
        int frameVersion = -1;

        Camera(int cameraId) => this.cameraId = cameraId;

        // A back camera and a front one, as on most phones.
        public static int NumberOfCameras => 2;

        // What every camera of the host sees: an image file, or nothing.
        public static string Scene => scene;

        // How many cameras show a preview now.
        public static int Previewing => Volatile.Read(ref previewingCount);

        public static void PointAt(string imagePath)
        {
            if (imagePath != null && !System.IO.File.Exists(imagePath))
                throw new System.IO.FileNotFoundException(imagePath);
            scene = imagePath;
            Interlocked.Exchange(ref framesOfScene, 0);
            Interlocked.Increment(ref sceneVersion);
        }

        // Waits until a previewing camera has handed a frame of the current scene on, if one previews.
        public static void WaitForFrame(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Previewing > 0 && Volatile.Read(ref framesOfScene) == 0 && DateTime.UtcNow < end)
                Thread.Sleep(20);
        }

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
        {
            cameraInfo.Facing = cameraId == 0 ? CameraFacing.Back : CameraFacing.Front;
            // Phone sensors sit sideways: 90 degrees for the back camera, 270 for the front one.
            cameraInfo.Orientation = cameraId == 0 ? 90 : 270;
        }

        /// <summary>
        /// A new Camera is made on every call, even for a camera that is already open, unlike
        /// Android, which throws when the camera is in use.
        /// </summary>
        public static Camera Open(int cameraId)
        {
            if (cameraId < 0 || cameraId >= NumberOfCameras)
                throw new ArgumentOutOfRangeException(nameof(cameraId));
            return new Camera(cameraId);
        }

        public Parameters GetParameters() => parameters.Copy();

        /// <summary>
        /// Any values are taken as they are, such as a Zoom above MaxZoom, unlike Android, which
        /// throws on parameters the camera rejects.
        /// </summary>
        public void SetParameters(Parameters value) => parameters = value.Copy();

        public void SetPreviewCallback(IPreviewCallback callback) => previewCallback = callback;

        public void StartPreview()
        {
            if (previewing)
                return;
            previewing = true;
            Interlocked.Increment(ref previewingCount);
            previewThread = new Thread(PreviewLoop) { IsBackground = true, Name = "Camera" + cameraId };
            previewThread.Start();
        }

        public void StopPreview()
        {
            if (previewing)
                Interlocked.Decrement(ref previewingCount);
            previewing = false;
            if (previewThread != null && previewThread != Thread.CurrentThread)
                previewThread.Join();
            previewThread = null;
        }

        /// <summary>
        /// After Release the camera can still start a preview again, unlike Android, where a
        /// released Camera throws on further calls.
        /// </summary>
        public void Release() => StopPreview();

        // Delivers the luminance plane (NV21's Y) of what the camera sees at the preview size and frame rate.
        void PreviewLoop()
        {
            while (previewing)
            {
                var p = parameters;
                var version = Volatile.Read(ref sceneVersion);
                // The buffer holds width × height bytes and arrives on this camera's own
                // background thread, unlike Android, which hands over NV21 buffers of width ×
                // height × 3 / 2 bytes on the looper thread that opened the camera.
                previewCallback?.OnPreviewFrame(CurrentFrame(p.PreviewWidth, p.PreviewHeight), this);
                if (version == Volatile.Read(ref sceneVersion))
                    Interlocked.Increment(ref framesOfScene);
                Thread.Sleep(1000 / Math.Max(1, p.PreviewFrameRate));
            }
        }

        byte[] CurrentFrame(int width, int height)
        {
            var version = Volatile.Read(ref sceneVersion);
            if (version != frameVersion)
            {
                frameVersion = version;
                var path = scene;
                // Pointed at nothing, the camera sees an even grey.
                frame = new byte[width * height];
                Array.Fill(frame, (byte)128);
                if (path != null)
                {
                    using (var image = Image.Load<L8>(path))
                    {
                        image.Mutate(x => x.Resize(new ResizeOptions { Size = new Size(width, height), Mode = ResizeMode.Pad, PadColor = SixLabors.ImageSharp.Color.White }));
                        var data = new byte[width * height];
                        image.CopyPixelDataTo(data);
                        frame = data;
                    }
                }
            }
            return frame;
        }

        public interface IPreviewCallback : Android.Runtime.IJavaObject
        {
            void OnPreviewFrame(byte[] data, Camera camera);
        }

        public sealed class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing { get; set; }

            public int Orientation { get; set; }
        }

        public sealed class Parameters : Java.Lang.Object
        {
            public const string FocusModeContinuousVideo = "continuous-video";

            public bool IsZoomSupported => true;

            public int MaxZoom => 99;

            public int Zoom { get; set; }

            public string FlashMode { get; set; } = "off";

            public string FocusMode { get; set; } = "auto";

            public int PreviewWidth { get; private set; } = 1920;

            public int PreviewHeight { get; private set; } = 1080;

            public int PreviewFrameRate { get; set; } = 30;

            public void SetPreviewSize(int width, int height)
            {
                PreviewWidth = width;
                PreviewHeight = height;
            }

            internal Parameters Copy() => (Parameters)MemberwiseClone();
        }
    }
}
