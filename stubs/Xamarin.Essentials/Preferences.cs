// Stand-in for Xamarin.Essentials.Preferences: key/value pairs kept in a JSON file per shared name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Files live in $XDG_CONFIG_HOME/xamarin.essentials (~/.config when unset); each call reads
    /// the file and each change writes it.
    /// </summary>
    public static class Preferences
    {
        static readonly object locker = new object();

        /// <summary>
        /// A null or empty shared name maps to preferences.json here; the device uses the app's
        /// default shared preferences.
        /// </summary>
        static string FilePath(string sharedName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "xamarin.essentials");
            return Path.Combine(folder, (string.IsNullOrEmpty(sharedName) ? "preferences" : sharedName) + ".json");
        }

        static Dictionary<string, string> Load(string path)
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        static void Save(string path, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }

        static T Read<T>(string key, T defaultValue, string sharedName, Func<string, T> parse)
        {
            lock (locker)
            {
                return Load(FilePath(sharedName)).TryGetValue(key, out var text) && text != null ? parse(text) : defaultValue;
            }
        }

        static void Write(string key, string text, string sharedName)
        {
            lock (locker)
            {
                var path = FilePath(sharedName);
                var values = Load(path);
                // As on the device, setting null removes the key.
                if (text == null)
                    values.Remove(key);
                else
                    values[key] = text;
                Save(path, values);
            }
        }

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static bool ContainsKey(string key) => ContainsKey(key, null);
        public static bool ContainsKey(string key, string sharedName)
        {
            lock (locker)
                return Load(FilePath(sharedName)).ContainsKey(key);
        }

        public static void Remove(string key) => Remove(key, null);
        public static void Remove(string key, string sharedName) => Write(key, null, sharedName);

        public static void Clear() => Clear(null);
        public static void Clear(string sharedName)
        {
            lock (locker)
                Save(FilePath(sharedName), new Dictionary<string, string>());
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => t);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => int.Parse(t, inv));
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, null);
        public static double Get(string key, double defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => double.Parse(t, inv));
        public static float Get(string key, float defaultValue) => Get(key, defaultValue, null);
        public static float Get(string key, float defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => float.Parse(t, inv));
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, null);
        public static long Get(string key, long defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => long.Parse(t, inv));
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, null);
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(key, defaultValue, sharedName, t => DateTime.FromBinary(long.Parse(t, inv)));

        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, bool value, string sharedName) => Write(key, value.ToString(), sharedName);
        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, int value, string sharedName) => Write(key, value.ToString(inv), sharedName);
        public static void Set(string key, double value) => Set(key, value, null);
        public static void Set(string key, double value, string sharedName) => Write(key, value.ToString("R", inv), sharedName);
        public static void Set(string key, float value) => Set(key, value, null);
        public static void Set(string key, float value, string sharedName) => Write(key, value.ToString("R", inv), sharedName);
        public static void Set(string key, long value) => Set(key, value, null);
        public static void Set(string key, long value, string sharedName) => Write(key, value.ToString(inv), sharedName);
        public static void Set(string key, DateTime value) => Set(key, value, null);
        public static void Set(string key, DateTime value, string sharedName) => Write(key, value.ToBinary().ToString(inv), sharedName);
    }
}
