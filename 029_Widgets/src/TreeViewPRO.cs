/*
 * Shows a tree of shell items whose children are loaded only when a node is expanded, and draws
 * selected nodes itself when the control lacks focus. Each node keeps its ShellItem in Tag, and
 * expanding rebuilds the node's children from that item. Folders with subfolders get a single
 * placeholder child so the expand glyph appears before their contents are loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class ItemTreeView : TreeView
{
    protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
    {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // Clearing removes the placeholder, and any earlier children, so each expand rebuilds
            // from the current items instead of appending duplicates.
            e.Node.Nodes.Clear();

            var treeNodeTag = (ShellItem) e.Node.Tag;
            var children = treeNodeTag.EnumerateChildren();
            // Children keep their enumeration order when the display name equals either compared
            // value; otherwise they are sorted.
            if (treeNodeTag.GetDisplayName() != s.cx && treeNodeTag.GetDisplayName() != s.cw)
                children.Sort();

            foreach (ShellItem info in children)
            {
                var treeNode = new TreeNode();
                treeNode.Text = info.GetDisplayName();

                // Items without a full path are keyed by display name instead.
                if (string.IsNullOrEmpty(info.ReadFullPath()))
                    treeNode.Name = info.GetDisplayName();
                else
                    treeNode.Name = info.GetPath();

                treeNode.ImageIndex = info.GetImageIndex();
                treeNode.SelectedImageIndex = info.GetImageIndex();
                treeNode.Tag = info;

                if (info.IsFolder() && info.HasSubFolders())
                    treeNode.Nodes.Add(TreeNodeLabels.PlaceholderText);

                e.Node.Nodes.Add(treeNode);
            }

            base.OnBeforeExpand(e);
        }
        finally
        {
            // Runs even if enumeration throws, so the wait cursor never stays set.
            Cursor.Current = Cursors.Default;
        }
    }

    protected override void OnDrawNode(DrawTreeNodeEventArgs e)
    {
        // Only a state of exactly Selected while unfocused is painted here, in highlight colours
        // so the selection stays visible; every other state uses default drawing.
        if (e.State == TreeNodeStates.Selected && !Focused)
        {
            var font = e.Node.TreeView.Font;
            var foreColor = SystemColors.HighlightText;
            var highlightText = SystemColors.Highlight;

            e.Graphics.FillRectangle(new System.Drawing.SolidBrush(highlightText), e.Bounds);
            ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, foreColor, highlightText);
            TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, foreColor, highlightText);
        }
        else
            e.DrawDefault = true;
    }
}

internal sealed class TreeNodeLabels
{
    public static string PlaceholderText = StringLookup.ci(-1473635068);
    public TreeNodeLabels() { }
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListHelpers
{
    internal static bool HasItems<T>(List<T> list)
    {
        // A null list throws rather than counting as empty.
        if (list == null)
            throw new ArgumentNullException();
        return list.Count != 0;
    }
}
