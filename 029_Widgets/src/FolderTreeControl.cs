/*
 * Shows the shell namespace as a tree rooted at the desktop and lets callers select a folder by
 * path and subscribe to selection changes. The desktop's direct children are loaded once at
 * construction. Navigate splits a path and walks it node by node from the network nodes or from
 * Computer, and on any failure it falls back to the expanded root. Selection changes, whether made
 * by the user or by the walk, reach subscribers through AfterSelect and RaiseSelectCallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FenteRia;

internal sealed class FolderTreeControl : UserControl
{
    private Action m_OnFileSelectedCallback;
    private TreeNode m_RootTreeNode;
    private ShellItem m_DesktopItem;
    private IContainer components;
    private ItemTreeView m_FileTree;

    public FolderTreeControl()
    {
        // Must come first, because it creates m_FileTree, which the image list setup writes to.
        InitializeComponent();
        InitializeFileSystemImageList();
    }

    public void AddChangedHandler(Action a_Action)
    {
        Action exchange = m_OnFileSelectedCallback;
        Action older;
        do
        {
            older = exchange;
            Action newer = (Action)Delegate.Combine(older, a_Action);
            // Stores the combined delegate only if the field still holds the value it was built
            // from; otherwise the returned current value is used for another attempt, so
            // concurrent callers don't lose each other's handlers.
            exchange = Interlocked.CompareExchange(ref m_OnFileSelectedCallback, newer, older);
        } while (exchange != older);
    }

    public void RemoveChangedHandler(Action a_Action)
    {
        Action exchange = m_OnFileSelectedCallback;
        Action older;
        do
        {
            older = exchange;
            Action newer = (Action)Delegate.Remove(older, a_Action);
            exchange = Interlocked.CompareExchange(ref m_OnFileSelectedCallback, newer, older);
        } while (exchange != older);
    }

    public string GetSelectedPath()
    {
        if (m_RootTreeNode != null)
        {
            return ((ShellItem)m_FileTree.SelectedNode.Tag).GetPath();
        }
        else
        {
            return String.Empty;
        }
    }

    public void Navigate(string a_Path)
    {
        if (IsPathFolder(a_Path))
        {
            try
            {
                SelectPathInternal(a_Path);
            }
            catch
            {
                // Any failure in the walk, such as Find matching nothing so that index 0 is out of
                // range, resets the view to the expanded root and notifies subscribers.
                m_FileTree.CollapseAll();
                m_FileTree.SelectedNode = m_RootTreeNode;
                m_FileTree.SelectedNode.Expand();
                RaiseSelectCallback();
            }
        }
    }

    private void InitializeFileSystemImageList()
    {
        m_FileTree.ImageList = ImageListManager.GetImageList();
        LoadFileSystems();
    }

    private void LoadFileSystems()
    {
        m_DesktopItem = new ShellItem();
        m_RootTreeNode = new TreeNode();
        m_RootTreeNode.Text = m_DesktopItem.GetDisplayName();
        m_RootTreeNode.ImageIndex = m_DesktopItem.GetImageIndex();
        m_RootTreeNode.SelectedImageIndex = m_DesktopItem.GetImageIndex();
        m_RootTreeNode.Tag = m_DesktopItem;

        foreach (ShellItem subItem in m_DesktopItem.EnumerateChildren())
        {
            var item = new TreeNode();
            item.Text = subItem.GetDisplayName();
            string itemPath = subItem.GetPath();
            // Find looks nodes up by Name, so naming by path lets SelectPathRemain match path
            // prefixes; items with no path fall back to their display name.
            item.Name = String.IsNullOrEmpty(itemPath) ? subItem.GetDisplayName() : itemPath;
            item.ImageIndex = subItem.GetImageIndex();
            item.SelectedImageIndex = subItem.GetImageIndex();
            item.Tag = subItem;
            if (subItem.IsFolder() && subItem.HasSubFolders())
            {
                // The placeholder child gives the node an expand button before its real children
                // are known.
                item.Nodes.Add(TreeNodeLabels.PlaceholderText);
            }

            m_RootTreeNode.Nodes.Add(item);
        }

        m_FileTree.Nodes.Clear();
        m_FileTree.Nodes.Add(m_RootTreeNode);
        m_RootTreeNode.Expand();
    }

    private void OnFilterNodeSelect(object a_Sender, TreeViewEventArgs a_Event)
    {
        RaiseSelectCallback();
    }

    private void RaiseSelectCallback()
    {
        if (m_OnFileSelectedCallback != null)
        {
            m_OnFileSelectedCallback();
        }
    }

    private void SelectPathInternal(string a_Path)
    {
        // With a backslash separator, \\srv\share\dir splits to ["", "", "srv", "share", "dir"]
        // and C:\a\b splits to ["C:", "a", "b"].
        List<string> inputNodes = new List<string>(a_Path.Split(Path.DirectorySeparatorChar));

        m_FileTree.SelectedNode.Expand();

        if (IsPathDesktop(inputNodes))
        {
            SelectPathDesktop(inputNodes);
            SelectPathUser(inputNodes);
            SelectPathComputer(inputNodes);
        }
        else
        {
            SelectPathMyPC(inputNodes);
            inputNodes[0] += StringLookup.GetString(-1473639637); // ドライブレターだけだと不正なRootディレクトリになってしまうので。
        }

        SelectPathRemain(inputNodes);
    }

    private bool IsPathFolder(string a_Path)
    {
        if (String.IsNullOrEmpty(a_Path))
        {
            return false;
        }

        return Directory.Exists(a_Path);
    }

    /// <summary>
    /// True when the path starts with two separators, as a UNC path does; with fewer than two
    /// segments, index 1 throws, and Navigate catches it.
    /// </summary>
    private static bool IsPathDesktop(List<string> a_InputNodes)
    {
        if ((string.IsNullOrEmpty(a_InputNodes[0])) && (string.IsNullOrEmpty(a_InputNodes[1])))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void SelectPathDesktop(List<string> a_InputNodes)
    {
        TreeNode[] rootNode = null;
        string desktopTag = a_InputNodes[2];

        // Windows 7とそれ以前でデスクトップにおけるサブフォルダの表示に差異がある
        List<string> desktopNodes;
        if (SysUtil.IsWin7())
        {
            desktopNodes = new List<string> { ShellFolderNames.Network, desktopTag };
        }
        else
        {
            desktopNodes = new List<string> { ShellFolderNames.Network, ShellFolderNames.EntireNetwork, ShellFolderNames.WindowsNetwork, Environment.UserDomainName, desktopTag };
        }

        // Each named level is selected and expanded in turn, ending at desktopTag, for example
        // "srv".
        foreach (string path in desktopNodes)
        {
            rootNode = m_FileTree.Nodes.Find(path, true);
            m_FileTree.SelectedNode = rootNode[0];
            m_FileTree.SelectedNode.Expand();
        }
    }

    private void SelectPathUser(List<string> a_InputNodes)
    {
        // ["", "", "srv", "share", "dir"] becomes ["srv", "share", "dir"].
        for (int removeIndex = 0; removeIndex < 2; removeIndex++)
        {
            a_InputNodes.RemoveAt(0);
            continue;
        }
    }

    private void SelectPathComputer(List<string> a_InputNodes)
    {
        // For example, ["srv", "share", "dir"] becomes [prefix + "srv\share", "dir"].
        a_InputNodes[0] = StringLookup.GetString(-1473639645) + Path.Combine(a_InputNodes[0], a_InputNodes[1]);
        a_InputNodes.RemoveAt(1); // 2個目の要素は、1個目の要素に結合してしまったので、削除しておく
    }

    private void SelectPathMyPC(List<string> a_InputNodes)
    {
        TreeNode[] pcNode = m_FileTree.Nodes.Find(ShellFolderNames.Computer, true); // MyPCのフォルダーを指定
        m_FileTree.SelectedNode = pcNode[0];
        m_FileTree.SelectedNode.Expand();
    }

    private void SelectPathRemain(List<string> a_InputNodes)
    {
        TreeNode[] resultNode = null;
        string parentNode = default(string);
        string searchPath = string.Empty;

        // searchPath gains one segment per pass, first "C:" plus its suffix, then that combined
        // with "a", then with "b", and each node it names is selected and expanded.
        foreach (string node in a_InputNodes)
        {
            parentNode = node;
            searchPath = Path.Combine(searchPath, parentNode);

            resultNode = m_FileTree.Nodes.Find(searchPath, true);
            // Setting SelectedNode raises AfterSelect, so subscribers may be called for every
            // intermediate node, not only the last one.
            m_FileTree.SelectedNode = resultNode[0];
            m_FileTree.SelectedNode.Expand();
        }
    }

    /// <summary>
    /// Disposes the images before their list, and then the desktop item, which releases the shared
    /// desktop folder only when it is the last shell item.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (m_FileTree != null && m_FileTree.ImageList != null)
            {
                foreach (Image image in m_FileTree.ImageList.Images)
                {
                    image.Dispose();
                }

                m_FileTree.ImageList.Dispose();
            }

            if (m_DesktopItem != null)
            {
                m_DesktopItem.Dispose();
            }

            if (components != null)
            {
                components.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds an owner-drawn tree that fills the control, keeps the selection highlighted without
    /// focus and routes AfterSelect to OnFilterNodeSelect.
    /// </summary>
    private void InitializeComponent()
    {
        m_FileTree = new ItemTreeView();
        SuspendLayout();

        m_FileTree.Dock = DockStyle.Fill;
        m_FileTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
        m_FileTree.HideSelection = false;
        m_FileTree.Location = new Point(0, 0);
        m_FileTree.Name = StringLookup.GetString(-1473639656);
        m_FileTree.Size = new Size(289, 454);
        m_FileTree.TabIndex = 0;
        m_FileTree.AfterSelect += new TreeViewEventHandler(OnFilterNodeSelect);

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(m_FileTree);
        Name = StringLookup.GetString(-1473639675);
        Size = new Size(289, 454);
        ResumeLayout(false);
    }
}
