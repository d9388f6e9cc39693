using System;
using System.IO;

namespace Calbelia
{
    /// <summary>
    /// The program's own folders.
    /// </summary>
    public static class SpecialFolder
    {
        public enum SpecialFolderId
        {
            /// <summary>
            /// The writable data folder shared by every user: saved device settings and images.
            /// </summary>
            LocalDataCommon
        }

        public static string GetFolderPath(SpecialFolderId id)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FenleRix");
        }
    }
}
