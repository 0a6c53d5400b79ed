namespace BarcodeScanner.Interfaces
{
    /// <summary>Opens this app's page in the platform's store.</summary>
    public interface IOpenStoreService
    {
        void OpenStore();
    }
}
