/*
 * Registered as the Xamarin.Forms dependency for IExportFilesToLocation. It returns the Exports
 * folder path with a trailing slash, creating the folder when it is absent.
 */
using System;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Services;
using Android.OS;
using Java.IO;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(BarcodeScanner.Droid.ExportFilesToLocation))]

namespace BarcodeScanner.Droid
{
    public class ExportFilesToLocation : IExportFilesToLocation
    {
        public ExportFilesToLocation()
        {
        }

        public string GetFolderLocation()
        {
            string path = null;
            // Emulated external storage uses the external storage root; otherwise the app's
            // personal folder is used.
            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            else
            {
                // Use internal storage
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            Java.IO.File file = new Java.IO.File(path + "/Exports");
            
            if (!file.Exists())
            {
                // Mkdir creates only the last folder level, and its result is not checked.
                file.Mkdir();
            }

            return path + "/Exports/";
        }
    }
}
