/*
 * Base of every view model: property change notification, the busy and control-enable flags the
 * pages bind to, and alerts shown on the current main page.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        // Commands' can-execute read this, so it starts true.
        private bool _isControlEnable = true;
        public bool IsControlEnable
        {
            get => _isControlEnable;
            set => SetProperty(ref _isControlEnable, value);
        }

        /// <summary>
        /// Stores and notifies only when EqualityComparer&lt;T&gt;.Default finds the value changed,
        /// and returns whether it did, so a caller can run follow-up work only on a real change;
        /// CallerMemberName supplies the property name, e.g. IsBusy.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Raised on the calling thread; when nothing is subscribed, the null-conditional skips
            // it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected Task DisplayAlert(string title, string message)
        {
            // Needs Application.Current.MainPage to be set; the task completes when the user
            // dismisses the alert.
            return Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }

        protected Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            // The result is true when the user taps accept and false when they tap cancel.
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
