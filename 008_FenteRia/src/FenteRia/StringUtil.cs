using System;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>Ordinal equality that allows either side to be null.</summary>
        public static bool EqualsSafe(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }
    }

    public static partial class SysUtil
    {
        public static string ProgramName()
        {
            return System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }

        public static string MachineName()
        {
            return Environment.MachineName;
        }
    }
}
