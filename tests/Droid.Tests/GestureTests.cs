/*
 * Checks two gestures on the Barcode Master screen, a long press on a row and dragging one custom
 * column onto another, through Phone's text commands.
 */
using Xunit;

namespace Droid.Tests
{
    // The barcode master's long press and drag and drop.
    public class MasterGestureTests
    {
        [Fact]
        public void LongPressOnABarcodeDeletesAllOfTheMaster()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Barcode Master");
                // Two master entries are added through the plus dialog, so the delete is seen to
                // remove more than the pressed one.
                foreach (var (code, name) in new[] { ("111", "Apple"), ("222", "Pear") })
                {
                    phone.Send("tap plus64");
                    phone.Send("type Barcode = " + code);
                    phone.Send("type Barcode Name = " + name);
                    phone.Send("tap OK");
                }
                // Holding a row asks whether to delete all entries.
                Assert.Contains("(dialog) All Delete", phone.Send("hold Pear"));
                var deleted = phone.Send("tap OK");
                Assert.DoesNotContain("Apple", deleted);
                Assert.DoesNotContain("Pear", deleted);
            }
        }

        [Fact]
        public void DraggingACustomColumnOntoAnotherReordersThem()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Barcode Master");
                phone.Send("tap Measurement");
                phone.AddCustomColumn("Size", "Text");
                phone.AddCustomColumn("Weight", "Numeric");
                phone.Send("drag Weight onto Size");
                phone.Send("back");
                var reopened = phone.Send("tap Measurement");
                // Weight must now come before Size after leaving and reopening, so the new order
                // was stored; the dump is the failure message.
                Assert.True(reopened.IndexOf("- Weight |") >= 0 && reopened.IndexOf("- Weight |") < reopened.IndexOf("- Size |"), reopened);
            }
        }
    }
}
