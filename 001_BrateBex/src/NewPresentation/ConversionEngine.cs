/*
 * Parses strings as doubles with one shared, settable culture, invariant by default; GetAsNumber
 * turns any failure into 0, while TryGetAsNumber reports it as null.
 */
using System.Globalization;

namespace BrateBex.NewPresentation
{
    public static class ConversionEngine
    {
        public static CultureInfo ConversionCulture { get; set; }

        static ConversionEngine()
        {
            ConversionCulture = CultureInfo.InvariantCulture;
        }
        public static double GetAsNumber(this string str)
        {
            try
            {
                // Under invariant culture NumberStyles.Any accepts thousands separators, so
                // "1,234.5" gives 1234.5; null or "abc" are caught and give 0, just like "0".
                return double.Parse(str, NumberStyles.Any, ConversionCulture);
            }
            catch
            {
                return 0;
            }
        }
        public static double? TryGetAsNumber(this string str)
        {
            if (double.TryParse(str, NumberStyles.Any, ConversionCulture, out double n))
            {
                return n;
            }
            return null;
        }
    }
}
