/*
 * Loads an image embedded in this assembly by its resource name, from XAML ({local:ImageResource})
 * or from code.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LoadImage(Source);
        }

        public static ImageSource LoadImage(string resource)
        {
            if (resource == null)
                return null;
            return ImageSource.FromResource(resource, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
