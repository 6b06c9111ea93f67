using System;

namespace FenteRia
{
    public static partial class SysUtil
    {
        /// <summary>True on Windows 7 / Server 2008 R2 (NT 6.1).</summary>
        public static bool IsWin7()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 1;
        }
    }
}
