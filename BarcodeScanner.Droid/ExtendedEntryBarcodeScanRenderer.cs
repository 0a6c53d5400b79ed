/*
 * Renders the scan entry field: the soft keyboard opens on focus only as the element's
 * ShowVirtualKeyboardOnFocus allows, and the element's KeyboardRequested event shows or hides the
 * keyboard.
 */
using Android.Content;
using Android.Views.InputMethods;
using BarcodeScanner.Controls;
using BarcodeScanner.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedEntryBarcodeScan), typeof(ExtendedEntryBarcodeScanRenderer))]

namespace BarcodeScanner.Droid
{
    // The keyboard-wedge entry: the soft keyboard opens on focus only if ShowVirtualKeyboardOnFocus, and the page shows or hides it.
    public class ExtendedEntryBarcodeScanRenderer : EntryRenderer
    {
        public ExtendedEntryBarcodeScanRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Unsubscribing from the replaced element stops its requests from reaching this
            // renderer.
            if (e.OldElement is ExtendedEntryBarcodeScan oldEntry)
            {
                oldEntry.KeyboardRequested -= Entry_KeyboardRequested;
            }

            // Control can still be null here, so the keyboard setting and the subscription wait
            // until the native view exists.
            if (e.NewElement is ExtendedEntryBarcodeScan entry && Control != null)
            {
                Control.ShowSoftInputOnFocus = entry.ShowVirtualKeyboardOnFocus;
                entry.KeyboardRequested += Entry_KeyboardRequested;
            }
        }

        private void Entry_KeyboardRequested(object sender, bool show)
        {
            var inputMethodManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);

            if (show)
            {
                // The entry takes focus first, because the input method shows the keyboard for the
                // focused view.
                Control.RequestFocus();
                inputMethodManager.ShowSoftInput(Control, ShowFlags.Forced);
            }
            else
            {
                // Hiding goes through the window token of the entry's window, so it works whether
                // or not the entry has focus.
                inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, HideSoftInputFlags.None);
            }
        }
    }
}
