using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Droid.Tests
{
    // The phone app on the stand-in Android host, in a process of its own with its own folders.
    sealed class Phone : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly string home = Path.Combine(Path.GetTempPath(), "droid-tests-" + Guid.NewGuid().ToString("N"));

        // prefs: KEY=VALUE settings the device has before the app starts.
        public Phone(params string[] prefs)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Built("stubs/Android/Launcher", "android-host.dll"));
            // The app's servers and time server are on this machine; none runs for these tests.
            foreach (var pref in new[] { "ApiUri=http://127.0.0.1:7071/", "ServerIP=127.0.0.1", "TimeServer=127.0.0.1" }.Concat(prefs))
            {
                start.ArgumentList.Add("--pref");
                start.ArgumentList.Add(pref);
            }
            start.ArgumentList.Add(Built("BarcodeScanner.Droid", "BarcodeScanner.Droid.dll"));
            start.Environment["HOME"] = home;
            start.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.Environment["XDG_DATA_HOME"] = Path.Combine(home, ".local/share");
            Directory.CreateDirectory(home);
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        public string Screen { get; private set; }

        // A program of this repository as built in the tests' own configuration.
        public static string Built(string project, string dll)
        {
            var build = AppContext.BaseDirectory.TrimEnd('/').Split('/');
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BarcodeScanner.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return Path.Combine(root, project, "bin", build[build.Length - 2], "net10.0", dll);
        }

        // The EAN-13 image (4006381333931) the tests point the camera at.
        public static readonly string Ean13 = Path.Combine(AppContext.BaseDirectory, "ean13.png");

        // A port of this machine that nothing listens on.
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // The list row that shows the barcode, or null.
        public static string Row(string screen, string barcode) => screen.Split('\n').FirstOrDefault(l => l.Contains("| " + barcode + " |"));

        // A page opened from the flyout.
        public string OpenFromFlyout(string item)
        {
            Send("flyout");
            return Send("tap " + item);
        }

        // A custom column added on the barcode master's column page.
        public string AddCustomColumn(string name, string type)
        {
            Send("tap plus64");
            Send("type Column Name = " + name);
            Send("pick Column Type = " + type);
            return Send("tap OKAY");
        }

        // A new scan list, opened with the phone camera (the default scanner device).
        public string OpenNewScanList(string title)
        {
            Send("tap plus64");
            Send("type " + title);
            Send("tap OK");
            return Send("tap " + title);
        }

        // Sends one input line and returns the screen shown after it.
        public string Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        string ReadScreen()
        {
            var text = new StringBuilder();
            while (true)
            {
                if (!lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("no screen from the host; so far:\n" + text);
                // A screen, or the file picker waiting for its answer.
                if (line == "----" && (text.ToString().Contains("====") || text.ToString().Contains("(file picker)")))
                    return text.ToString();
                text.AppendLine(line);
            }
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                    process.Kill();
            }
            finally
            {
                process.Dispose();
                Directory.Delete(home, true);
            }
        }
    }
}
