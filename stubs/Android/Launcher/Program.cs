// Stand-in for an Android phone's launcher: installs an app (the head's assembly and its folder), starts its MainLauncher activity on the main looper, shows the screen as text and takes input lines.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Android.OS;

namespace AndroidHost
{
    static class Program
    {
        static readonly Handler MainThread = new Handler(Looper.MainLooper);

        static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: android-host <app assembly, e.g. BarcodeScanner.Droid.dll>");
                return 2;
            }
            var appPath = Path.GetFullPath(args[0]);
            var resolver = new AssemblyDependencyResolver(appPath);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
                resolver.ResolveAssemblyToPath(name) is string path ? context.LoadFromAssemblyPath(path) : null;
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
                resolver.ResolveUnmanagedDllToPath(name) is string path ? NativeLibrary.Load(path) : IntPtr.Zero;
            var app = AssemblyLoadContext.Default.LoadFromAssemblyPath(appPath);

            var resourceClass = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.Error.WriteLine("The app has no activity with MainLauncher = true.");
                return 1;
            }
            Android.App.Application.Install(Path.GetDirectoryName(appPath), resourceClass);

            var screen = new Screen();
            screen.Install();
            MainThread.Post(() => Android.App.Activity.Launch(launcher));
            new Thread(() => Input(screen)) { IsBackground = true, Name = "Input" }.Start();
            Looper.MainLooper.Loop();
            return 0;
        }

        // Reads input lines; after each one the screen is shown once the main thread has settled.
        static void Input(Screen screen)
        {
            var echo = Console.IsInputRedirected;
            Show(screen);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (echo)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                var answer = screen.Command(line, OnMain);
                if (answer != null)
                    Console.WriteLine(answer);
                Show(screen);
            }
            MainThread.Post(() => Looper.MainLooper.Quit());
        }

        static void Show(Screen screen)
        {
            Settle();
            Console.WriteLine(OnMain(screen.Render));
            Console.Out.Flush();
        }

        // Waits until nothing has run on the main thread for a while (at most 15 s).
        static void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            do
                Thread.Sleep(50);
            while (!Looper.MainLooper.IsIdleFor(400) && DateTime.UtcNow < end);
        }

        static T OnMain<T>(Func<T> func)
        {
            var result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                MainThread.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }
    }
}
