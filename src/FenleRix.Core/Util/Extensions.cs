using System.Globalization;

namespace FenleRix.Util
{
    public static class Extensions
    {
        /// <summary>
        /// "00C3" gives 195; null or text that is not hex gives -1.
        /// </summary>
        public static int TryParseHexStringToInt32(string hex)
        {
            int value;
            return int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : -1;
        }
    }
}
