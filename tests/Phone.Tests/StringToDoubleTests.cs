using BarcodeScanner.Converts;
using BarcodeScanner.Helpers;

namespace Phone.Tests;

public class StringToDoubleTests
{
    // Without the decimal point setting a quantity is rounded to a whole number, also one past the int range.
    [Fact]
    public void WholeNumberQuantityIsRoundedEvenPastTheIntRange()
    {
        Settings.DecimalPoint = false;

        Assert.Equal(4, StringToDouble.Instance.ConvertToDouble("3.7"));
        Assert.Equal(3000000000, StringToDouble.Instance.ConvertToDouble("3000000000"));
    }
}
