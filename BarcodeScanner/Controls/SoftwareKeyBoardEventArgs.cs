/*
 * Carries the height of the on-screen keyboard to event handlers.
 */
using System;

namespace BarcodeScanner.Controls
{
    public class SoftwareKeyboardEventArgs : EventArgs
    {
        public SoftwareKeyboardEventArgs(int keyboardheight)
        {
            // The height is set only here and stays read-only to subscribers.
            KeyboardHeight = keyboardheight;
        }

        public int KeyboardHeight { get; private set; }
    }

}
