/*
 * An Entry for a keyboard-wedge scanner: the soft keyboard need not open on focus, and the page
 * can hide or show it. The platform renderer handles KeyboardRequested.
 */
using System;
using Xamarin.Forms;

namespace BarcodeScanner.Controls
{
    public class ExtendedEntryBarcodeScan : Entry
    {
        public static readonly BindableProperty ShowVirtualKeyboardOnFocusProperty =
            BindableProperty.Create(nameof(ShowVirtualKeyboardOnFocus), typeof(bool), typeof(ExtendedEntryBarcodeScan), true);

        public bool ShowVirtualKeyboardOnFocus
        {
            get => (bool)GetValue(ShowVirtualKeyboardOnFocusProperty);
            set => SetValue(ShowVirtualKeyboardOnFocusProperty, value);
        }

        // true: show the soft keyboard, false: hide it
        public event EventHandler<bool> KeyboardRequested;

        public void HideKeyboard()
        {
            KeyboardRequested?.Invoke(this, false);
        }

        public void ShowKeyboard()
        {
            KeyboardRequested?.Invoke(this, true);
        }
    }
}
