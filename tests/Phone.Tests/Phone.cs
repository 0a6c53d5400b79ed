using System;
using System.IO;
using System.Runtime.CompilerServices;
using BarcodeScanner.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Phone.Tests;

/// <summary>
/// The app keeps its preferences and database under the XDG folders: every run gets fresh ones,
/// and no service address of the app leaves this machine.
/// </summary>
static class Phone
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "phone-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Directory.CreateDirectory(Path.Combine(Root, "data"));
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
        GlobalSetting.Instance.TimeServer = "127.0.0.1";
        GlobalSetting.Instance.ApiUri = "http://127.0.0.1:9/";
    }
}
