// Stands in for the FTDI D2XX managed wrapper (FTD2XX_NET.FTDI over the vendor's ftd2xx driver),
// which is not available here. Only the members the suite calls are present. Devices are found the
// way Linux exposes FTDI USB serial adapters: the /dev/serial/by-id entries named "usb-FTDI_...";
// an opened device is driven through its tty with System.IO.Ports.SerialPort. With no FTDI device
// attached it finds none (count 0, FT_OK), as the real wrapper does.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        const string ByIdFolder = "/dev/serial/by-id";
        const string FtdiPrefix = "usb-FTDI_";

        SerialPort m_port;
        FT_DEVICE_INFO_NODE m_node;
        EventWaitHandle m_eventHandle;

        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_BM = 0,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232,
            FT_DEVICE_232R,
            FT_DEVICE_2232H,
            FT_DEVICE_4232H,
            FT_DEVICE_232H,
            FT_DEVICE_X_SERIES
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_7 = 0x07;
            public const byte FT_BITS_8 = 0x08;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0x00;
            public const byte FT_STOP_BITS_2 = 0x02;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0x00;
            public const byte FT_PARITY_ODD = 0x01;
            public const byte FT_PARITY_EVEN = 0x02;
            public const byte FT_PARITY_MARK = 0x03;
            public const byte FT_PARITY_SPACE = 0x04;
        }

        public class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 0x00000001;
            public const uint FT_EVENT_MODEM_STATUS = 0x00000002;
            public const uint FT_EVENT_LINE_STATUS = 0x00000004;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
            public IntPtr ftHandle;
            /// <summary>The tty the device is reached through (stand-in only).</summary>
            internal string PortPath;
        }

        public class FT_EXCEPTION : Exception
        {
            public FT_EXCEPTION() { }
            public FT_EXCEPTION(string message) : base(message) { }
            public FT_EXCEPTION(string message, Exception inner) : base(message, inner) { }
        }

        public bool IsOpen => m_port != null && m_port.IsOpen;

        /// <summary>FTDI adapters currently attached, in the order of their by-id names.</summary>
        static List<FT_DEVICE_INFO_NODE> Enumerate()
        {
            var nodes = new List<FT_DEVICE_INFO_NODE>();
            if (!Directory.Exists(ByIdFolder))
                return nodes;
            var names = new List<string>();
            foreach (string path in Directory.GetFileSystemEntries(ByIdFolder))
            {
                if (Path.GetFileName(path).StartsWith(FtdiPrefix, StringComparison.Ordinal))
                    names.Add(path);
            }
            names.Sort(StringComparer.Ordinal);
            foreach (string path in names)
            {
                // usb-FTDI_<product>_<serial>-if<NN>-port<N>, spaces in the product shown as '_'
                string name = Path.GetFileName(path).Substring(FtdiPrefix.Length);
                int ifAt = name.LastIndexOf("-if", StringComparison.Ordinal);
                if (ifAt > 0)
                    name = name.Substring(0, ifAt);
                int serialAt = name.LastIndexOf('_');
                string product = serialAt > 0 ? name.Substring(0, serialAt) : name;
                string serial = serialAt > 0 ? name.Substring(serialAt + 1) : string.Empty;
                string description = product.Replace('_', ' ');
                nodes.Add(new FT_DEVICE_INFO_NODE
                {
                    Type = TypeFromDescription(description),
                    ID = 0x04030000,
                    SerialNumber = serial,
                    Description = description,
                    PortPath = path,
                });
            }
            return nodes;
        }

        static FT_DEVICE TypeFromDescription(string description)
        {
            string d = description.ToUpperInvariant();
            if (d.Contains("232R") || d.Contains("245R")) return FT_DEVICE.FT_DEVICE_232R;
            if (d.Contains("2232H")) return FT_DEVICE.FT_DEVICE_2232H;
            if (d.Contains("4232H")) return FT_DEVICE.FT_DEVICE_4232H;
            if (d.Contains("232H")) return FT_DEVICE.FT_DEVICE_232H;
            if (d.Contains("230X") || d.Contains("231X") || d.Contains("234X")) return FT_DEVICE.FT_DEVICE_X_SERIES;
            return FT_DEVICE.FT_DEVICE_UNKNOWN;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Enumerate().Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Fills devicelist from its start; the list must hold every attached device.</summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist == null)
                return FT_STATUS.FT_INVALID_PARAMETER;
            List<FT_DEVICE_INFO_NODE> nodes = Enumerate();
            if (devicelist.Length < nodes.Count)
                return FT_STATUS.FT_INVALID_PARAMETER;
            for (int i = 0; i < nodes.Count; i++)
                devicelist[i] = nodes[i];
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            List<FT_DEVICE_INFO_NODE> nodes = Enumerate();
            if (index >= nodes.Count)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            var port = new SerialPort(nodes[(int)index].PortPath);
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                port.Dispose();
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            m_port = port;
            m_node = nodes[(int)index];
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (m_port == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            m_port.DataReceived -= OnDataReceived;
            m_port.Close();
            m_port.Dispose();
            m_port = null;
            m_node = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = string.Empty;
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            ComPortName = m_node.PortPath;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDescription(out string Description)
        {
            Description = string.Empty;
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            Description = m_node.Description;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            try { m_port.BaudRate = (int)BaudRate; }
            catch (Exception) { return FT_STATUS.FT_INVALID_BAUD_RATE; }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            if ((DataBits != FT_DATA_BITS.FT_BITS_7 && DataBits != FT_DATA_BITS.FT_BITS_8)
                || (StopBits != FT_STOP_BITS.FT_STOP_BITS_1 && StopBits != FT_STOP_BITS.FT_STOP_BITS_2)
                || Parity > FT_PARITY.FT_PARITY_SPACE)
                return FT_STATUS.FT_INVALID_PARAMETER;
            m_port.DataBits = DataBits;
            m_port.StopBits = StopBits == FT_STOP_BITS.FT_STOP_BITS_2 ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One;
            m_port.Parity = (System.IO.Ports.Parity)Parity;
            return FT_STATUS.FT_OK;
        }

        /// <summary>The USB latency timer lives in the driver; the tty keeps its own.</summary>
        public FT_STATUS SetLatency(byte Latency)
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            return Latency < 1 ? FT_STATUS.FT_INVALID_PARAMETER : FT_STATUS.FT_OK;
        }

        /// <summary>Event/error characters only shorten USB latency; the tty delivers every byte.</summary>
        public FT_STATUS SetCharacters(byte EventChar, bool EventCharEnable, byte ErrorChar, bool ErrorCharEnable)
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle)
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            m_port.DataReceived -= OnDataReceived;
            m_eventHandle = (eventmask & FT_EVENTS.FT_EVENT_RXCHAR) != 0 ? eventhandle : null;
            if (m_eventHandle != null)
                m_port.DataReceived += OnDataReceived;
            return FT_STATUS.FT_OK;
        }

        void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            m_eventHandle?.Set();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            RxQueue = (uint)m_port.BytesToRead;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (dataBuffer.Length < numBytesToRead)
                numBytesToRead = (uint)dataBuffer.Length;
            try
            {
                while (numBytesRead < numBytesToRead)
                    numBytesRead += (uint)m_port.Read(dataBuffer, (int)numBytesRead, (int)(numBytesToRead - numBytesRead));
            }
            catch (IOException) { return FT_STATUS.FT_IO_ERROR; }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (dataBuffer.Length < numBytesToWrite)
                numBytesToWrite = dataBuffer.Length;
            try { m_port.Write(dataBuffer, 0, numBytesToWrite); }
            catch (IOException) { return FT_STATUS.FT_IO_ERROR; }
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Drops what is queued both ways, as a device reset does.</summary>
        public FT_STATUS ResetDevice()
        {
            if (!IsOpen)
                return FT_STATUS.FT_INVALID_HANDLE;
            m_port.DiscardInBuffer();
            m_port.DiscardOutBuffer();
            return FT_STATUS.FT_OK;
        }
    }
}
