namespace BarcodeScanner.Interfaces
{
    /// <summary>Tells whether the on-screen keyboard is shown.</summary>
    public interface ISoftwareKeyboardService
    {
        bool IsKeyboardVisible { get; }
    }
}
