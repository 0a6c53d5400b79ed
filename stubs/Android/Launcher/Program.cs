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

        // The app's own reads of standard input (Essentials' file picker) get the lines of "file PATH".
        static readonly PickerInput Picker = new PickerInput();

        static int Main(string[] args)
        {
            var appArg = args.LastOrDefault();
            if (appArg == null || !File.Exists(appArg) || args.Length % 2 == 0 || Enumerable.Range(0, args.Length / 2).Any(i => args[2 * i] != "--pref" || !args[2 * i + 1].Contains('=')))
            {
                Console.Error.WriteLine("usage: android-host [--pref KEY=VALUE]... <app assembly, e.g. BarcodeScanner.Droid.dll>");
                return 2;
            }
            // Shared preferences set on the device before the app starts, as a user's settings would be.
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var pair = args[i + 1];
                Xamarin.Essentials.Preferences.Set(pair.Substring(0, pair.IndexOf('=')), pair.Substring(pair.IndexOf('=') + 1));
            }
            var appPath = Path.GetFullPath(appArg);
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
            var stdin = Console.In;
            var picker = Picker;
            Console.SetIn(picker);
            Show(screen, picker);
            string line;
            while ((line = stdin.ReadLine()) != null)
            {
                line = line.Trim();
                if (echo)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                if (line == "file" || line.StartsWith("file ", StringComparison.Ordinal))
                {
                    if (!picker.Waiting)
                        Console.WriteLine("(no file picker is open)");
                    else
                        picker.Answer(line.Substring(4).Trim());
                }
                else if (picker.Waiting)
                    Console.WriteLine("(a file picker is open: answer with file PATH, or file alone to cancel)");
                else
                {
                    var answer = screen.Command(line, OnMain);
                    if (answer != null)
                        Console.WriteLine(answer);
                }
                Show(screen, picker);
            }
            MainThread.Post(() => Looper.MainLooper.Quit());
        }

        static void Show(Screen screen, PickerInput picker)
        {
            Settle(screen, picker);
            // Pages that come on screen start their work (appearing, renderers) before the screen is shown.
            try
            {
                if (!picker.Waiting && OnMain(screen.Sync))
                    Settle(screen, picker);
            }
            catch (Exception ex)
            {
                Console.WriteLine("(error) " + (ex.InnerException ?? ex).Message);
            }
            string text;
            try
            {
                text = picker.Waiting ? "(file picker) file PATH picks a file, file alone cancels\n----" : OnMain(screen.Render);
            }
            catch (Exception ex)
            {
                text = "(the screen could not be drawn) " + (ex.InnerException ?? ex) + "\n----";
            }
            Console.WriteLine(text);
            Console.Out.Flush();
        }

        // Waits until the app has settled (at most 15 s): nothing ran on the main thread for a while and
        // the async work it started has ended, or it waits for the user (a popup, dialog or file picker),
        // or it has waited on something else for 3 s.
        static void Settle(Screen screen, PickerInput picker)
        {
            var looper = Looper.MainLooper;
            var end = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < end && !picker.Waiting)
            {
                Thread.Sleep(50);
                if (looper.IsIdleFor(300) && (looper.PendingOperations == 0 || screen.WaitsForUser || looper.IsIdleFor(3000)))
                    break;
            }
        }

        sealed class PickerInput : TextReader
        {
            readonly AutoResetEvent answered = new AutoResetEvent(false);
            string answer;
            volatile bool waiting;

            public bool Waiting => waiting;

            // Hands the line to the waiting reader and waits until it has taken it.
            public void Answer(string line)
            {
                answer = line;
                answered.Set();
                SpinWait.SpinUntil(() => !waiting, 5000);
            }

            public override string ReadLine()
            {
                waiting = true;
                answered.WaitOne();
                waiting = false;
                return answer;
            }
        }

        // Runs work on the main thread and waits for its result.
        static T OnMain<T>(Func<T> func)
        {
            var result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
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
            // A file picker that the work opened blocks the main thread until "file" answers it.
            while (!done.Wait(50))
                if (Picker.Waiting)
                    return default(T);
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }
    }
}
