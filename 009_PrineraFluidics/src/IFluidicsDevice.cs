/*
 * Disposable device contract: connect to a named port, initialize, shut down and disconnect.
 */
using System;
using System.IO.Ports;

namespace Prinera.Fluidics
{
    public interface IFluidicsDevice : IDisposable
    {
        void Connect(string portName);
        void Initialize();
        void Shutdown();
        void Disconnect();
    }
}
