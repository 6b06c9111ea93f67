/*
 * Opens an FT232R-type FTDI device whose description names an FT245 or Fusion part and configures
 * it. A background task then waits on the driver's receive-character event, reads every pending
 * byte and raises ByteReceivedEvent once per byte, in arrival order. Outgoing bytes go straight to
 * the driver's Write. Every driver status passes through ProcessUsbStatus, so any non-OK result is
 * logged and thrown. The constructor connects and starts the task; Disconnect or Dispose cancels
 * the task, waits for it and closes the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using FenteRia;
using System.Threading.Tasks;
using Scanner.Data;

namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// This implementation of the IUsbConnection interface uses the Future Technology Devices
    /// International (FTDI) API (which is freely available online) for full-speed USB 2.0 to
    /// enable low-level communication with cameras that are USB interfaced.
    /// </summary>
    internal class UsbConnection : IUsbConnection, IDisposable
    {
        const string DEVICE_STRING_245 = @"FT245R";
        const string DEVICE_STRING_FUSION = @"Fusion";

        public event Action<byte> ByteReceivedEvent;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Static, so every instance shares one device: each constructor replaces it, and a
        /// Disconnect on any instance closes and clears it for all.
        /// </summary>
        static FTDI m_device;
        EventWaitHandle m_waitHandle;
        Task m_eventServiceTask;
        CancellationTokenSource m_eventCancelTokenSource;
        FTDI.FT_STATUS m_lastFtdiError;

        /// <summary>
        /// The wait handle and token source must exist before StartEventService, which registers
        /// the handle and passes the token to the task. If Connect throws, the task never starts
        /// and IsConnected stays false.
        /// </summary>
        public UsbConnection(uint baudRate)
        {
            m_device = new FTDI();

            m_waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            m_eventCancelTokenSource = new CancellationTokenSource();

            Connect(baudRate);
            StartEventService();
        }

        public static byte EVENT_CHARACTER = 0xF9;

        public void Send(byte b)
        {
            Send(new byte[] { b });
        }

        public void Send(IEnumerable<byte> bytes)
        {
            // The sequence is copied once, so a lazy source is enumerated a single time. A non-OK
            // write status throws.
            byte[] buffer = bytes.ToArray();
            uint wrote = 0;
 
            ProcessUsbStatus(m_device.Write(buffer, buffer.Length, ref wrote));
        }

        public void Reset()
        {
            FTDI.FT_STATUS retStat;
            retStat = m_device.ResetDevice();
            ProcessUsbStatus(retStat);
        }

        public void Disconnect ()
        {
            // IsConnected drops first. After the cancel, the receive loop exits once its current
            // wait of at most 100 ms ends, and Wait blocks until it has. Exceptions the loop threw
            // arrive wrapped in an AggregateException and are logged. A TaskCanceledException,
            // raised when the token was cancelled before the task began, is not logged. The
            // finally block clears the token and the task, and the device is nulled, so a second
            // call skips both blocks.
            IsConnected = false;
            if (m_eventCancelTokenSource != null)
            {
                try
                {
                    m_eventCancelTokenSource.Cancel(true);
                    if (m_eventServiceTask != null)
                    {
                        m_eventServiceTask.Wait();
                    }
                }
                catch (Exception e)
                {
                    Exception x = e;

                    if (x is AggregateException) // Get any exception from the task itself
                    {
                        if (x.InnerException != null)
                        {
                            if (!(x.InnerException is TaskCanceledException)) // Ignore TCE if from cancel
                            {
                                Log.TraceError("FtdiConnection:Disconnect", x);
                            }
                        }
                    }
                    else
                    {
                        Log.TraceError("FtdiConnection:Disconnect", x);
                    }
                }
                finally
                {
                    m_eventCancelTokenSource.Dispose();
                    m_eventCancelTokenSource = null;
                    m_eventServiceTask = null;
                }
            }
            if (m_device != null)
            {
                m_device.Close();
                m_device = null;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        #region Private Methods

        #region Connect
        /// <summary>
        /// Each step throws on failure, so IsConnected becomes true only after every setting is
        /// applied. Baud rate and 8-N-1 framing are set only when the opened device's description
        /// contains FT245; other devices skip those calls. The enabled event character
        /// END_OF_MESSAGE_CHAR makes the chip pass buffered data on as soon as that byte arrives,
        /// instead of waiting out the 16 ms latency timer. The error character is disabled.
        /// </summary>
        private void Connect (uint baudRate)
        {
            ProcessUsbStatus(CheckForDevices());

            int designOnePlusIndex = GetDspDeviceIndex();

            ProcessUsbStatus(m_device.OpenByIndex(Convert.ToUInt32(designOnePlusIndex)));
            Log.TraceDebug("UsbConnection attempting to open DSP at device index {0}", designOnePlusIndex);

            string description;
            ProcessUsbStatus(m_device.GetDescription(out description));
            Log.TraceDebug("UsbConnection opened DSP device with description: {0}", description);

            if (description.Contains(DEVICE_STRING_245))
            {
                ProcessUsbStatus(m_device.SetBaudRate(baudRate));
                Log.TraceDebug("UsbConnection using baud rate for FT245: " + baudRate.ToString());

                // Set data characteristics - Data bits, Stop bits, Parity
                ProcessUsbStatus(m_device.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE));
            }

            //this seems to be needed to handle the command response properly.
            //theories: 
            //     - the default Timeouts are 0: http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.readtimeout(v=vs.100).aspx
            //     - Latency in receipt of returned characters: http://www.ftdichip.com/Support/Knowledgebase/index.html?latencytimerdescription.htm
            ProcessUsbStatus(m_device.SetLatency(16));
            // Set start and wait characters - no need to set wait characters
            ProcessUsbStatus(m_device.SetCharacters(CommandProcessor.END_OF_MESSAGE_CHAR, true, 0x00, false));

            IsConnected = true;
        }

        /// <summary>
        /// Polls the device count up to five times with 100 ms pauses, about half a second in all,
        /// before throwing. The status returned is the one from the successful poll.
        /// </summary>
        private FTDI.FT_STATUS CheckForDevices()
        {
            uint numDevicesFound = 0;
            for (int ii = 0; ii < 5; ++ii)
            {
                FTDI.FT_STATUS stat = m_device.GetNumberOfDevices(ref numDevicesFound);
                if (numDevicesFound > 0)
                {
                    Log.TraceDebug("UsbConnection found {0} FTDI devices.", numDevicesFound);
                    return stat;
                }
                Thread.Sleep(100);
            }
            throw new FTDIDeviceNotFoundException("UsbConnection could not find any devices - please check connections and power.");
        }

        /// <summary>
        /// Scans an eight-slot info list, whose unused slots may be null, for an FT232R whose
        /// description contains either device string. The returned index feeds OpenByIndex, and no
        /// match throws before any open is tried.
        /// </summary>
        private int GetDspDeviceIndex()
        {
            var deviceList = new FTDI.FT_DEVICE_INFO_NODE[8];

            Log.TraceDebug("UsbConnection looking for DSP device.");
            ProcessUsbStatus(m_device.GetDeviceList(deviceList));

            int iRetVal = ArrayUtil.FindIndex(deviceList, a => a != null && a.Type == FTDI.FT_DEVICE.FT_DEVICE_232R && (a.Description.Contains(DEVICE_STRING_245) || a.Description.Contains(DEVICE_STRING_FUSION)));
            if (iRetVal < 0)
            {
                throw new FTDI.FT_EXCEPTION("The micro controller device could not be found.  Is it turned on?");
            }
            else
            {
                FTDI.FT_DEVICE_INFO_NODE device = deviceList[iRetVal];
                Log.TraceDebug("Device {0} is the DSP. Serial just retrieved {1} ", iRetVal, device.SerialNumber);
                Log.TraceDebug("DSP Description: {0}", device.Description);
                Log.TraceDebug("DSP ID: {0} ", device.ID);
            }
            return iRetVal;
        }
        #endregion

        #region Data Ready Notification

        /// <summary>
        /// The RX-character notification is registered before the task starts, so no signal is
        /// missed. Because the token is passed to Task.Run, a cancel before the task starts leaves
        /// it in the cancelled state, which Disconnect recognises.
        /// </summary>
        private void StartEventService()
        {
            m_device.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, m_waitHandle);

            m_eventServiceTask = Task.Run(() => ServiceCharacterReceipt(), m_eventCancelTokenSource.Token);
        }

        /// <summary>
        /// Each wait lasts at most 100 ms, so the token is rechecked at least that often even with
        /// no traffic. Handlers run on this background thread, one byte at a time. A driver error
        /// throws out of the loop and ends the task; the exception surfaces only when Disconnect
        /// waits on it.
        /// </summary>
        private void ServiceCharacterReceipt()
        {
            while (!m_eventCancelTokenSource.Token.IsCancellationRequested)
            {
                if (m_waitHandle.WaitOne(100))
                {
                    uint bytesAvailable = 0;

                    ProcessUsbStatus(m_device.GetRxBytesAvailable(ref bytesAvailable));
                    if (bytesAvailable > 0)
                    {
                        uint bytesRead = 0;
                        byte[] buffer = new byte[bytesAvailable];
                        ProcessUsbStatus(m_device.Read(buffer, bytesAvailable, ref bytesRead));

                        if (ByteReceivedEvent != null)
                        {
                            foreach (var readByte in buffer)
                            {
                                ByteReceivedEvent(readByte);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Error handling

        /// <summary>
        /// A non-OK status is logged and kept in m_lastFtdiError before the throw, because the
        /// thrown exception's message does not carry the status.
        /// </summary>
        void ProcessUsbStatus(FTDI.FT_STATUS stat)
        {
            if (stat == FTDI.FT_STATUS.FT_OK)
            {
                return;
            }
            else
            {
                Log.TraceError("UsbConnection FTDI Error: {0}", stat);
                m_lastFtdiError = stat;
                throw new FTDI.FT_EXCEPTION("The Ftdi compoenent api did not return okay status.");
            }
        }

        #endregion
        #endregion
    }
}
