/*
 * Attaches the shared Edit items to a given menu item once, refreshing their enabled state on each
 * DropDownOpening and wiring their clicks.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
	/// <summary>
	/// Manages the Edit menus
	/// </summary>
	public class EditMenuManager : EditManager
	{
		public void ConnectMenus( ToolStripMenuItem menuItemEdit )
		{
			// m_menuItemEdit doubles as a connected flag, so later calls are ignored.
			if( m_menuItemEdit == null )
			{
				CreateMenus();

				m_menuItemEdit = menuItemEdit;
				m_menuItemEdit.DropDownItems.AddRange( m_menuItems );
				m_menuItemEdit.DropDownOpening += new EventHandler( OnEditClick );
				RegisterMenuClickEvents();
			}
		}

		#region Member variables

		private ToolStripMenuItem m_menuItemEdit = null;

		#endregion
	}
}
