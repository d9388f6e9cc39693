using System;
using System.Globalization;

namespace Calbelia
{
    public static class OsVersionHelper
    {
        /// <summary>
        /// Major and minor version as one number, e.g. 6.1 for Windows 7 or 10.0.
        /// </summary>
        public static double getDoubleOsVersion()
        {
            Version version = Environment.OSVersion.Version;
            return double.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture);
        }
    }
}
