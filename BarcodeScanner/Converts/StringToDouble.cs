/*
 * Turns entered text into a number, rounded to a whole number when the DecimalPoint setting is
 * off, through one shared instance.
 */
using BarcodeScanner.Helpers;
using System;

namespace BarcodeScanner.Converts
{
    public class StringToDouble
    {
        private static readonly StringToDouble instance = new StringToDouble();

        public static StringToDouble Instance => instance;

        private StringToDouble() { }

        public double ConvertToDouble(string inputValue)
        {
            decimal actualAmountDec;
            // Text that cannot be parsed becomes 0, so "abc" returns 0.
            if (!decimal.TryParse(inputValue, out actualAmountDec))
            {
                actualAmountDec = 0;
            }

            double actualAmount;
            // The decimal goes through text again using the same culture's format, which gives the
            // double.
            if (!double.TryParse(actualAmountDec.ToString(), out actualAmount))
            {
                actualAmount = 0;
            }

            if (!Settings.DecimalPoint)
            {
                // Math.Round rounds halves to even, so 2.5 gives 2 and 3.7 gives 4. Values outside
                // the int range are rounded too.
                actualAmount = Math.Round(actualAmount);
            }

            return actualAmount;
        }

    }
}
