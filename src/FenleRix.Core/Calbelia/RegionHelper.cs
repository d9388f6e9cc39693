using System.Runtime.InteropServices;

namespace Calbelia
{
    public static class RegionHelper
    {
        const int GEOCLASS_NATION = 16;

        [DllImport("kernel32.dll")]
        static extern int GetUserGeoID(int geoClass);

        /// <summary>
        /// The user's GEO id as Windows keeps it, e.g. 45 for China and 122 for Japan.
        /// </summary>
        public static int GetUserGeoId()
        {
            return GetUserGeoID(GEOCLASS_NATION);
        }
    }
}
