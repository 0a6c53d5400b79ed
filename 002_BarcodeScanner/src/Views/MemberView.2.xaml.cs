using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberView : ContentPage
    {
        public MemberView()
        { 
            InitializeComponent();
        }
    }
}
