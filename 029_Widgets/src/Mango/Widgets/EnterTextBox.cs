/*
 * Makes Enter move focus like Tab: IsInputKey claims Return so KeyDown receives it, and the
 * handler sends a Tab keystroke and marks the key handled.
 */
using System.Windows.Forms;

namespace Mango.Widgets
{
	public class EnterTextBox : TextBox
	{
		public EnterTextBox()
		{
			this.KeyDown += new KeyEventHandler( OnKeyDown );
		}
		private void OnKeyDown( object sender, KeyEventArgs e )
		{
			if( e.KeyCode == Keys.Return )
			{
				SendKeys.Send( "{TAB}" );
				e.Handled = true;
			}
		}
		protected override bool IsInputKey( Keys keyData )
		{
			switch( keyData )
			{
				case Keys.Return:
					return true;
			}
			return base.IsInputKey( keyData );
		}
	}
}
