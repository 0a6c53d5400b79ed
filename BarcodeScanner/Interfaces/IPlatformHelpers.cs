using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BarcodeScanner.Interfaces
{
    /// <summary>Platform checks the shared code can't make itself.</summary>
    public interface IPlatformHelpers
    {
        Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
    }
}
