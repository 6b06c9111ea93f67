/*
 * Fills a supplied context menu with the edit menu items made by CreateMenus, which must run
 * first, and runs OnEditClick whenever the menu opens.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
  public class ContextEditMenuManager : EditManager
  {
    private ContextMenuStrip contextMenu;

    public void ConnectMenus(ContextMenuStrip editContextMenu)
    {
      CreateMenus();
      this.contextMenu = editContextMenu;
      contextMenu.Items.AddRange(m_menuItems);
      contextMenu.Opened += new System.EventHandler(OnEditClick);
      RegisterMenuClickEvents();
    }
  }
}
