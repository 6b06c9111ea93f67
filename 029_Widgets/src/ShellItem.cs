/*
 * Wraps one entry of the shell namespace: its absolute item ID list, its display name, path,
 * folder flags and image index, and, for folders, its own IShellFolder. The public constructor
 * builds the desktop, and EnumerateChildren builds child folders through the private constructor,
 * binding each folder to its parent's IShellFolder. All instances share one static desktop folder
 * and a static count, so the shared folder is released only when the last disposed instance brings
 * the count to zero. Children are filtered before they are returned, so callers receive only the
 * entries meant to be shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using FenteRia;

internal sealed class ShellItem : IComparable<ShellItem>, IDisposable
{
    /// <summary>
    /// Shared desktop IShellFolder; every call to the public constructor refreshes it, and Dispose
    /// releases it when s_InstanceCount reaches zero.
    /// </summary>
    private static Shell32Util.IShellFolder s_ParentShellFolder;
    private static int s_InstanceCount;
    private Shell32Util.IShellFolder m_ShellFolder;

    private string m_DisplayName;
    private int m_ImageIndex;
    private bool m_IsFolder;
    private bool m_HasSubFolder;
    private string m_FullPath;
    private IntPtr m_PIDL = IntPtr.Zero;

    public ShellItem()
    {
        // A nonzero HRESULT is turned into the matching .NET exception, here and after every later
        // shell call.
        int returnCode = Shell32Util.SHGetDesktopFolder(ref s_ParentShellFolder);
        if (returnCode != 0)
        {
            Marshal.ThrowExceptionForHR(returnCode);
        }

        returnCode = Shell32Util.SHGetSpecialFolderLocation(IntPtr.Zero, Shell32Util.CSIDL.CSIDL_DESKTOP, ref m_PIDL);
        if (returnCode != 0)
        {
            Marshal.ThrowExceptionForHR(returnCode);
        }

        Shell32Util.STRRET strFile = default(Shell32Util.STRRET);
        Shell32Util.StrRetToBuf(m_PIDL, 0, out strFile, (uint)Marshal.SizeOf(strFile), Shell32Util.STRRET_TYPE.STRRET_CSTR);

        SetDisplayName(strFile.cStr);
        // Desktop values are fixed rather than queried: image 0, and it is a folder with
        // subfolders.
        SetImageIndex(0);
        SetIsFolder(true);
        SetHasSubFolders(true);
        SetPath(ReadFullPath());

        // The desktop's own folder is the shared static object, which is why Dispose must not
        // release it separately.
        m_ShellFolder = GetDesktopFolder();
        s_InstanceCount++;
    }

    private ShellItem(Shell32Util.IShellFolder a_ParentShellFolder, IntPtr a_PIDL, ShellItem a_Parent)
    {
        // ILCombine joins the parent's absolute list with the child's relative one, giving the new
        // item an ID list of its own that Dispose frees.
        m_PIDL = Shell32Util.ILCombine(a_Parent.GetItemIdList(), a_PIDL);

        Shell32Util.SFGAOF stateAttribute = Shell32Util.SFGAOF.SFGAO_FOLDER | Shell32Util.SFGAOF.SFGAO_HASSUBFOLDER;
        a_ParentShellFolder.GetAttributesOf(1, out m_PIDL, out stateAttribute);
        SetIsFolder(Convert.ToBoolean(stateAttribute & Shell32Util.SFGAOF.SFGAO_FOLDER));
        SetHasSubFolders(Convert.ToBoolean(stateAttribute & Shell32Util.SFGAOF.SFGAO_HASSUBFOLDER));

        Shell32Util.STRRET strFile = default(Shell32Util.STRRET);
        Shell32Util.StrRetToBuf(m_PIDL, 0, out strFile, (uint)Marshal.SizeOf(strFile), Shell32Util.STRRET_TYPE.STRRET_CSTR);

        // Only directly under the desktop, two looked-up names are replaced by
        // ShellFolderNames.Computer and ShellFolderNames.Network, so the name checks here and in
        // FolderTreeControl match them.
        if (a_Parent.GetDisplayName() == ShellFolderNames.Desktop)
        {
            if (strFile.cStr == StringLookup.GetString(-1473634754))
            {
                strFile.cStr = ShellFolderNames.Computer;
            }

            if (strFile.cStr == StringLookup.GetString(-1473634767))
            {
                strFile.cStr = ShellFolderNames.Network;
            }
        }

        SetDisplayName(strFile.cStr);
        SetPath(ReadFullPath());
        SetImageIndex(ResolveImageIndex());

        if (IsFolder())
        {
            // Binding uses the relative a_PIDL because the parent's IShellFolder resolves names
            // relative to itself; the result is what EnumerateChildren enumerates.
            uint returnCode = (uint)a_Parent.m_ShellFolder.BindToObject(a_PIDL, IntPtr.Zero, ref Shell32Util.IID_IShellFolder, out m_ShellFolder);
            if (returnCode != 0)
            {
                Marshal.ThrowExceptionForHR((int)returnCode);
            }
        }

        s_InstanceCount++;
    }

    public string GetDisplayName()
    {
        return m_DisplayName;
    }

    public void SetDisplayName(string a_DisplayName)
    {
        m_DisplayName = a_DisplayName;
    }

    public int GetImageIndex()
    {
        return m_ImageIndex;
    }

    public void SetImageIndex(int a_ImageIndex)
    {
        m_ImageIndex = a_ImageIndex;
    }

    public Shell32Util.IShellFolder GetDesktopFolder()
    {
        return s_ParentShellFolder;
    }

    public Shell32Util.IShellFolder GetShellFolder()
    {
        return m_ShellFolder;
    }

    public IntPtr GetItemIdList()
    {
        return m_PIDL;
    }

    public bool IsFolder()
    {
        return m_IsFolder;
    }

    public void SetIsFolder(bool a_IsFolder)
    {
        m_IsFolder = a_IsFolder;
    }

    public bool HasSubFolders()
    {
        return m_HasSubFolder;
    }

    public void SetHasSubFolders(bool a_HasSubFolder)
    {
        m_HasSubFolder = a_HasSubFolder;
    }

    public string GetPath()
    {
        return m_FullPath;
    }

    public void SetPath(string a_FullPath)
    {
        m_FullPath = a_FullPath;
    }

    private int ResolveImageIndex()
    {
        // 3 is the default for any name not listed below; the desktop uses 0 from the public
        // constructor.
        int imageIndex = 3;
        if (GetDisplayName() == ShellFolderNames.Computer)
        {
            imageIndex = 1;
        }
        else if (GetDisplayName() == ShellFolderNames.Network)
        {
            imageIndex = 2;
        }
        else if (GetDisplayName() == ShellFolderNames.EntireNetwork)
        {
            imageIndex = 4;
        }
        else if (GetDisplayName() == ShellFolderNames.WindowsNetwork)
        {
            imageIndex = 5;
        }

        return imageIndex;
    }

    /// <summary>
    /// Releases the static desktop folder only when the last instance is disposed.
    /// </summary>
    public void Dispose()
    {
        if (m_ShellFolder != null)
        {
            // The desktop item's folder is the same object as s_ParentShellFolder, so releasing it
            // here and again below would release it twice.
            if (!ReferenceEquals(m_ShellFolder, s_ParentShellFolder))
            {
                Marshal.ReleaseComObject(m_ShellFolder);
            }
            m_ShellFolder = null;
        }

        if (--s_InstanceCount == 0 && s_ParentShellFolder != null)
        {
            Marshal.ReleaseComObject(s_ParentShellFolder);
            s_ParentShellFolder = null;
        }

        // The list came from the shell allocator, through SHGetSpecialFolderLocation or ILCombine,
        // so it is freed with FreeCoTaskMem.
        if (!m_PIDL.Equals(IntPtr.Zero))
        {
            Marshal.FreeCoTaskMem(m_PIDL);
        }
    }

    public int CompareTo(ShellItem a_Item)
    {
        // Orders by display name using invariant culture and ignoring case, so "docs" and "Docs"
        // compare equal.
        return String.Compare(GetDisplayName(), a_Item.GetDisplayName(), StringComparison.InvariantCultureIgnoreCase);
    }

    public string ReadFullPath()
    {
        StringBuilder builder = new StringBuilder(256);
        Shell32Util.GetFullPath(m_PIDL, builder);
        return builder.ToString();
    }

    public List<ShellItem> EnumerateChildren()
    {
        uint returnCode = default(uint);

        // Only folders have an IShellFolder to enumerate.
        if (!IsFolder())
        {
            throw new Exception(StringLookup.GetString(-1473634781));
        }

        List<ShellItem> myItems = new List<ShellItem>();

        try
        {
            Shell32Util.IEnumIDList enumPIDL = null;
            // SHCONTF_FOLDERS asks for folders only, so files never reach the tree.
            returnCode = GetShellFolder().EnumObjects(IntPtr.Zero, Shell32Util.SHCONTF.SHCONTF_FOLDERS, out enumPIDL);

            if (returnCode != 0)
            {
                Marshal.ThrowExceptionForHR((int)returnCode);
            }

            IntPtr subItemIntPtr = IntPtr.Zero;
            int fetchedElements = 0;
            enumPIDL.Next(1, out subItemIntPtr, out fetchedElements);

            // One item is fetched at a time; the loop stops when Next returns a null pointer or
            // fetches none.
            while (!subItemIntPtr.Equals(IntPtr.Zero) && fetchedElements == 1)
            {
                ShellItem subItem = new ShellItem(s_ParentShellFolder, subItemIntPtr, this);

                if (IsDisplayFileSystemItem(subItem))
                {
                    myItems.Add(subItem);
                }

                // The child constructor made its own combined copy, so the enumerator's relative
                // pointer is freed straight away.
                Marshal.FreeCoTaskMem(subItemIntPtr);
                subItemIntPtr = IntPtr.Zero;
                fetchedElements = 0;
                enumPIDL.Next(1, out subItemIntPtr, out fetchedElements);
            }

            if (enumPIDL != null)
            {
                Marshal.ReleaseComObject(enumPIDL);
            }
        }
        catch (UnauthorizedAccessException exception)
        {
            // Access denied shows the user a notice naming this folder; any other failure is only
            // logged, and in both cases the children gathered so far are returned.
            MessageBox.Show(string.Format(StringLookup.GetString(-1473634582), GetDisplayName()), StringLookup.GetString(-1473634617), MessageBoxButtons.OK, MessageBoxIcon.Information);
            Log.TraceInformation(StringLookup.GetString(-1473634643), exception);
        }
        catch (Exception exception)
        {
            Log.TraceInformation(StringLookup.GetString(-1473634643), exception);
        }

        return myItems;
    }

    private bool IsDisplayFileSystemItem(ShellItem a_FileSystemItem)
    {
        // The checks run in order: the user folder under the desktop, one looked-up name under
        // Computer or the desktop, and files with a looked-up extension are always hidden.
        if (IsUsersFileSystem(a_FileSystemItem))
        {
            return false;
        }

        if (IsHiddenSpecialItem(a_FileSystemItem))
        {
            return false;
        }

        if (IsWindowsLibraryFile(a_FileSystemItem))
        {
            return false;
        }

        // Children of Computer skip the slide-folder check below.
        if (IsPCFileSystem(this))
        {
            return true;
        }

        if (MetadataUtil.IsSlideFolder(a_FileSystemItem.GetPath()))
        {
            return false;
        }

        return true;
    }

    private bool IsDesktopFileSystem(ShellItem a_Item)
    {
        if (a_Item.GetDisplayName() == ShellFolderNames.Desktop)
        {
            return true;
        }

        return false;
    }

    private bool IsPCFileSystem(ShellItem a_Item)
    {
        if (a_Item.GetDisplayName() == ShellFolderNames.Computer)
        {
            return true;
        }

        return false;
    }

    private bool IsUsersFileSystem(ShellItem a_Item)
    {
        if (IsDesktopFileSystem(this) == true)
        {
            if (a_Item.GetDisplayName() == ShellFolderNames.UserFolder)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsHiddenSpecialItem(ShellItem a_Item)
    {
        if (IsPCFileSystem(this) || IsDesktopFileSystem(this))
        {
            return a_Item.GetDisplayName() == StringLookup.GetString(-1473634675);
        }

        return false;
    }

    private bool IsWindowsLibraryFile(ShellItem a_FileSystemItem)
    {
        // Compares the extension of the item's path with a looked-up string, ignoring case.
        return StringUtil.EqualsSafe(Path.GetExtension(a_FileSystemItem.GetPath()), StringLookup.GetString(-1473634439), StringComparison.InvariantCultureIgnoreCase);
    }
}
