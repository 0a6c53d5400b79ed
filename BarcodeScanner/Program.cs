/*
 * Starts the Windows Forms app with visual styles and runs MainForm until it closes.
 */
using System.Windows.Forms;

namespace BarcodeScanner;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }
}
