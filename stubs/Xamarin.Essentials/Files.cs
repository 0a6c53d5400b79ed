// Stand-in for Xamarin.Essentials Share, FilePicker, Launcher, Vibration and FeatureNotSupportedException: files and requests pass through this machine's folders and console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        internal FileBase(string fullPath, string contentType = null)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = contentType ?? ContentTypeOf(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

        static string ContentTypeOf(string path)
        {
            // This stub tells only .xlsx and .xls apart and gives application/octet-stream for any
            // other extension; the device looks the type up from the extension.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".xls": return "application/vnd.ms-excel";
                default: return "application/octet-stream";
            }
        }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    /// <summary>Sharing copies the file into the app's "shared" folder and names it on the console.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            var target = Path.Combine(FileSystem.AppFolder("shared"), request.File.FileName);
            File.Copy(request.File.FullPath, target, true);
            Console.WriteLine($"[share] {request.Title}: {target}");
            return Task.CompletedTask;
        }
    }

    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => this.fileTypes = fileTypes;

        public IEnumerable<string> Value => fileTypes.TryGetValue(DeviceInfo.Platform, out var types) ? types : new string[0];
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    /// <summary>The user types the path of the file to pick on standard input; an empty line cancels.</summary>
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options)
        {
            Console.WriteLine($"[pick] {options?.PickerTitle} ({string.Join(", ", options?.FileTypes?.Value ?? new string[0])}): path?");
            var path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path))
                return Task.FromResult<FileResult>(null);
            // Because PickAsync is not async, this throws at the call instead of faulting the
            // returned task, as the library's picker would.
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            return Task.FromResult(new FileResult(Path.GetFullPath(path)));
        }
    }

    /// <summary>No browser or store app runs here: the address to open is named on the console.</summary>
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[open] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// This only writes to the console; no device is vibrated.
        /// </summary>
        public static void Vibrate() => Console.WriteLine("[vibrate]");
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
