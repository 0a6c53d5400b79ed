/*
 * Maps a boolean drag state to a highlight colour for one-way bindings.
 */
using System;
using Xamarin.Forms;

namespace BarcodeScanner.Converts
{ 
    public class DragColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A true value shows light sky blue and false shows transparent; the value must be a
            // boolean for the cast to succeed.
            return (bool)value ? Color.LightSkyBlue : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
