namespace BarcodeScanner.Interfaces
{
    /// <summary>The folder that exported files are written to.</summary>
    public interface IExportFilesToLocation
    {
        string GetFolderLocation();
    }
}
