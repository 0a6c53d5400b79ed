/*
 * Turns the entry's text red unless it contains a four-two-two digit pattern and also parses as a
 * real date.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace BarcodeScanner.Triggers
{
    public class DateValidationTriggerAction : TriggerAction<Entry>
    {
        protected override void Invoke(Entry entry)
        {
            Regex regex = new Regex(@"[0-9]{4}-[0-9]{2}-[0-9]{2}");
            DateTime Date;
            bool isValid = false;

            // The pattern is unanchored, so digits anywhere in the text pass it; TryParse then
            // rejects impossible days.
            if (regex.Match(entry.Text.Trim()).Success)
            {
                isValid = DateTime.TryParse(entry.Text.Trim(), out Date);
            }

            entry.TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
