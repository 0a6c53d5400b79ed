namespace BarcodeScanner.Interfaces
{
    /// <summary>Lets the app that receives a shared file read it.</summary>
    public interface IShareFilePermission
    {
        void GrantPermission(string filePath, string mimeType);
    }
}
