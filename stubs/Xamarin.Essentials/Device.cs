// Stand-in for Xamarin.Essentials DeviceInfo, DevicePlatform, Connectivity, FileSystem, AppInfo and VersionTracking on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Xamarin.Essentials
{
    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();
        public override string ToString() => devicePlatform ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// Reports the Android platform, the app's only head, with this machine's name, maker, model
    /// and OS version.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        public static string Name => Environment.MachineName;
        public static string Manufacturer => ReadDmi("sys_vendor");
        public static string Model => ReadDmi("product_name");

        /// <summary>
        /// Where the file is missing, as on any system other than Linux, this gives "unknown"; on a
        /// device the maker and model come from Android's Build values.
        /// </summary>
        static string ReadDmi(string name)
        {
            var path = Path.Combine("/sys/class/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "unknown";
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    /// <summary>
    /// Reads this machine's network interfaces: one that is up besides loopback counts as
    /// Internet, loopback alone as Local.
    /// </summary>
    public static class Connectivity
    {
        static IEnumerable<NetworkInterface> Up() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = Up().ToList();
                // No reachability check is made, so this stub never reports ConstrainedInternet.
                if (up.Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    return NetworkAccess.Internet;
                return up.Any() ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        /// <summary>
        /// Only WiFi, Ethernet and Unknown come out of this stub, so Cellular and Bluetooth are
        /// never reported.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Up().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                           : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionProfile.Ethernet
                           : ConnectionProfile.Unknown)
                .Distinct()
                .ToList();
    }

    /// <summary>
    /// The app's folders under $XDG_DATA_HOME (~/.local/share when unset), named after the
    /// running program.
    /// </summary>
    public static class FileSystem
    {
        internal static string AppFolder(string name)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), AppInfo.PackageName, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string CacheDirectory => AppFolder("cache");
    }

    public static class AppInfo
    {
        static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string PackageName => App.GetName().Name;

        public static string VersionString => App.GetName().Version.ToString();

        /// <summary>There is no settings app here: the settings the app asked for are named on the console.</summary>
        public static void ShowSettingsUI()
        {
            Console.WriteLine($"[settings] {PackageName}: permissions {string.Join(", ", Permissions.Granted())}");
        }
    }

    public static class VersionTracking
    {
        const string sharedName = "xamarin.essentials.versiontracking";

        public static string CurrentVersion => AppInfo.VersionString;

        /// <summary>Adds the running version to the stored version history once.</summary>
        public static void Track()
        {
            // Only versions are recorded here; the library also keeps the build history and the
            // first-launch flags.
            var history = Preferences.Get("VersionTracking.Versions", string.Empty, sharedName);
            var versions = history.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!versions.Contains(CurrentVersion))
            {
                versions.Add(CurrentVersion);
                Preferences.Set("VersionTracking.Versions", string.Join("|", versions), sharedName);
            }
        }
    }
}
