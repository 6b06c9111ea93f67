/*
 * Gives acquisition devices one shared lifecycle of connect, make safe, initialize, shut down and
 * disconnect. Each public step logs, calls the matching abstract ...Impl hook and then updates a
 * state flag, and these flags enforce the order: MakeSafeToInitialize throws unless the device is
 * connected, and InitializeAfterConnect throws unless it has been made safe. Connect and
 * Disconnect also raise ConnectionChangedEvent, while the progress and news events go through
 * protected helpers for derived classes. Every log and exception message casts this to Device for
 * its Name, so the code works only in subclasses of Device.
 */
using System;

using FenteRia;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// This class implements a large chunk of the IComplexSetup interface,
    /// which is implemented by all acquisition Devices
    /// </summary>
    public abstract class ConnectionHelper : IComplexSetup
    {
        public event ConnectionEventHandler ConnectionChangedEvent;
        public event Func<object, Mango.Data.ProgressEventArgs, bool> ProgressEvent;
        public event Func<object, string, bool> NewsEvent;
        /// <summary>
        /// Only ReportEmergency sets this to true, and nothing in this class clears it; it is
        /// protected so derived devices can read it.
        /// </summary>
        protected bool m_emergencyReported = false;

        public bool IsConnected { get; private set; }
        public bool IsSafeToInitialize { get; private set; }
        public bool IsInitialized { get; private set; }

        public ConnectionHelper()
        {
            IsConnected = false;
        }

        /// <summary>
        /// Calls DisconnectImpl whatever the value of IsConnected; if the hook throws, the flag
        /// keeps its old value and no event is raised.
        /// </summary>
        public void Disconnect()
        {
            Log.TraceInformation("Disconnecting from '{0}'...", ((Device)this).Name);
            DisconnectImpl();
            Log.TraceInformation("Disconnected from '{0}'.", ((Device)this).Name);
            IsConnected = false;
            FireConnectionEvent(ConnectionStatus.Disconnected);
        }

        protected abstract void DisconnectImpl();

        /// <summary>
        /// IsConnected and the Connected event come only after ConnectImpl returns, so a throwing
        /// hook leaves the flag unchanged and notifies nobody.
        /// </summary>
        public virtual void Connect()
        {
            Log.TraceInformation("Connecting to '{0}'...", ((Device)this).Name);
            ConnectImpl();
            IsConnected = true;
            FireConnectionEvent(ConnectionStatus.Connected);
            Log.TraceInformation("Connected to '{0}'.", ((Device)this).Name);
        }


        protected abstract void ConnectImpl();

        /// <summary>
        /// Precondition: Connect must have succeeded, or this throws before the hook runs.
        /// </summary>
        public virtual void MakeSafeToInitialize()
        {
            Log.TraceInformation("Making device '{0}' ready to initialize...", ((Device)this).Name);
            if (!IsConnected)
            {
                throw new InvalidOperationException(string.Format("This '{0}' instance can't do anything because it's not connected.", ((Device)this).Name));
            }
            MakeSafeToInitializeImpl();
            IsSafeToInitialize = true;
            Log.TraceInformation("Device '{0}' ready to initialize.", ((Device)this).Name);
        }

        protected abstract void MakeSafeToInitializeImpl();

        /// <summary>
        /// Precondition: MakeSafeToInitialize must have succeeded, or this throws before the hook
        /// runs.
        /// </summary>
        public virtual void InitializeAfterConnect()
        {
            Log.TraceInformation("Initializing '{0}'...", ((Device)this).Name);
            if (!IsSafeToInitialize)
            {
                throw new InvalidOperationException(string.Format("This '{0}' instance can't do anything because you haven't made it safe yet.", ((Device)this).Name));
            }
            InitializeAfterConnectImpl();
            IsInitialized = true;
            Log.TraceInformation("Initialized '{0}'.", ((Device)this).Name);
        }

        protected abstract void InitializeAfterConnectImpl();

        /// <summary>
        /// Clears only IsInitialized, and only once the hook has returned.
        /// </summary>
        public virtual void ShutdownBeforeDisconnect()
        {
            Log.TraceInformation("Shutting down '{0}'...", ((Device)this).Name);
            ShutdownBeforeDisconnectImpl();
            Log.TraceInformation("Shut down '{0}'.", ((Device)this).Name);
            IsInitialized = false;
        }

        protected abstract void ShutdownBeforeDisconnectImpl();

        public void ReportEmergency()
        {
            m_emergencyReported = true;
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, inside Connect or Disconnect.
        /// </summary>
        protected void FireConnectionEvent(ConnectionStatus status)
        {
            if (ConnectionChangedEvent != null)
            {
                ConnectionChangedEvent(this, new ConnectionEventArgs(status));
            }
        }

        /// <summary>
        /// The bool returned by the handlers is discarded.
        /// </summary>
        protected void FireProgressEvent(int stateNow, int totalStates)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, new Mango.Data.ProgressEventArgs(stateNow, totalStates, false));
            }
        }

        protected void FireNewsEvent(string news)
        {
            if (NewsEvent != null)
            {
                NewsEvent(this, news);
            }
        }
    }


    public abstract class Device : ConnectionHelper, IDisposable
    {
        public string Name { get; protected set; }

        /// <summary>
        /// Calls Disconnect directly, without ShutdownBeforeDisconnect and without checking
        /// IsConnected.
        /// </summary>
        public virtual void Dispose()
        {
            Disconnect();
        }
    }
}
