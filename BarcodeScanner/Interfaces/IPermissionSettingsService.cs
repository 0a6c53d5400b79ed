namespace BarcodeScanner.Interfaces
{
    /// <summary>Opens the platform's settings page of this app, where the user grants permissions by hand.</summary>
    public interface IPermissionSettingsService
    {
        void OpenAppSettings();
    }
}
