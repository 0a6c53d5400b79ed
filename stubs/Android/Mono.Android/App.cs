// Stand-in for Mono.Android's Android.App, Android.OS and Android.Content types the head calls: the app, its main looper and its package.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    // The installed package: its folder holds assets/ and res/, its Resource class numbers the resources.
    public class Application : Context
    {
        public static Context Context { get; private set; }

        public static string PackageDir { get; private set; }

        public static Type ResourceClass { get; private set; }

        // Called by the launcher before the first activity starts.
        public static void Install(string packageDir, Type resourceClass)
        {
            PackageDir = packageDir;
            ResourceClass = resourceClass;
            Context = new Application();
        }

        // The name of resource id in Resource.<kind>, as aapt gave it.
        public static string ResourceName(string kind, int id)
        {
            var table = ResourceClass?.GetNestedType(kind);
            if (table == null)
                return null;
            foreach (var field in table.GetFields())
                if (field.IsLiteral && (int)field.GetRawConstantValue() == id)
                    return field.Name;
            return null;
        }

        internal static int ResourceId(string kind, string name)
        {
            var field = ResourceClass?.GetNestedType(kind)?.GetField(name);
            if (field == null)
                throw new InvalidOperationException($"Resource.{kind}.{name} is not in the package");
            return (int)field.GetRawConstantValue();
        }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
        }

        // The launcher starts the activity as Android does: a new instance, then OnCreate.
        public static Activity Launch(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            return activity;
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public enum BuildVersionCodes
    {
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            // The Android version this host plays.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        // Shared storage of this host is the user's home folder, which is not emulated.
        public static bool IsExternalStorageEmulated => false;

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
    }

    // The main thread's message queue: everything the UI does runs on the thread that loops it.
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread;
        long lastActivity = System.Environment.TickCount64;
        int running;
        int operations;

        public static Looper MainLooper { get; } = new Looper();

        // Where an exception that nothing caught on this looper goes (the host shows it).
        public event Action<Exception> UncaughtException;

        public static Looper MyLooper() => Thread.CurrentThread == MainLooper.thread ? MainLooper : null;

        internal void Post(Action action)
        {
            queue.Add(action);
        }

        // Runs the queue on the calling thread until Quit.
        public void Loop()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                    UncaughtException?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, System.Environment.TickCount64);
                    Interlocked.Exchange(ref running, 0);
                }
            }
        }

        public void Quit() => queue.CompleteAdding();

        // Async void methods (commands, event handlers) started on the main thread that have not ended yet.
        public int PendingOperations => Volatile.Read(ref operations);

        // True when nothing ran on the main thread for the given time and nothing waits.
        public bool IsIdleFor(int milliseconds)
        {
            return queue.Count == 0 && Volatile.Read(ref running) == 0 && System.Environment.TickCount64 - Interlocked.Read(ref lastActivity) >= milliseconds;
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == looper.thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref looper.operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref looper.operations);
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) => this.looper = looper;

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string WindowService = "window";
        public const string InputMethodService = "input_method";

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new Android.Views.LayoutInflater(this);
                case WindowService:
                    return Android.Views.WindowManager.Instance;
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                default:
                    return null;
            }
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public sealed class Configuration : Java.Lang.Object
    {
        // The host's screen is a phone held upright.
        public Orientation Orientation => Orientation.Portrait;
    }

    public sealed class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration();
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = System.IO.Path.Combine(Android.App.Application.PackageDir ?? "", "assets", fileName);
            if (!System.IO.File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new System.IO.FileInfo(path).Length);
        }
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset { get; }

        public long Length { get; }

        // The stand-in holds no open handle: a path is all it keeps.
        public void Close()
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
