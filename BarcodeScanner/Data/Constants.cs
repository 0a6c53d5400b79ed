/*
 * Holds the name, location and open flags of the local SQLite database file.
 */
using SQLite;
using System;
using System.IO;
using Xamarin.Essentials;

namespace BarcodeScanner.Data
{
    public static class Constants
    {
        public const string DatabaseFilename = "barcodedsit.db3";

        /// <summary>
        /// The file is opened for reading and writing, is created if it does not exist, and uses a
        /// shared cache between connections.
        /// </summary>
        public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// The path is built each time it is read, under the app's local data folder.
        /// </summary>
        public static string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseFilename);
    }
}
