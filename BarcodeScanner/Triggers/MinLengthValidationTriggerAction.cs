/*
 * Turns the entry's text red when it is shorter than two characters.
 */
using System;
using Xamarin.Forms;

namespace BarcodeScanner.Triggers
{
    public class MinLengthValidationTriggerAction : TriggerAction<Entry>
    {
        protected override void Invoke(Entry entry)
        {
            // Trimming first means "a " counts as one character and turns red.
            bool isValid = entry.Text.Trim().Length >= 2;
            entry.TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
