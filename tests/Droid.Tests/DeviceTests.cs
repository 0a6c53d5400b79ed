using System.Text.RegularExpressions;
using Xunit;

namespace Droid.Tests
{
    // Scanning with the other scanner devices: a keyboard-wedge PDA and a Bluetooth scanner.
    public class DeviceTests
    {
        [Fact]
        public void KeyboardWedgeTypesScansAndTheKeyboardButtonShowsAndHidesTheSoftKeyboard()
        {
            using (var phone = new Phone("ScannerDevice=20"))
            {
                phone.OpenNewScanList("Shelf K");
                phone.Send("type Line feed input = 4006381333931");
                // Enter ends the typed code, as the wedge device would, and the code becomes a
                // row.
                var scanned = phone.Send("enter");
                Assert.NotNull(Phone.Row(scanned, "4006381333931"));
                Assert.DoesNotContain("(keyboard) up", scanned);

                // The keyboard button toggles: the first tap shows the soft keyboard and the
                // second hides it.
                Assert.Contains("(keyboard) up", phone.Send("tap keyboard64"));
                Assert.DoesNotContain("(keyboard) up", phone.Send("tap keyboard64"));

                phone.Send("back");
                // After leaving and reopening the list, the row still holds the code and a time of
                // day as hh:mm:ss.
                Assert.Matches(new Regex(@"\| 4006381333931 \| \d\d:\d\d:\d\d \|"), phone.Send("tap Shelf K"));
            }
        }

        [Fact]
        public void BluetoothScannerIsFoundConnectedAndScansAndItsNameSetsItsType()
        {
            using (var phone = new Phone("ScannerDevice=30"))
            {
                phone.OpenNewScanList("Shelf B");
                phone.Send("tap bluetooth64");
                Assert.Contains("KDC280 | Disconnected", phone.Send("tap Search"));
                phone.Send("tap KDC280");
                Assert.Contains("Device Connected", phone.Send("tap Connect"));

                // The bt command feeds a code as if the connected scanner had read it.
                Assert.NotNull(Phone.Row(phone.Send("bt 4006381333931"), "4006381333931"));

                var typed = phone.Send("tap KDC280");
                // Tapping the scanner name again writes W, then M, to it. The \r characters are
                // removed so the check ignores line endings.
                Assert.Contains("(bluetooth) wrote W\n(bluetooth) wrote M", typed.Replace("\r", ""));
            }
        }

        [Fact]
        public void ConnectWithNoScannerSelectedLeavesTheSearchFindingScanners()
        {
            using (var phone = new Phone("ScannerDevice=30"))
            {
                phone.OpenNewScanList("Shelf N");
                phone.Send("tap bluetooth64");
                // Connect with no scanner chosen brings up a notice; after OK, the search must
                // still list the scanner.
                Assert.Contains("(dialog) Notice:", phone.Send("tap Connect"));
                phone.Send("tap OK");
                Assert.Contains("KDC280 | Disconnected", phone.Send("tap Search"));
            }
        }

        [Fact]
        public void WithTheQuantityPopupANewCodeOpensItsLine()
        {
            using (var phone = new Phone("ScannerDevice=20", "IsQuantityInputPopup=True"))
            {
                phone.OpenNewScanList("Shelf Q");
                phone.Send("type Line feed input = 4006381333931");
                Assert.Contains("(popup)\n  4006381333931\n", phone.Send("enter").Replace("\r", ""));
            }
        }
    }
}
