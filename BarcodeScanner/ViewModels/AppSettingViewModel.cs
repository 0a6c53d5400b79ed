/*
 * Backs the app settings screen. The constructor fills the language and scanner-device lists from
 * their singleton sources and preselects the entries that match the stored settings; for language,
 * it falls back to the current thread culture when no language is stored. Init counts the .xlsx
 * and .db3 files in the cache directory and reports the database file size in byte, K, M or G
 * units; the constructor does not call it, so both figures stay unset until it runs. Vacuum and
 * CacheFileDelete turn off IsControlEnable while they work on a background thread, then call Init
 * to refresh the figures. The picker commands save the chosen language or device to Settings, and
 * a language change also switches the app culture on the main thread.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace BarcodeScanner.ViewModels
{
    public class AppSettingViewModel : ViewModelBase
    {
        public AppSettingViewModel()
        {
            LanguageSelectChangedCommand = new Command(LanguageSelectChanged);
            ScannerDeviceSelectChangedCommand = new Command(ScannerDeviceSelectChanged);
            // CanExecute reads IsControlEnable, but the button only updates after ChangeCanExecute
            // is raised, which Vacuum and CacheFileDelete do around their work.
            CacheFileDeleteCommand = new Command(async () => await CacheFileDelete(), () => IsControlEnable);
            LanguageSearchResult = new ObservableCollection<LanguageModel>(LanguageSupport.Instance.LanguageList);
            ScannerDevices = new ObservableCollection<ScannerDeviceModel>(ScannerDeviceSupport.Instance.ScannerDeviceList);
            VacuumCommand = new Command(async () => await Vacuum(), () => IsControlEnable);
            // With no stored language, the item whose ShortName equals the culture's two-letter
            // ISO name is chosen, e.g. "en" for en-US; if none matches, LanguageSelectedItem keeps
            // its default empty model.
            if (string.IsNullOrEmpty(Settings.Language))
            {
                foreach (var item in LanguageSupport.Instance.LanguageList)
                {
                    if (item.ShortName.Equals(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName))
                    {
                        LanguageSelectedItem = item;
                        break;
                    }
                }
            }
            else
            {
                foreach (var item in LanguageSupport.Instance.LanguageList)
                {
                    if (item.ShortName.Equals(Settings.Language))
                    {
                        LanguageSelectedItem = item;
                        break;
                    }
                }
            }

            // With no stored device, or no exact match on Device, ScannerDeviceSelectedItem stays
            // at its default empty model.
            if (!string.IsNullOrEmpty(Settings.ScannerDevice))
            {
                foreach (var item in ScannerDeviceSupport.Instance.ScannerDeviceList)
                {
                    if (item.Device.Equals(Settings.ScannerDevice))
                    {
                        ScannerDeviceSelectedItem = item;
                        break;
                    }
                }
            }
        }

        public void Init()
        {
            var dir = FileSystem.CacheDirectory;
            string[] allowedExtensions = new[] { ".xlsx", ".db3" };
            // Matching is done on the lowercased path, so "Report.XLSX" is counted as well as
            // "report.xlsx".
            var ffiles = Directory.GetFiles(dir).Where(file => allowedExtensions.Any(file.ToLower().EndsWith)).ToList();
            var fileCount = 0;
            if (ffiles != null)
            {
                fileCount = ffiles.Count();
            }
            CacheFileCount = string.Format("{0} EA", fileCount);

            // FileInfo.Length throws FileNotFoundException if the database file does not exist at
            // Constants.DatabasePath.
            var fileinfo = new FileInfo(Constants.DatabasePath);
            // Integer division truncates each unit: 1023 bytes shows as "1023 byte", 1,500,000
            // bytes gives 1,500,000 / 1,048,576 = "1 M-byte", and 2047 bytes gives "1 K-byte".
            if (fileinfo.Length < 1024)
            {
                FileSize = string.Format("{0} byte", fileinfo.Length);
            }
            else if (fileinfo.Length >= 1024 && fileinfo.Length < 1024 * 1024)
            {
                FileSize = string.Format("{0} K-byte", fileinfo.Length / 1024);
            }
            else if (fileinfo.Length >= 1024 * 1024 && fileinfo.Length < 1024 * 1024 * 1024)
            {
                FileSize = string.Format("{0} M-byte", fileinfo.Length / 1048576);
            }
            else if (fileinfo.Length >= 1024 * 1024 * 1024)
            {
                FileSize = string.Format("{0} G-byte", fileinfo.Length / 1073741824);
            }
        }

        #region Private Methods
        private async Task Vacuum()
        {
            // The flag is cleared before ChangeCanExecute so that the re-query sees false and the
            // button greys out during the vacuum.
            IsControlEnable = false;
            IsBusy = true;
            (VacuumCommand as Command).ChangeCanExecute();
            // The vacuum runs on a thread-pool thread so the UI stays responsive, and Init runs
            // only after it finishes so FileSize shows the compacted size.
            await Task.Run(async () =>
            {
                var Database = await BarcodeDatabase.Instance;
                await Database.ExecuteVacuum();
            });
            Init();
            IsControlEnable = true;
            IsBusy = false;
            (VacuumCommand as Command).ChangeCanExecute();
        }


        /// <summary>
        /// Deletes the same .xlsx/.db3 cache files that Init counts; CacheFileCount counts down
        /// from the background thread as each file goes, e.g. 3 files show "2 EA", "1 EA", "0 EA",
        /// then Init recounts.
        /// </summary>
        private async Task CacheFileDelete()
        {
            IsControlEnable = false;
            IsBusy = true;
            (CacheFileDeleteCommand as Command).ChangeCanExecute();
            await Task.Run(() =>
            {
                var dir = FileSystem.CacheDirectory;
                string[] allowedExtensions = new[] { ".xlsx", ".db3" };
                var ffiles = Directory.GetFiles(dir).Where(file => allowedExtensions.Any(file.ToLower().EndsWith)).ToList();
                if (ffiles != null)
                {
                    var fileCount = ffiles.Count();
                    foreach (var item in ffiles)
                    {
                        // A file that has vanished since it was listed is skipped; if File.Delete
                        // throws, the exception surfaces at the await and the re-enabling steps
                        // below do not run.
                        if (File.Exists(item))
                        {
                            File.Delete(item);
                            CacheFileCount = string.Format("{0} EA", --fileCount);
                        }
                    }
                }
            });
            Init();
            IsControlEnable = true;
            IsBusy = false;
            (CacheFileDeleteCommand as Command).ChangeCanExecute();
        }


        /// <summary>
        /// The command parameter is the Picker itself, and its SelectedIndex indexes
        /// LanguageSearchResult, so the picker items must be in the same order as that list.
        /// </summary>
        private async void LanguageSelectChanged(object obj)
        {
            Picker picker = (Picker)obj;
            var item = LanguageSearchResult[picker.SelectedIndex];
            try
            {
                // An unknown ShortName makes CultureInfo throw; the catch shows the message and
                // Settings.Language is left unchanged.
                var culture = new CultureInfo(item.ShortName);
                // The culture switch is queued to the main thread, but Settings.Language is
                // written straight away, so the saved value can be set before the new culture
                // takes effect.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    LocalizationResourceManager.Current.CurrentCulture = culture;
                    CultureInfo.CurrentCulture = culture;
                    CultureInfo.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                });
                Settings.Language = item.ShortName;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", ex.Message, "OK");
                return;
            }
        }

        /// <summary>
        /// Same picker pattern as the language handler, indexing the _scannerDevices backing field;
        /// any exception thrown while saving to Settings is swallowed, so the choice is simply not
        /// stored.
        /// </summary>
        private void ScannerDeviceSelectChanged(object obj)
        {
            Picker picker = (Picker)obj;
            var item = _scannerDevices[picker.SelectedIndex];
            try
            {
                Settings.ScannerDevice = item.Device;
            }
            catch (Exception)
            {
            }
        }
        #endregion



        #region Public Properties
        /// <summary>
        /// Display text such as "3 EA", written by Init and by the countdown in CacheFileDelete.
        /// </summary>
        private string _cacheFileCount;
        public string CacheFileCount
        {
            get => _cacheFileCount;
            set => SetProperty(ref _cacheFileCount, value);
        }

        private string _fileSize;
        public string FileSize
        {
            get => _fileSize;
            set => SetProperty(ref _fileSize, value);
        }

        /// <summary>
        /// Starts as an empty model so that bindings have a non-null value when no language matches
        /// in the constructor.
        /// </summary>
        private LanguageModel _languageSelectedItem = new LanguageModel();
        public LanguageModel LanguageSelectedItem
        {
            get => _languageSelectedItem;
            set => SetProperty(ref _languageSelectedItem, value);
        }

        private ObservableCollection<LanguageModel> _languageSearchResult = new ObservableCollection<LanguageModel>();
        public ObservableCollection<LanguageModel> LanguageSearchResult
        {
            get => _languageSearchResult;
            set => SetProperty(ref _languageSearchResult, value);
        }

        private ObservableCollection<ScannerDeviceModel> _scannerDevices = new ObservableCollection<ScannerDeviceModel>();
        public ObservableCollection<ScannerDeviceModel> ScannerDevices
        {
            get => _scannerDevices;
            set => SetProperty(ref _scannerDevices, value);
        }

        private ScannerDeviceModel _scannerDeviceSelectedItem = new ScannerDeviceModel();
        public ScannerDeviceModel ScannerDeviceSelectedItem
        {
            get => _scannerDeviceSelectedItem;
            set => SetProperty(ref _scannerDeviceSelectedItem, value);
        }

        public ICommand LanguageSelectChangedCommand { get; private set; }
        public ICommand ScannerDeviceSelectChangedCommand { get; private set; }
        public ICommand CacheFileDeleteCommand { get; private set; }
        public ICommand VacuumCommand { get; private set; }
        #endregion
    }
}
