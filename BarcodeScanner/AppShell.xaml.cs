/*
 * The app's Shell: the flyout menu with a header, a version footer and the top-level pages.
 */
using Xamarin.Forms;

namespace BarcodeScanner
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
