using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
	/// <summary>
	/// Focus and clipboard queries for the edit menus, answered through WinForms itself so they work
	/// wherever WinForms runs.
	/// </summary>
	internal static class Win32API
	{
		/// <summary>Handle of the control that has the keyboard focus in this process, or zero.</summary>
		public static IntPtr GetFocus()
		{
			foreach (Form form in Application.OpenForms)
			{
				if (!form.ContainsFocus) continue;
				var focused = FindFocused(form);
				if (focused != null) return focused.Handle;
			}
			return IntPtr.Zero;
		}

		/// <summary>The WinForms control that owns the window handle (or one of its parents), or null.</summary>
		public static Control GetFrameworkControl(IntPtr hWnd)
		{
			return hWnd == IntPtr.Zero ? null : Control.FromChildHandle(hWnd);
		}

		/// <summary>True when the rich text box with this handle can paste any format now on the clipboard.</summary>
		public static bool CanPasteAnyFormat(IntPtr hWnd)
		{
			var richTextBox = Control.FromHandle(hWnd) as RichTextBox;
			var data = Clipboard.GetDataObject();
			if (richTextBox == null || data == null) return false;
			foreach (var format in data.GetFormats())
			{
				if (richTextBox.CanPaste(DataFormats.GetFormat(format))) return true;
			}
			return false;
		}

		private static Control FindFocused(Control control)
		{
			if (control.Focused) return control;
			foreach (Control child in control.Controls)
			{
				if (child.ContainsFocus) return FindFocused(child);
			}
			return null;
		}
	}
}
