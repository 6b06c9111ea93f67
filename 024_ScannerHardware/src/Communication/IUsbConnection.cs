using System;
using System.Collections.Generic;

namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// Interface for bulk USB communication.  Keeps the lower level details of USB
    /// communication outside of the IDspController interface
    /// </summary>
    public interface IUsbConnection : IDisposable
    {
        //! Event to function on ACK receipt

        event Action<byte> ByteReceivedEvent;

        //! Bool determining whether a USB connection has been made
        bool IsConnected { get; }

        /// <summary>
        /// Send a stream of data to the device.  Also see IDspController
        /// </summary>
        void Send(IEnumerable<byte> b);

        /// <summary>
        /// Single-byte send, next to the bulk overload above.
        /// </summary>
        void Send(byte b);

        /// <summary>
        /// The connection is also IDisposable; Reset, unlike Disconnect, stops traffic and resets
        /// the link.
        /// </summary>
        void Disconnect();

        // Stop USB comms and reset the WU1 link
        void Reset();
    }

}
