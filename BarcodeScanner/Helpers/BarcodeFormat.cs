/*
 * The symbologies a user can switch on for the camera scanner. The settings list stores them as
 * numbers in a JSON array, and the Android camera reads that array back under its own spelling,
 * so each upper-case name is the same value as its other name. Enum.GetValues therefore lists
 * each value twice.
 */
namespace BarcodeScanner.Helpers
{
    public enum BarcodeFormat
    {
        AztecCode = 0,
        Codabar = 1,
        Code128 = 2,
        Code39 = 3,
        Code93 = 4,
        DataMatrix = 5,
        Ean13 = 6,
        Ean8 = 7,
        Itf = 8,
        Pdf417 = 9,
        QrCode = 10,
        UpcA = 11,
        UpcE = 12,

        AZTEC = AztecCode,
        CODABAR = Codabar,
        CODE128 = Code128,
        CODE39 = Code39,
        CODE93 = Code93,
        DATA_MATRIX = DataMatrix,
        EAN_13 = Ean13,
        EAN_8 = Ean8,
        ITF = Itf,
        PDF_417 = Pdf417,
        QR_CODE = QrCode,
        UPC_A = UpcA,
        UPC_E = UpcE
    }
}
