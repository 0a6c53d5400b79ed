using Xunit;

namespace Droid.Tests
{
    // The barcode master's long press and drag and drop.
    public class MasterGestureTests
    {
        static void OpenMaster(Phone phone)
        {
            phone.Send("flyout");
            phone.Send("tap Barcode Master");
        }

        [Fact]
        public void LongPressOnABarcodeDeletesAllOfTheMaster()
        {
            using (var phone = new Phone())
            {
                OpenMaster(phone);
                foreach (var (code, name) in new[] { ("111", "Apple"), ("222", "Pear") })
                {
                    phone.Send("tap plus64");
                    phone.Send("type Barcode = " + code);
                    phone.Send("type Barcode Name = " + name);
                    phone.Send("tap OK");
                }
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
                OpenMaster(phone);
                phone.Send("tap Measurement");
                foreach (var (name, type) in new[] { ("Size", "Text"), ("Weight", "Numeric") })
                {
                    phone.Send("tap plus64");
                    phone.Send("type Column Name = " + name);
                    phone.Send("pick Column Type = " + type);
                    phone.Send("tap OKAY");
                }
                phone.Send("drag Weight onto Size");
                phone.Send("back");
                var reopened = phone.Send("tap Measurement");
                Assert.True(reopened.IndexOf("- Weight |") >= 0 && reopened.IndexOf("- Weight |") < reopened.IndexOf("- Size |"), reopened);
            }
        }
    }
}
