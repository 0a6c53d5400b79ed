// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init and FormsAppCompatActivity: the platform services of this host and the registrations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        // The app's private folder: files/ under the user's data folder, one per package.
        internal static string FilesDir
        {
            get
            {
                var dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create),
                    Android.App.Application.ResourceClass?.Namespace ?? "app", "files");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            // A phone screen of 360 x 640 dp at 3 pixels per dp, held upright.
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties live in a file of the app's private folder.
        sealed class Deserializer : IDeserializer
        {
            static string StoreFile => Path.Combine(FilesDir, "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                return Task.Run(() =>
                {
                    if (!File.Exists(StoreFile))
                        return (IDictionary<string, object>)null;
                    using (var stream = File.OpenRead(StoreFile))
                        return (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                });
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var copy = new Dictionary<string, object>(properties);
                return Task.Run(() =>
                {
                    using (var stream = File.Create(StoreFile))
                        new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, copy);
                });
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly Handler MainHandler = new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

            /// <summary>
            /// The theme is fixed at Light, unlike Xamarin.Forms on Android, which follows the
            /// device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => Crc64(input);

            public string GetMD5Hash(string input) => Crc64(input);

            static string Crc64(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            // Android's text sizes in dp.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            /// <summary>
            /// Every name gives Color.Default, unlike Xamarin.Forms on Android, which looks the
            /// name up among the platform's colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStreamAsync();
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(FilesDir);

            /// <summary>
            /// Only a line is written to standard error; no activity is started, unlike Android,
            /// where the URI opens in another app.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.Error.WriteLine("Intent ACTION_VIEW " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainHandler.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication() => Looper.MainLooper.Quit();

            // A view's natural size: its text at the platform's text sizes, or a touch target.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Sizes are estimated from the text instead of measuring a native view. At 8 per
                // character plus 16, "Hello" under a width constraint of 200 gives a width of 56
                // and a height of 24 × ceil(40 / 184) = 24. A view without text gets 48 × 48.
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder;
                var width = text == null ? 48 : Math.Min(widthConstraint, text.Length * 8 + 16);
                var height = text == null ? 48 : 24 * Math.Ceiling(text.Length * 8 / Math.Max(1, widthConstraint - 16));
                return new SizeRequest(new Size(width, Math.Max(24, height)));
            }
        }

        sealed class AndroidTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class FolderStorage : IIsolatedStorageFile
        {
            readonly string root;

            public FolderStorage(string root) => this.root = root;

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult((Stream)new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The activity that shows a Forms application; the host's screen reads Application from it.
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static event Action<FormsAppCompatActivity> ApplicationLoaded;

        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            Application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            ApplicationLoaded?.Invoke(this);
            application.SendStart();
        }
    }
}
