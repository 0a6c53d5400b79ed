using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Droid.Tests
{
    // The phone app through its Android head on the stand-in host, as a user drives it.
    public class PhoneTests
    {
        [Fact]
        public void AppStartsOnTheScanListsPage()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("(toolbar) [export64] [search64] [plus64]", phone.Screen);
                Assert.Contains("(pick) From = ", phone.Screen);
                Assert.Contains("(pick) To = ", phone.Screen);
            }
        }

        [Fact]
        public void CameraScanAddsALineToANewScanList()
        {
            var image = Path.Combine(AppContext.BaseDirectory, "ean13.png");
            using (var phone = new Phone())
            {
                phone.Send("tap plus64");
                phone.Send("type Shelf A");
                var lists = phone.Send("tap OK");
                Assert.Contains("(0)Shelf A", lists);

                var scanList = phone.Send("tap Shelf A");
                Assert.Contains("(camera) sees nothing", scanList);

                var scanned = phone.Send("camera " + image);
                Assert.Contains("(drawn) text \"4006381333931\"", scanned);
                Assert.Contains(scanned.Split('\n'), l => l.StartsWith("* ") && l.Contains("| 4006381333931 |"));

                phone.Send("camera");
                Assert.Contains("(1)Shelf A", phone.Send("back"));
                Assert.Contains(phone.Send("tap Shelf A").Split('\n'), l => l.Contains("| 4006381333931 |"));
            }
        }
    }
}
