/*
 * Pulls the new text out of a text-changed event so that the text can be bound directly.
 */
using System;
using Xamarin.Forms;

namespace BarcodeScanner.Converts
{
    public class TextChangedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null when the value is not TextChangedEventArgs.
            return (value as TextChangedEventArgs)?.NewTextValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
