/*
 * Builds a fixed set of Edit menu items (Undo, Redo, Cut, Copy, Paste, Delete, Select All, plus
 * two separators) and routes them to whichever control has keyboard focus. When the menu opens,
 * OnEditClick asks the focused control what it can do, as an EditState bit mask, and enables items
 * from that mask. When an item is clicked, OnMenuClick sends the item's EMenuItem tag to the same
 * control. Text boxes and DataGridViews are handled directly; any other control is searched up its
 * parent chain for an ISupportsEdit implementer. CreateMenus must run before
 * RegisterMenuClickEvents, since both index m_menuItems by EMenuItem value.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
	public abstract class EditManager
	{
		#region State/menu enums

		/// <summary>
		/// Each value is a distinct power of two so a state can hold any mix, e.g. CopyEnabled |
		/// SelectAllEnabled = 32 + 128 = 160.
		/// </summary>
		[Flags]
		protected enum EditState
		{
			None = 0,
			UndoVisible = 1,
			RedoVisible = 2,
			UndoEnabled = 4,
			RedoEnabled = 8,
			CutEnabled = 16,
			CopyEnabled = 32,
			PasteEnabled = 64,
			SelectAllEnabled = 128,
			DeleteEnabled = 256,
			RenameEnabled = 512,
			PropertiesEnabled = 1024,
		};

		/// <summary>
		/// Each value's ordinal is also the item's index in m_menuItems: UNDO = 0 through SELECTALL
		/// = 8, with the separators at 2 and 7.
		/// </summary>
		protected enum EMenuItem
		{
			UNDO,
			REDO,
			REDOSEPARATOR,
			CUT,
			COPY,
			PASTE,
			DELETE,
			DELETESEPARATOR,
			SELECTALL,
		}

		#endregion

		protected EditManager()
		{
			// Sizes the array to the enum's nine values; the slots stay null until CreateMenus
			// fills them.
			m_menuItems = new ToolStripItem[Enum.GetValues( typeof( EMenuItem ) ).Length];
		}

		#region Menu wiring

		protected void CreateMenus()
		{			
			// Redo/Cut separators get handled explicitly
			m_menuItems[0] = CreateMenuItem( EMenuItem.UNDO, "Undo", "Ctrl+Z", "&Undo" );
			m_menuItems[1] = CreateMenuItem( EMenuItem.REDO, "Redo", "Ctrl+Y", "&Redo" );
			// Slots 2 and 7 are plain separators with no Tag, so the click wiring skips them.
			m_menuItems[2] = new ToolStripSeparator();
			m_menuItems[3] = CreateMenuItem( EMenuItem.CUT, "Cut", "Ctrl+X", "C&ut" );
			m_menuItems[4] = CreateMenuItem( EMenuItem.COPY, "Copy", "Ctrl+C", "&Copy" );
			m_menuItems[5] = CreateMenuItem( EMenuItem.PASTE, "Paste", "Ctrl+V", "&Paste" );
			m_menuItems[6] = CreateMenuItem( EMenuItem.DELETE, "Delete", "Del", "De&lete" );
			m_menuItems[7] = new ToolStripSeparator();
			m_menuItems[8] = CreateMenuItem( EMenuItem.SELECTALL, "Select All", "Ctrl+A", "Select All" );
		}

		/// <summary>
		/// Tag carries the EMenuItem so OnMenuClick can tell which command was chosen; the shortcut
		/// is display text only, since no ShortcutKeys are set.
		/// </summary>
		private ToolStripMenuItem CreateMenuItem( EMenuItem itemType, string name, string shortcut, string text )
		{
			var menuItem = new ToolStripMenuItem();
			menuItem.Tag = itemType;
			menuItem.Name = name;
			menuItem.ShortcutKeyDisplayString = shortcut;
			menuItem.Text = text;

			return menuItem;
		}

		/// <summary>
		/// Runs as the Edit menu drops down; state starts at None, so a focused control of no known
		/// kind leaves every command item disabled.
		/// </summary>
		protected void OnEditClick( object sender, EventArgs e )
		{
			var ctlFocus = Win32API.GetFrameworkControl( Win32API.GetFocus() );
			var state = EditState.None;

			// Is TextBox or derived from TextBox?
			if( ctlFocus is TextBoxBase tb )
			{
				state = GetTextBoxEditState( tb );
			}
			else if( ctlFocus is DataGridView dgv )
			{
				state = GetDataGridViewState( dgv );
			}
			else
			{
				// Not a TextBox/DataGridView type control...
				var isedt = GetISupportsEditControl( ctlFocus );
				if( isedt != null )
				{
					state = GetISupportsEditState( isedt );
				}
			}
			// An item is enabled only when its flag is set; a read-only TextBox with selected
			// text, for example, enables Copy and Select All, plus Undo if CanUndo.
			m_menuItems[0].Enabled = ( ( state & EditState.UndoEnabled ) != 0 );
			m_menuItems[1].Enabled = ( ( state & EditState.RedoEnabled ) != 0 );
			m_menuItems[3].Enabled = ( ( state & EditState.CutEnabled ) != 0 );
			m_menuItems[4].Enabled = ( ( state & EditState.CopyEnabled ) != 0 );
			m_menuItems[5].Enabled = ( ( state & EditState.PasteEnabled ) != 0 );
			m_menuItems[6].Enabled = ( ( state & EditState.DeleteEnabled ) != 0 );
			m_menuItems[8].Enabled = ( ( state & EditState.SelectAllEnabled ) != 0 );
			( m_menuItems[8] as ToolStripMenuItem ).Checked = false;
		}

		/// <summary>
		/// Copy needs a selection; Cut and Delete also need the box to be editable (not ReadOnly
		/// and Enabled); Paste needs editability plus usable clipboard data; Redo exists only for
		/// RichTextBox.
		/// </summary>
		protected EditState GetTextBoxEditState( TextBoxBase textbox )
		{
			var textSelected = ( textbox.SelectionLength > 0 );
			var editable = !textbox.ReadOnly && textbox.Enabled;
			var fRichTextbox = textbox is RichTextBox;
			var canSelect = ( textbox.Text.Length > 0 );
			var state = EditState.UndoVisible;

			// Always visible, but sometimes disabled
			if( fRichTextbox )
			{
				state |= EditState.RedoVisible;
				if( ( (RichTextBox)textbox ).CanRedo )
				{
					state |= EditState.RedoEnabled;
				}
			}
			if( textbox.CanUndo )
			{
				state |= EditState.UndoEnabled;
			}
			if( canSelect )
			{
				state |= EditState.SelectAllEnabled;
			}
			if( textSelected )
			{
				state |= EditState.CopyEnabled;
			}
			if( editable )
			{
				if( textSelected )
				{
					state |= EditState.CutEnabled;
					state |= EditState.DeleteEnabled;
				}
				if( fRichTextbox )
				{
					// RichTextBox paste is checked through Win32API on the control's handle, while
					// a plain text box takes only Text-format data; the null-conditional makes an
					// empty clipboard count as nothing to paste.
					if( Win32API.CanPasteAnyFormat( textbox.Handle ) )
					{
						state |= EditState.PasteEnabled;
					}
				}
				else if( Clipboard.GetDataObject()?.GetDataPresent( DataFormats.Text ) == true )
				{
					state |= EditState.PasteEnabled;
				}
			}
			return state;
		}
		/// <summary>
		/// Grids offer only Copy and Select All, and Select All is enabled even for an empty grid.
		/// </summary>
		protected EditState GetDataGridViewState( DataGridView dataGridView )
		{
			var state = EditState.SelectAllEnabled;

			// Copy requires non-Null selection
			if( dataGridView.SelectedCells.Count > 0 )
			{
				state |= EditState.CopyEnabled;
			}
			return state;
		}
		/// <summary>
		/// Maps each Can* property of the ISupportsEdit control one-to-one onto its flag.
		/// </summary>
		protected EditState GetISupportsEditState( ISupportsEdit control )
		{
			EditState state = EditState.None;

			if( control.CanUndo )
			{
				state |= EditState.UndoEnabled;
			}
			if( control.CanRedo )
			{
				state |= EditState.RedoEnabled;
			}
			if( control.CanCut )
			{
				state |= EditState.CutEnabled;
			}
			if( control.CanCopy )
			{
				state |= EditState.CopyEnabled;
			}
			if( control.CanPaste )
			{
				state |= EditState.PasteEnabled;
			}
			if( control.CanSelectAll )
			{
				state |= EditState.SelectAllEnabled;
			}
			if( control.CanDelete )
			{
				state |= EditState.DeleteEnabled;
			}
			return state;
		}
		/// <summary>
		/// Walks up Parent to the first control implementing ISupportsEdit; returns null when
		/// ctlFocus is null or no ancestor qualifies, because the loop stops on null and casting
		/// null succeeds.
		/// </summary>
		protected ISupportsEdit GetISupportsEditControl( Control ctlFocus )
		{
			while( !( ctlFocus is ISupportsEdit ) && ( ctlFocus != null ) )
			{
				ctlFocus = ctlFocus.Parent;
			}
			return ( (ISupportsEdit)ctlFocus );
		}

		/// <summary>
		/// Follows the same type order as OnEditClick, so the control that supplied the enabled
		/// state receives the command.
		/// </summary>
		protected void OnMenuClick( object sender, EventArgs e )
		{
			var menuitem = sender as ToolStripMenuItem;
			var ctlFocus = Win32API.GetFrameworkControl( Win32API.GetFocus() );

			if( ctlFocus is TextBoxBase )
			{
				HandleTextBoxMenu( (TextBoxBase)ctlFocus, (EMenuItem)menuitem.Tag );
			}
			else if( ctlFocus is DataGridView )
			{
				HandleDataGridViewMenu( (DataGridView)ctlFocus, (EMenuItem)menuitem.Tag );
			}
			else
			{
				var edt = GetISupportsEditControl( ctlFocus );
				if( edt != null )
				{
					HandleISupportsEditMenu( edt, (EMenuItem)menuitem.Tag );
				}
			}
		}
		private void HandleTextBoxMenu( TextBoxBase control, EMenuItem item )
		{
			switch( item )
			{
				case EMenuItem.UNDO:
					control.Undo();
					break;
				case EMenuItem.REDO:
					// Redo does nothing on a plain TextBoxBase, matching GetTextBoxEditState,
					// which never enables it there.
					if( control is RichTextBox )
					{
						( (RichTextBox)control ).Redo();
					}
					break;
				case EMenuItem.CUT:
					control.Cut();
					break;
				case EMenuItem.COPY:
					control.Copy();
					break;
				case EMenuItem.PASTE:
					control.Paste();
					break;
				case EMenuItem.DELETE:
					// Replacing the selection with an empty string deletes it without touching the
					// clipboard.
					control.SelectedText = "";
					break;
				case EMenuItem.SELECTALL:
					control.SelectAll();
					break;
			}
		}
		/// <summary>
		/// Only Copy and Select All act on a grid; other commands fall through and do nothing.
		/// </summary>
		private void HandleDataGridViewMenu( DataGridView control, EMenuItem item )
		{
			switch( item )
			{
				case EMenuItem.COPY:
					if( IsAllSelected( control ) )
					{
						// Header text is included only when every cell is selected; afterwards the
						// mode is set to EnableWithoutHeaderText whatever it was before.
						control.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
					}
					// The true argument keeps the data on the clipboard after the application
					// exits.
					System.Windows.Forms.Clipboard.SetDataObject( control.GetClipboardContent(), true );
					control.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
					break;
				case EMenuItem.SELECTALL:
					control.SelectAll();
					break;
			}
		}
		/// <summary>
		/// Compares total cells with selected cells: a 3-row, 2-column grid with all 6 selected
		/// gives true, with 5 selected false; an empty grid gives 0 == 0, true.
		/// </summary>
		private bool IsAllSelected( DataGridView control )
		{
			var selectedCells = 0;
			var copyAll = false;
			var cellsCount = control.GetCellCount( DataGridViewElementStates.None );

			selectedCells = control.GetCellCount( DataGridViewElementStates.Selected );
			if( cellsCount == selectedCells )
			{
				copyAll = true;
			}
			return copyAll;
		}
		private void HandleISupportsEditMenu( ISupportsEdit control, EMenuItem item )
		{
			switch( item )
			{
				case EMenuItem.UNDO:
					control.Undo();
					break;
				case EMenuItem.REDO:
					control.Redo();
					break;
				case EMenuItem.CUT:
					control.Cut();
					break;
				case EMenuItem.COPY:
					control.Copy();
					break;
				case EMenuItem.PASTE:
					control.Paste();
					break;
				case EMenuItem.SELECTALL:
					control.EditSelectAll();
					break;
				case EMenuItem.DELETE:
					control.Delete();
					break;
			}
		}
		/// <summary>
		/// Attaches OnMenuClick to the seven command items, skipping both separators; a second call
		/// would attach another handler and run each command twice.
		/// </summary>
		protected void RegisterMenuClickEvents()
		{
			foreach( EMenuItem item in Enum.GetValues( typeof( EMenuItem ) ) )
			{
				if( item != EMenuItem.REDOSEPARATOR )
				{
					if( item != EMenuItem.DELETESEPARATOR )
					{
						m_menuItems[(int)item].Click += new EventHandler( OnMenuClick );
					}
				}
			}
		}
		/// <summary>
		/// Removal with a new delegate works because delegates compare equal by target and method.
		/// </summary>
		protected void UnRegisterMenuClickEvents()
		{
			foreach( EMenuItem item in Enum.GetValues( typeof( EMenuItem ) ) )
			{
				if( item != EMenuItem.REDOSEPARATOR )
				{
					if( item != EMenuItem.DELETESEPARATOR )
					{
						m_menuItems[(int)item].Click -= new EventHandler( OnMenuClick );
					}
				}
			}
		}

		#endregion
		#region Member variables

		/// <summary>
		/// Indexed by EMenuItem ordinal and shared with subclasses, which add these items to their
		/// own menu.
		/// </summary>
		protected ToolStripItem[] m_menuItems;

		#endregion
	}
}
