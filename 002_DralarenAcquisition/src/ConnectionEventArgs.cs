/*
 * Defines the event signature and argument that carry a connection status change, with the status
 * held in a settable property.
 */
using System;
using Dralaren;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// The suppression keeps the EventHandler suffix that CA1711 would otherwise flag on this
   /// delegate.
   /// </summary>
   [System.Diagnostics.CodeAnalysis.SuppressMessage(@"Microsoft.Naming", @"CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
   public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs args);

   public class ConnectionEventArgs : EventArgs
   {
      public ConnectionEventArgs(ConnectionStatus activity)
      {
         ConnectionActivity = activity;
      }

      private ConnectionStatus mConnectionActivity;
      public ConnectionStatus ConnectionActivity
      {
         get { return mConnectionActivity; }
         set { mConnectionActivity = value; }
      }
   }

   public enum ConnectionStatus
   {
      Connected,
      Disconnected,
      PartiallyConnected
   }
}
