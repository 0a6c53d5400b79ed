/*
 * Alternates row colours in a CollectionView, picking EvenColor or OddColor from the bound item's
 * position in the view's ItemsSource.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BarcodeScanner.Converts
{
    public partial class IndexToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must pass the CollectionView itself as the converter parameter, because
            // the item's index is only known from there.
            var collectionView = parameter as CollectionView;
            // The search scans the whole source on each call, and an item not found gives -1.
            var index = collectionView.ItemsSource.Cast<object>().IndexOf(value);

            // An index of -1 leaves a remainder of -1, not 0, so an item that is not found gets
            // OddColor.
            if (index % 2 == 0)
                return EvenColor;
            else
                return OddColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
