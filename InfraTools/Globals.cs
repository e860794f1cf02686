/*
 * Holds the shared number format with a period as decimal separator; Initialize must run before
 * any parse uses it.
 */
using System.Globalization;

namespace InfraTools
{
    class Globals
    {
        internal static NumberFormatInfo NumberFormat;
        internal static void Initialize()
        {
            NumberFormat = new NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
        }
    }
}
