using System;
using System.Diagnostics;
using System.IO;

namespace Droid.Tests
{
    // The PC peer stand-in (stubs/PcPeer) of a test's own, on a free port, serving a barcode master file.
    sealed class PcPeer : IDisposable
    {
        readonly Process process;

        public int Port { get; }

        public PcPeer(string folder, string masterJson)
        {
            var master = Path.Combine(folder, "barcode-master.json");
            File.WriteAllText(master, masterJson);
            Port = Phone.FreePort();
            var dll = Phone.Built("stubs/PcPeer", "PcPeer.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { dll, Port.ToString(), master, Path.Combine(folder, "pushed") })
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            process.StandardOutput.ReadLine(); // "PC peer listening on ..."
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
