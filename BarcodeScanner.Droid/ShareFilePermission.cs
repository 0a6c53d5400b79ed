using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ShareFilePermission))]
namespace BarcodeScanner.Droid
{
    // Hands an exported file to other apps; Essentials' share grants them read access to it.
    public class ShareFilePermission : IShareFilePermission
    {
        public void GrantPermission(string filePath, string mimeType)
        {
            Share.RequestAsync(new ShareFileRequest { Title = System.IO.Path.GetFileName(filePath), File = new ShareFile(filePath) });
        }
    }
}
