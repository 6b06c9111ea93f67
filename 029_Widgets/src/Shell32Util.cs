using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The Windows shell calls the folder tree makes (shell32/shlwapi and the IShellFolder COM
/// interfaces). Windows only.
/// </summary>
internal static class Shell32Util
{
    public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

    private const int MAX_PATH = 260;
    // STRRET is a uint type tag followed by a union of at most MAX_PATH bytes.
    private const int STRRET_NATIVE_SIZE = 8 + MAX_PATH + 8;

    public enum CSIDL
    {
        CSIDL_DESKTOP = 0x0000,
        CSIDL_PERSONAL = 0x0005,
        CSIDL_DRIVES = 0x0011,
        CSIDL_NETWORK = 0x0012,
    }

    [Flags]
    public enum SFGAOF : uint
    {
        SFGAO_FILESYSTEM = 0x40000000,
        SFGAO_FOLDER = 0x20000000,
        SFGAO_HASSUBFOLDER = 0x80000000,
    }

    [Flags]
    public enum SHCONTF : uint
    {
        SHCONTF_FOLDERS = 0x0020,
        SHCONTF_NONFOLDERS = 0x0040,
        SHCONTF_INCLUDEHIDDEN = 0x0080,
    }

    public enum STRRET_TYPE : uint
    {
        STRRET_WSTR = 0,
        STRRET_OFFSET = 1,
        STRRET_CSTR = 2,
    }

    /// <summary>A display name read back from the shell, already converted to a string.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct STRRET
    {
        public STRRET_TYPE uType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
        public string cStr;
    }

    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder
    {
        [PreserveSig] int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref SFGAOF pdwAttributes);
        [PreserveSig] uint EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);
        [PreserveSig] int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IShellFolder ppv);
        [PreserveSig] int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        [PreserveSig] int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int GetAttributesOf(uint cidl, out IntPtr apidl, out SFGAOF rgfInOut);
        [PreserveSig] int GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        [PreserveSig] int GetDisplayNameOf(IntPtr pidl, uint uFlags, IntPtr pName);
        [PreserveSig] int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
    }

    [ComImport, Guid("000214F2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumIDList
    {
        [PreserveSig] int Next(uint celt, out IntPtr rgelt, out int pceltFetched);
        [PreserveSig] int Skip(uint celt);
        [PreserveSig] int Reset();
        [PreserveSig] int Clone(out IEnumIDList ppenum);
    }

    [DllImport("shell32.dll")]
    public static extern int SHGetDesktopFolder(ref IShellFolder ppshf);

    [DllImport("shell32.dll")]
    public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, ref IntPtr ppidl);

    [DllImport("shell32.dll")]
    public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

    [DllImport("shlwapi.dll", CharSet = CharSet.Auto, EntryPoint = "StrRetToBuf")]
    private static extern int NativeStrRetToBuf(IntPtr pstr, IntPtr pidl, StringBuilder pszBuf, uint cchBuf);

    /// <summary>
    /// Reads the display name of an absolute item ID list (flags as SHGDN) through the desktop
    /// folder into <paramref name="strret"/>, at most <paramref name="cchBuf"/> characters.
    /// </summary>
    public static void StrRetToBuf(IntPtr pidl, uint uFlags, out STRRET strret, uint cchBuf, STRRET_TYPE type)
    {
        strret = new STRRET { uType = type, cStr = string.Empty };
        IShellFolder desktop = null;
        int hr = SHGetDesktopFolder(ref desktop);
        if (hr != 0) Marshal.ThrowExceptionForHR(hr);

        IntPtr native = Marshal.AllocCoTaskMem(STRRET_NATIVE_SIZE);
        try
        {
            hr = desktop.GetDisplayNameOf(pidl, uFlags, native);
            if (hr != 0) Marshal.ThrowExceptionForHR(hr);
            var buffer = new StringBuilder((int)Math.Min(cchBuf, MAX_PATH));
            // Frees the string the shell allocated inside the STRRET.
            hr = NativeStrRetToBuf(native, pidl, buffer, (uint)buffer.Capacity);
            if (hr != 0) Marshal.ThrowExceptionForHR(hr);
            strret.cStr = buffer.ToString();
        }
        finally
        {
            Marshal.FreeCoTaskMem(native);
            Marshal.ReleaseComObject(desktop);
        }
    }

    /// <summary>Appends the file system path of the item, or nothing for a virtual item.</summary>
    public static bool GetFullPath(IntPtr pidl, StringBuilder builder)
    {
        var path = new StringBuilder(MAX_PATH);
        if (!SHGetPathFromIDList(pidl, path)) return false;
        builder.Append(path.ToString());
        return true;
    }
}
