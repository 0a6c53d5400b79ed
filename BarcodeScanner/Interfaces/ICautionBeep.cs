namespace BarcodeScanner.Interfaces
{
    /// <summary>Plays the warning sound of a rejected scan.</summary>
    public interface ICautionBeep
    {
        void Play();
    }
}
