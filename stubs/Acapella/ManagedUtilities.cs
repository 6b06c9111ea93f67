// Stand-in for the native string helpers of the script engine's wrapper: a .NET string as a
// null-terminated UTF-8 char* in native memory, freed with FreeAcapellaString.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Acapella
{
    internal static unsafe class ManagedUtilities
    {
        public static sbyte* AcapellaString (string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes (text);
            byte* p = (byte*)Marshal.AllocHGlobal (bytes.Length + 1);
            Marshal.Copy (bytes, 0, (IntPtr)p, bytes.Length);
            p [bytes.Length] = 0;
            return (sbyte*)p;
        }

        public static void FreeAcapellaString (sbyte* text)
        {
            Marshal.FreeHGlobal ((IntPtr)text);
        }
    }
}
