/*
 * Logs an exception under the given title, then shows its message in an error box, prefixed as
 * "prefix: " when a prefix is given and cut to at most 2000 characters.
 */
using System;
using System.Windows.Forms;

namespace Mango.Widgets
{
	public class ErrorDialog
	{
		public static void ShowException( string title, string msgPrefix, Exception ex )
		{
			FenteRia.Log.TraceError( title, ex );

			string message = ( String.IsNullOrEmpty( msgPrefix ) ? String.Empty : msgPrefix + ": " );

			message += ex.Message;

			// Paranoid about long messages
			const int c_maxMessageSize = 2000;
			if( message.Length > c_maxMessageSize )
			{
				message = message.Substring( 0, c_maxMessageSize );
			}

			System.Windows.Forms.MessageBox.Show(
				message, title, MessageBoxButtons.OK, MessageBoxIcon.Error
			);
		}
	}
}
