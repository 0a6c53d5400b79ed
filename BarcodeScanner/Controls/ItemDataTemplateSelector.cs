/*
 * Picks one list item template for every item, based on the ItemDataTemplate setting rather than
 * on the item itself.
 */
using Xamarin.Forms;
using BarcodeScanner.Helpers;

namespace BarcodeScanner.Controls
{
    public class ItemDataTemplateSelector :  DataTemplateSelector
    {

        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate OneTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only the exact strings "DefaultTemplate" and "OneTemplate" are recognised. Any other
            // value, null included, falls back to DefaultTemplate.
            if (Settings.ItemDataTemplate == "DefaultTemplate")
            {
                return DefaultTemplate;
            }
            else if (Settings.ItemDataTemplate == "OneTemplate")
            {
                return OneTemplate;
            }
            else
            {
                return DefaultTemplate;
            }
        }

    }
}
