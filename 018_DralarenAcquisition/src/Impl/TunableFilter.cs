using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition.Impl
{
    /// <summary>
    /// Communicates with and controls the configID Tunable Filter.
    /// </summary>
    public class TunableFilter : IDisposable
    {
        private SerialPort m_PortName;
        private int m_Version;
        private Range<double> m_WavelengthRange;
        private int m_WaveplateStages;
        private int m_SerialNumber;
        private int m_SettleTimeMs;
        private ProductId m_ProductId;
        private bool m_HasAutomatedEngageInBeam;
        private bool m_ConfigurationsChecked;
        private List<TunableFilterBandwidth> m_Configurations;

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetPrivateProfileString([In] string section, [In] string key, [In] string defaultValue, [In, Out] StringBuilder returnedString, [In] uint size, [In] string fileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WritePrivateProfileString([In] string section, [In] string key, [In] string value, [In] string fileName);

        protected object m_lock = new object();
        private Latency m_LastLatency = Latency.Connect;
        private CommandPage m_CommandPage = CommandPage.Undefined;

        public TunableFilter()
        {
        }        
        
        public List<TunableFilterInfo> GetAvailableFilters()
        {
            var ports = TunableFilterHelper.GetResponsivePorts(Latency.Connect);

            if (ports.Count == 0)
            {
                throw new TunableFilterException(ErrorCode.DeviceNotPresent);
            }
            // Busy is reported only when every responsive port is busy. Otherwise the idle ports
            // are listed and the busy ones are skipped.
            if (ports.All(e => e.Busy))
            {
                throw new TunableFilterException(ErrorCode.DeviceBusy);
            }

            // Include only idle filters (not busy)
            var result = TunableFilterHelper.GetFilterList(ports.Where(e => !e.Busy), Latency.Connect);
            // Idle ports can still fail to yield a filter, so an empty list is reported as no
            // device present rather than returned.
            if (result.Count < 1)
            {
                throw new TunableFilterException(ErrorCode.DeviceNotPresent);
            }
            return result;
        }

        /// <summary>
        /// Converts a ConfigID error code to a human-readable string.
        /// </summary>
        /// <param name="code">An error code reported from the ConfigID.</param>
        /// <returns>A description of the error.</returns>
        public static string ErrorDescription(ErrorCode code)
        {
            // Codes above Success are the failure codes. Success and NoErrorInformationAvailable
            // are handled in the second switch.
            if (code > ErrorCode.Success)
            {
                switch (code)
                {
                    // Communication Specific
                    case ErrorCode.NotOpen:
                    case ErrorCode.BadHandle:
                        return "There is a communication problem with the device.";

                    case ErrorCode.NotInitialized:
                        return "Internal error: failed to initialize communication variables.";

                    case ErrorCode.AlreadyOpen:
                        return "The communication channel is already open.";

                    case ErrorCode.InterfaceNotAvailable:
                        return "The communication interface is unavailable--please check that it is installed, enabled, and free (not in use by another application).";

                    case ErrorCode.CommunicationFailed:
                    case ErrorCode.CommunicationGeneralFailure:
                        return "There was a communication error.";

                    case ErrorCode.DeviceNotPresent:
                    case ErrorCode.NoReplyToReadyQuery:
                    case ErrorCode.NoCharacterEcho:
                        return "The device did not respond to an initial query--please ensure that it is connected properly and powered on.";

                    case ErrorCode.SendFailed:
                        return "Internal error: failed to transmit a serial character.";

                    case ErrorCode.ReplyFailed:
                        return "The unexpected amount of data was received from the device.";

                    case ErrorCode.BlockSendFailed:
                        return "An invalid response was received from the device -- the device being communicated with likely is not a supported device.";

                    case ErrorCode.BlockReceiveFailed:
                        return "An invalid response was received from the device -- the device being communicated with likely is not working correctly or is not supported.";

                    case ErrorCode.CommandTooLong:
                        return "Internal error: the attempted command text is too long.";

                    case ErrorCode.SetParameterFailed:
                        return "The device did not properly accept the new setting--please re-attempt your action.";

                    case ErrorCode.GetParameterFailed:
                        return "Internal error: the device was unable to read back the required parameter.";

                    case ErrorCode.DeviceBusy:
                        return "The device is busy--please wait a few moments and try again.";

                    case ErrorCode.SetBlockTimeoutFailed:
                        return "Internal error: the communication port could not be initialized.";

                    case ErrorCode.SetFloatFailed:
                        return "Internal error: the device was unable to accept a command with a floating-point number parameter.";

                    case ErrorCode.InitializationFailed:
                        return "The internal interface module was unable to initialize.";

                    case ErrorCode.GetErrorFailed:
                        return "Internal error: a communication failure occurred when fetching an error message.";

                    case ErrorCode.VersionReadbackFailed:
                        return "Internal error: the internal interface module was unable to read back the firmware version.";

                    case ErrorCode.ConfigurationReadFailed:
                        return "The device was unable to read back the list configurations.";

                    // Misc.
                    case ErrorCode.AttemptToSetReadOnlyParameter:
                        return "Internal error: an attempt was made to set a read-only parameter.";

                    case ErrorCode.NullReturnPointer:
                        return "Internal error: a return value pointer was passed in as NULL.";

                    case ErrorCode.InternalRangeError:
                        return "Internal error: driver was passed a value outside of an expected range.";

                    case ErrorCode.TooManyDevicesOpen:
                        return "Internal error: too many concurrent devices are open.";

                    case ErrorCode.ObsoleteFunction:
                        return "The called function is an obsolete function, and no longer is valid for use with newer firmwares.";

                    case ErrorCode.ObsoleteDevice:
                        return "This firmware version is too old to use with the current driver.";

                    case ErrorCode.TruckMotionFailed:
                        return "Hardware engage motor failed to move in/out of the beam path. Verify that the hardware is free of obstructions (e.g. remove chute).";

                    case ErrorCode.OpenModeError:
                        return "The device did not become ready to connect in the time allowed.";

                    case ErrorCode.PortNameError:
                        return "The communication port of the device could not be found.";

                    // Beam Training Specific
                    case ErrorCode.NoWaveplatesPresent:
                    case ErrorCode.WaveplateStagesInvalid:
                        return "No waveplates are present.";

                    // Driver Specific
                    case ErrorCode.ObjectCreationFailed:
                    case ErrorCode.MemoryAllocationFailed:
                        return "Internal error: failed to create DLL object.";

                    case ErrorCode.UnsupportedFunction:
                        return "This function is not supported.";

                    default:
                        return "An unknown error occurred.";
                }
            }

            switch (code)
            {
                case ErrorCode.NoErrorInformationAvailable:
                    return "No error information is available.";

                case ErrorCode.Success:
                    // Success maps to an empty description rather than to a message.
                    return String.Empty;

                default:
                    return "An unknown error occurred.";
            }
        }
        
        /// <summary>
        /// Determines if the filter at the given port located is ready to connect.
        /// </summary>
        /// <param name="portName">Serial port name.</param>
        /// <returns>True if the device is ready to connect, false otherwise.</returns>
        public bool IsTunableFilterReadyToConnect(string portName)
        {
            lock (m_lock)
            {
                using (var port = TunableFilterHelper.CreateSerialPort(portName, Latency.Connect))
                {
                    try
                    {
                        // Only the first baud rate is tried here, unlike Connect, which tries them
                        // all.
                        port.BaudRate = TunableFilterHelper.BaudRates.First();
                        SerialPortHelpers.OpenSafely(port);
                        // The Neither status counts as ready to connect; only an explicit Busy
                        // reply gives false.
                        return TunableFilterHelper.ToStatus(TunableFilterHelper.GetBusyCheckReply(port)) != BusyStatus.Busy;
                    }
                    finally
                    {
                        SerialPortHelpers.CloseSafely(port);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes communication with a ConfigID Tunable Filter.
        /// </summary>
        /// <param name="portName">The name of the serial port, as in \\.\COM1.</param>
        /// <param name="clearBufferFirst">Send an escape character first and require a reply before querying the device.</param>
        /// <exception cref="TunableFilterException">Thrown when attempting to connect to the Tunable Filter failed.</exception>
        public void Connect(string portName, bool clearBufferFirst = false)
        {
            // The old port reference is dropped up front, so IsConnected reports false until this
            // attempt fully succeeds.
            m_PortName = null;
            // The page cache is reset before any device traffic. A fresh connection cannot trust a
            // page that was selected on an earlier port or baud rate.
            m_CommandPage = CommandPage.Undefined;

            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException(nameof(portName));
            }

            lock (m_lock)
            {
                SerialPort port = TunableFilterHelper.CreateSerialPort(portName, Latency.Connect);
                // Each supported baud rate is tried in order on the same port object. Only a
                // DeviceNotRespondingException moves on to the next rate; an IOException aborts
                // the whole attempt at once.
                foreach (var baudRate in TunableFilterHelper.BaudRates)
                {
                    try
                    {
                        port.BaudRate = baudRate;
                        SerialPortHelpers.OpenSafely(port);

                        if (clearBufferFirst)
                        {
                            // This doesn't guarantee the buffer is clear, rather it enables detection of an unexpected device
                            var data = new byte[2] { 27, 0 };
                            // Only the escape byte is sent; the second array slot is just room for
                            // the one-byte reply. A read of zero bytes means nothing answered,
                            // which is reported as a communication failure rather than as an
                            // absent device.
                            port.Write(data, 0, 1);
                            if (port.Read(data, 0, 1) == 0)
                            {
                                throw new TunableFilterException(ErrorCode.CommunicationFailed);
                            }
                        }
                        
                        var busyStatus = TunableFilterHelper.ToStatus(TunableFilterHelper.GetBusyCheckReply(port));
                        if (busyStatus == BusyStatus.Busy)
                        {
                            SerialPortHelpers.CloseSafely(port);
                            throw new TunableFilterException(ErrorCode.DeviceBusy);
                        }
                        if (busyStatus != BusyStatus.Ready)
                        {
                            SerialPortHelpers.CloseSafely(port);
                            throw new TunableFilterException(ErrorCode.DeviceNotPresent);
                        }

                        // Brief mode and a cleared buffer must be in place before the identity
                        // query, so that its reply parses without leftover echoes.
                        TunableFilterHelper.SetBriefModeAndClearBuffer(port);

                        var identity = TunableFilterHelper.GetIdentityInfo(port);
                        m_Version = identity.Version;
                        m_WavelengthRange = new Range<double>(identity.WavelengthRange.Min, identity.WavelengthRange.Max);
                        m_SerialNumber = identity.SerialNumber;
                        // The port is stored before the settings calls below because each of them
                        // runs ValidateConnected, which needs a non-null, open port.
                        m_PortName = port;

                        // The latency moves from the short connect timeout (100 ms) to the normal
                        // 500 ms once the device is known to be present.
                        SetLatencyMilliseconds(Latency.Normal);
                        // The configurations must be read before the go count and mode are set.
                        // This call fills in the product id, settle time and waveplate count, and
                        // sets the flag GetEngagedInBeam relies on.
                        CheckConfigurations();
                        SetGoCount(0);
                        SetMode(Mode.Normal);
                        ClearErrors();
                        return; // if we made it this far, we're done
                    }
                    catch (System.IO.IOException)
                    {
                        // The port is closed only if it opened, since OpenSafely may have failed
                        // before opening it.
                        if (port != null && port.IsOpen)
                        {
                            SerialPortHelpers.CloseSafely(port);
                        } 
                        m_PortName = null;
                        throw new TunableFilterException(ErrorCode.InterfaceNotAvailable);
                    }
                    catch (DeviceNotRespondingException)
                    {
                        if (port != null && port.IsOpen)
                        {
                            SerialPortHelpers.CloseSafely(port);
                        }
                        m_PortName = null;
                    }
                }
                // This is reached only when every baud rate ended in DeviceNotRespondingException.
                throw new TunableFilterException(ErrorCode.DeviceNotPresent);
            }
        }

        #region IDisposable

        /// <summary>
        /// Closes communication with the device and releases resources.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        #endregion

        /// <summary>
        /// Closes communication with the device.
        /// </summary>
        public void Disconnect()
        {
            lock (m_lock)
            {
                // The go count and mode are reset only while the port is still open, because both
                // need a connected device.
                if (IsConnected)
                {
                    SetGoCount(0);
                    SetMode(Mode.Normal);
                }
                if (m_PortName != null && m_PortName.IsOpen)
                {
                    SerialPortHelpers.CloseSafely(m_PortName);
                }
                m_PortName = null;
            }
        }

        /// <summary>
        /// Sets the optical state of the Tunable Filter.
        /// </summary>
        /// <param name="state">A Mango.Data.TunableFilterState containing wavelength and retardance parameters.</param>
        public void SetOpticalState(TunableFilterState state)
        {
            lock (m_lock)
            {
                // Any non-empty retardance array is rejected before the connection is checked.
                if (state.Retardances != null && state.Retardances.Length > 0)
                {
                    throw new NotImplementedException("Retardances not supported");
                }
                ValidateConnected();
                SetDoubleProperty('W', state.Wavelength, false);
            }
        }

        /// <summary>
        /// Gets the current state of the Tunable Filter.
        /// </summary>
        /// <returns>A Mango.Data.TunableFilterState containing wavelength and retardance parameters.</returns>
        public TunableFilterState GetOpticalState()
        {
            lock (m_lock)
            {
                ValidateConnected();
                var wavelength = GetDoubleProperty('W', false);
                // Retardances are always null in the returned state.
                return new TunableFilterState((float)wavelength, null);
            }
        }

        /// <summary>
        /// Sets the configuration to a valid farfield or nearfield configuration.
        /// The wavelength and latency in effect before the change are restored afterwards.
        /// </summary>
        /// <param name="configurationID">Configuration ID to configure to.</param>
        /// <exception cref="TunableFilterException">Thrown when the new configuration was not accepted.</exception>
        public void SelectConfiguration(TunableFilterBandwidth configurationID)
        {
            lock (m_lock)
            {
                ValidateConnected();
                // The wavelength is captured first because changing the configuration can disturb
                // it. It is written back and then verified to within 0.01 of the captured value.
                var wavelength = GetDoubleProperty('W', false);
                var oldTimeout = GetLatencyMilliseconds();
                try
                {
                    SetIntProperty('M', (int)configurationID, true);
                    // Both configuration commands go to the diagnostic page, so the wavelength
                    // write that follows triggers a switch back to the normal page.
                    SetIntProperty('C', 1, true); // config changes take place immediately/asynchronously
                    // after sending the special command, restore the optical state
                    SetDoubleProperty('W', wavelength, false);
                    PollDoubleValueUntilTargetOrError('W', wavelength, 0.01, false);
                }
                finally
                {
                    // The latency is restored even when the configuration or wavelength check
                    // throws.
                    SetLatencyMilliseconds(oldTimeout);
                }
            }
        }

        /// <summary>
        /// Sets the configID's operating mode.
        /// </summary>
        /// <param name="mode">Mode to set.</param>
        public void SetMode(Mode mode)
        {
            lock (m_lock)
            {
                ValidateConnected();
                SetCommandPage(CommandPage.Normal);
                SetIntProperty('M', (int)mode, false);
                // The mode is read back and must match exactly (epsilon 0). A mismatch raises
                // SetParameterFailed.
                PollDoubleValueUntilTargetOrError('M', (int)mode, 0.0D, false);
            }
        }

        /// <summary>
        /// Sets the configID's Go count property.
        /// Used primarily in Wait for Trigger mode.
        /// </summary>
        /// <param name="count">Number of "Go" commands expected before advancing to the next step.</param>
        public void SetGoCount(int count)
        {
            lock (m_lock)
            {
                ValidateConnected();
                SetIntProperty('G', count, false);
            }
        }

        /// <summary>
        /// Sends a software trigger to the configID.
        /// </summary>
        public void SendSwTrigger()
        {
            lock (m_lock)
            {
                ValidateConnected();
                SetIntProperty('X', 1, false);
            }
        }

        /// <summary>
        /// Sets the maximum amount of time the computer will wait for a command to be
        /// received and acted upon by the configID device before giving up.
        /// </summary>
        /// <param name="latency">Amount of time to wait.</param>
        public void SetLatencyMilliseconds(Latency latency)
        {
            lock (m_lock)
            {
                ValidateConnected();
                // The read and write timeouts are both set to the latency's value in milliseconds.
                // The value is also cached, because the getter returns it without asking the port.
                m_PortName.ReadTimeout = (int)latency;
                m_PortName.WriteTimeout = (int)latency;
                m_LastLatency = latency;
            }
        }


        /// <summary>
        /// Gets the maximum amount of time the computer will wait for a command to be received and acted upon by the configID device before giving up.
        /// </summary>
        /// <returns>Timeout in milliseconds.</returns>
        public Latency GetLatencyMilliseconds()
        {
            // This returns the cached value without taking the lock or checking the connection.
            // Before any set it reports Latency.Connect.
            return m_LastLatency;
        }

        /// <summary>
        /// Sets the filter engaged-in-the-beam or not engaged-in-the-beam.
        /// </summary>
        /// <param name="inBeam"> Engaged in beam=true, not engaged in beam=false</param>        
        /// <param name="sync"> Block until engaged in beam reported true, or 20 sec until exception is raised</param>
        public void SetEngagedInBeam(bool inBeam, bool sync)
        {
            lock (m_lock)
            {
                ValidateConnected();
                // if engage motor does not exist, calling the command will raise an exception, so don't bother
                if (m_ProductId != ProductId.Vectra)
                {
                    throw new TunableFilterException(ErrorCode.UnsupportedFunction);
                }
                var inBeamValue = inBeam ? 1 : 0;

                SetIntProperty('H', inBeamValue, false);

                if (sync)
                {
                    //Wait until inBeam or timeout
                    WaitForInBeam(inBeamValue);
                }
            }
        }

        private void WaitForInBeam(int temp)
        {
            // This is a 20-second deadline based on the local clock, with the device polled every
            // 50 ms. The motor's position is compared with the raw value that was sent.
            var timeOut = DateTime.Now + new TimeSpan(0, 0, 20);

            do
            {
                if (GetIntProperty('H', false) == temp)
                {
                    return;
                }
                // The lock stays held while sleeping, so other calls on this instance wait out the
                // whole motion.
                Thread.Sleep(50);
            } while (DateTime.Now <= timeOut);

            throw new TunableFilterException(ErrorCode.TruckMotionFailed);
        }

        /// <summary>
        /// Starts filter exercise. 
        /// </summary>
        /// <remarks>As a responsiveness guard measure, this does NOT block until exercise is complete.</remarks>
        public void StartExercise()
        {
            lock (m_lock)
            {
                ValidateConnected();
                SetIntProperty('E', 1, false);
                // The write to the settings file happens right after the exercise command is
                // accepted, not when exercising finishes.
                SetLastExerciseTime(DateTime.Now);
            }
        }


        /// <summary>
        /// Gets a value indicating whether the Tunable Filter is present.
        /// </summary>
        /// <value>True if the Tunable Filter is present.</value>
        public bool IsPresent
        {
            get
            {
                lock (m_lock)
                {
                    ValidateConnected();
                    try
                    {
                        // Presence means any busy-check reply at all. Only a non-responding device
                        // gives false; other exceptions propagate.
                        TunableFilterHelper.GetBusyCheckReply(m_PortName);
                        return true;
                    }
                    catch (DeviceNotRespondingException)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ready.
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public bool IsReady
        {
            get
            {
                lock (m_lock)
                {
                    ValidateConnected();
                    var busyStatus = TunableFilterHelper.GetBusyStatus(m_PortName);
                    // The status is validated before the comparison, so an unexpected status
                    // throws rather than reading as not ready.
                    TunableFilterHelper.ValidateBusyStatus(busyStatus);
                    return busyStatus == BusyStatus.Ready;
                }
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                lock (m_lock)
                {
                    // Connected means there is a port reference and it is open. Disconnect and
                    // failed connects both clear the reference.
                    return m_PortName == null ? false : m_PortName.IsOpen;
                }
            }
        }

        /// <summary>
        /// Gets the temperature.
        /// </summary>
        /// <returns>Temperature measured by the filter</returns>
        public Single GetTemperature()
        {
            lock (m_lock)
            {
                ValidateConnected();
                return (float)GetDoubleProperty('Y', false);
            }
        }

        /// <summary>
        /// true if engaged in beam, otherwise false
        /// Likely to mean that the light source cannot be activated while false
        /// </summary>
        public bool GetEngagedInBeam()
        {
            lock (m_lock)
            {
                // until the device configuration has been read, engaged in beam is reported as true
                if (!m_ConfigurationsChecked) return true;

                ValidateConnected();
                var engaged = GetIntProperty('H', true);
                // Any reply other than 0 or 1 is treated as a failed read rather than mapped to a
                // state.
                if (!new Range<int>(0, 1).Contains(engaged))
                {
                    throw new TunableFilterException(ErrorCode.GetParameterFailed);
                }
                return engaged == 0; // 0 is defined as in beam.
            }
        }

        /// <summary>
        /// Returns the date and time the instrument was last exercised.
        /// </summary>
        /// <returns>The last exercise time.</returns>
        public System.DateTime GetLastExerciseTime()
        {
            lock (m_lock)
            {
                ValidateConnected();
                var utcSecondsSinceExercise = new StringBuilder(128);
                // The section is the device serial number, so several filters share one settings
                // file. A missing key defaults to "0", which gives the epoch itself.
                GetPrivateProfileString(m_SerialNumber.ToString(), "LastExercise", "0", utcSecondsSinceExercise, 32, GetIniPath());
                // The stored text is parsed with the invariant culture. For example, "1700000000"
                // means 1,700,000,000 seconds after 1970-01-01 UTC.
                var utcSecondsSinceEpochDecimal = double.Parse(utcSecondsSinceExercise.ToString(), CultureInfo.InvariantCulture);
                var lastExerciseTime = Epoch;
                lastExerciseTime = lastExerciseTime.AddSeconds(utcSecondsSinceEpochDecimal);
                return lastExerciseTime;
            }
        }

        /// <summary>
        /// Sets the date and time the instrument was last exercised.
        /// </summary>
        /// <param name="whenUTC">Always UTC</param>
        public void SetLastExerciseTime(System.DateTime whenUTC)
        {
            lock (m_lock)
            {
                ValidateConnected();
                // The value is rounded to whole seconds. For example, a time 90.6 seconds after
                // the epoch is stored as "91".
                var utcSecondsSinceEpoch = Math.Round((whenUTC - Epoch).TotalSeconds).ToString();
                WritePrivateProfileString(m_SerialNumber.ToString(), "LastExercise", utcSecondsSinceEpoch, GetIniPath());
            }
        }
        /// <summary>
        /// Reads from hardware device how long it has been since last exercise
        /// </summary>
        /// <returns>Minutes since the last exercise, as reported by the device.</returns>
        public int GetMinutesSinceLastExercised()
        {
            // The firmware version is checked before taking the lock, and the device query exists
            // only from version 117. Before any Connect, m_Version is 0, so this throws
            // ReplyFailed.
            if (m_Version < 117)
            {
                throw new TunableFilterException(ErrorCode.ReplyFailed);
            }

            lock (m_lock)
            {
                ValidateConnected();
                return GetIntProperty('P', true);
            }
        }

        /// <summary>
        /// Get detailed information about the device.
        /// </summary>
        /// <returns>A populated Mango.Data.TunableFilterInfo data container.</returns>
        public TunableFilterInfo IdentityInformation
        {
            get
            {
                lock (m_lock)
                {
                    ValidateConnected();
                    return new TunableFilterInfo(m_PortName.PortName, m_SerialNumber, m_Version, new Range<float>((float)m_WavelengthRange.Min, (float)m_WavelengthRange.Max));
                }
            }
        }
        /// <summary>
        /// Number of waveplate stages.
        /// </summary>
        public int WaveplateStages
        {
            // Unlike the properties above, these getters run ValidateConnected without taking the
            // lock.
            get
            {
                ValidateConnected();
                return m_WaveplateStages;
            }
        }

        public int SettleTimeMs
        {
            get
            {
                ValidateConnected();
                return m_SettleTimeMs;
            }
        }

        /// <summary>
        /// Always true
        /// </summary>
        public bool HasTrigger
        {
            get
            {
                ValidateConnected();
                return true;
            }
        }

        /// <summary>
        /// return whether filter can move filter in/out of beam
        /// </summary>
        public bool HasAutomatedEngageInBeam
        {
            get
            {
                ValidateConnected();
                return m_HasAutomatedEngageInBeam;
            }
        }

        public List<TunableFilterBandwidth> Configurations
        {
            get
            {
                ValidateConnected();
                return m_Configurations;
            }
        }

        /// <summary>
        /// Gets the product ID code of the connected device.
        /// </summary>
        public Int32 ProductIdCode
        {
            get
            {
                ValidateConnected();
                return (int)m_ProductId;
            }
        }

        private DateTime Epoch
        {
            get
            {
                // The Unix epoch, in UTC, is the reference point for the stored exercise times.
                return new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            }
        }
        private string GetIniPath()
        {
            var p = System.IO.Path.Combine(System.Environment.GetFolderPath(
                            Environment.SpecialFolder.CommonApplicationData), "LCTF");

            // The folder is validated before the path is returned, so the profile read and write
            // functions get a location under common application data.
            DirectoryUtils.ValidateFolder(p);
           
            return System.IO.Path.Combine(p, "ConfigIDPersistentData.ini");


        }

        private void ValidateConnected()
        {
            if (!IsConnected)
            {
                throw new TunableFilterException(ErrorCode.NotOpen);
            }
        }

        private void ValidateWavelengthInRange(float wavelength)
        {
            if (!m_WavelengthRange.Contains(wavelength))
            {
                throw new ArgumentOutOfRangeException("wavelength", string.Format("Wavelength of {0} nm is out of range ({1} to {2} nm).", wavelength, m_WavelengthRange.Min, m_WavelengthRange.Max));
            }
        }

        private void CheckConfigurations()
        {
            // A reply of 1 means only the interference configuration exists. Any other value
            // yields a broadband/narrowband pair, and the device is switched to broadband.
            var available = GetIntProperty('c', true);

            m_Configurations = new List<TunableFilterBandwidth>();
            if (available == 1)
            {
                m_Configurations.Add(TunableFilterBandwidth.Interference);
            }
            else
            {
                m_Configurations.Add(TunableFilterBandwidth.Wide);
                m_Configurations.Add(TunableFilterBandwidth.Narrow);
                // This runs during Connect, before m_ConfigurationsChecked is set.
                // SelectConfiguration saves the latency in effect, which is Normal at this point,
                // and restores it afterwards.
                SelectConfiguration(TunableFilterBandwidth.Wide);
            }

            // The firmware version picks how the product id is found. Below 100 the device is
            // rejected. From 100 to 114 the id is Unknown. Version 115 falls through to the device
            // query, because neither of the two branches below covers it. Version 116 is taken as
            // Vectra, and 117 and later query the device.
            if (m_Version < 100)
            {
                throw new TunableFilterException(ErrorCode.ObsoleteDevice);
            } 
            else if (m_Version < 115)
            {
                m_ProductId = ProductId.Unknown;
            }
            else if (m_Version == 116)
            {
                m_ProductId = ProductId.Vectra;
            }
            else
            {
                m_ProductId = (ProductId)GetIntProperty('D', true);
            }

            // The flag is set before the settle-time and waveplate reads. If either of those reads
            // throws, GetEngagedInBeam still goes on to query the device.
            m_ConfigurationsChecked = true;
            // Only a Vectra is treated as having an engage motor. SetEngagedInBeam rejects every
            // other product.
            m_HasAutomatedEngageInBeam = m_ProductId == ProductId.Vectra;

            m_SettleTimeMs = GetIntProperty('E', true);
            m_WaveplateStages = GetIntProperty('L', true);
        }

        #region Core Properties

        /// <summary>
        /// Sets an integer property on the device.
        /// This function simply sends text followed by an integer. It verifies the echo is as expected.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="val">The value.</param>
        /// <param name="onDiagnosticPage">if set to <c>true</c> [on diagnostic page].</param>
        /// <exception cref="TunableFilterException">If the device is not present or otherwise cannot not respond properly.</exception>
        protected void SetIntProperty(char key, int val, bool onDiagnosticPage)
        {
            // Every set and query chooses its page first, so callers never need to track which
            // page is active. After any diagnostic-page access, the next normal-page access sends
            // one extra page-switch command.
            SetCommandPage(onDiagnosticPage ? CommandPage.Extended : CommandPage.Normal);
            SendAndGetEcho(string.Format("{0}{1}", key, val));
        }

        /// <summary>
        /// Sets a double property on the device.
        /// This function simply sends text followed by an double. It verifies the echo is as expected.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="val">The value.</param>
        /// <param name="onDiagnosticPage">if set to <c>true</c> [on diagnostic page].</param>
        /// <exception cref="TunableFilterException">If the device is not present or otherwise cannot not respond properly.</exception>
        protected void SetDoubleProperty(char key, double val, bool onDiagnosticPage)
        {
            SetCommandPage(onDiagnosticPage ? CommandPage.Extended : CommandPage.Normal);
            // The invariant culture keeps the decimal separator a period whatever the machine
            // locale is. For example, 550.5 is sent as "W550.5".
            SendAndGetEcho(string.Format(CultureInfo.InvariantCulture, "{0}{1}", key, val));
        }

        /// <summary>
        /// Gets an integer value from the device.
        /// This functions simply sends text and expects an integer in return.
        /// The return is verified to be of expected format.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="onDiagnosticPage">if set to <c>true</c> [on diagnostic page].</param>
        /// <returns>The response from the device.</returns>
        /// <exception cref="TunableFilterException">If the device is not present or otherwise cannot not respond properly.</exception>
        protected int GetIntProperty(char key, bool onDiagnosticPage)
        {
            // Only the first value of the reply is used, and any further values are ignored. An
            // empty reply makes First throw InvalidOperationException.
            return QueryIntsUnchecked(key, onDiagnosticPage).First();
        }

        /// <summary>
        /// Gets a double value from the device.
        /// This functions simply sends text and expects a double in return.
        /// The return is verified to be of expected format.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="onDiagnosticPage">if set to <c>true</c> [on diagnostic page].</param>
        /// <returns>The response from the device, available as a double.</returns>
        /// <exception cref="TunableFilterException">If the device is not present or otherwise cannot not respond properly. </exception>
        protected double GetDoubleProperty(char key, bool onDiagnosticPage)
        {
            return QueryDoublesUnchecked(key, onDiagnosticPage).First();
        }

        /// <summary>
        /// Reads back a value and verifies that it matches the target, for use with set commands
        /// </summary>
        /// <param name="key">the command key used with set command being verified</param>
        /// <param name="target">the expected update value</param>
        /// <param name="epsilon">the allowed deviation from the target</param>
        /// <param name="extendedMode">whether the command is on the extended page</param>
        private void PollDoubleValueUntilTargetOrError(char key, double target, double epsilon, bool extendedMode)
        {
            // This makes a single comparison with no retry, despite the name. One read outside the
            // epsilon fails straight away.
            if (Math.Abs(GetDoubleProperty( key, extendedMode) - target) > epsilon)
            {
                throw new TunableFilterException(ErrorCode.SetParameterFailed);
            }

        }

        /// <summary>
        /// Switches to the requested command page and queries integer values.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="isRelaventCommandsInExtendedMode">if set to <c>true</c>, the query runs on the extended page</param>
        private int[] QueryIntsUnchecked(char key, bool isRelaventCommandsInExtendedMode)
        {
            SetCommandPage(isRelaventCommandsInExtendedMode ? CommandPage.Extended : CommandPage.Normal);
        
            return TunableFilterHelper.QueryInts(m_PortName, key);

        }

        /// <summary>
        /// Switches to the requested command page and queries double values.
        /// </summary>
        /// <param name="key">The command.</param>
        /// <param name="isRelaventCommandsInExtendedMode">if set to <c>true</c>, the query runs on the extended page</param>
        private double[] QueryDoublesUnchecked(char key, bool isRelaventCommandsInExtendedMode)
        {
            SetCommandPage(isRelaventCommandsInExtendedMode ? CommandPage.Extended : CommandPage.Normal);

            return TunableFilterHelper.QueryDoubles(m_PortName, key);
        }

        /// <summary>
        /// Clears device errors.
        /// </summary>
        protected void ClearErrors()
        {
            SetIntProperty('R', 1, false);

        }

        /// <summary>
        /// Sets the page the DLL will send commands to the device on.
        /// The device has two "pages"--the normal page and a special extended page.
        /// </summary>
        /// <param name="page">The page to send commands to.</param>
        protected void SetCommandPage(CommandPage page)
        {
            // The current page is cached so a page switch is sent only when the target differs.
            // Connect resets the cache to Undefined, which forces the first property access after
            // connecting to send an explicit page command.
            if (page != m_CommandPage)
            {
                SendAndGetEcho(string.Format("P{0}", (int)page));
                m_CommandPage = page;
            }
        }

        /// <summary>
        /// Sends a command to the device and checks for the same text in the echo sent back by the device.
        /// See device documentation for the necessary commands.
        /// </summary>
        /// <param name="command">The command to send.</param>
        /// <returns>Echoed value from the device.</returns>
        /// <exception cref="TunableFilterException">If the device is not present or cannot respond properly.</exception>
        public string SendAndGetEcho(string command)
        {
            return TunableFilterHelper.SendToPortAndGetEcho(m_PortName, command);
        }

        /// <summary>
        /// Sends a block of binary data.
        /// </summary>
        /// <param name="block">The block.</param>
        protected void SendBinaryBlock(byte[] block)
        {
            // The diagnostic-page command 'j' announces the block. The short pause gives the
            // device time to switch before the raw bytes arrive.
            SetIntProperty('j', 1, true);
            Thread.Sleep(5);
            m_PortName.Write(block, 0, block.Length);
            var readback = new byte[block.Length];
            // The device echoes the whole block. The first byte that differs is logged and aborts
            // the transfer, giving its index and both values.
            TunableFilterHelper.ReadBlocking(m_PortName, readback, 0, block.Length);
            for (int i = 0; i < block.Length; i++)
            {
                if (block[i] != readback[i])
                {
                    var text = string.Format("Binary block error at byte #{0}; expected {1} but received {2}", i, block[i], readback[i]);
                    Log.TraceError(text);
                    throw new InvalidOperationException(text);
                }
            }
        }

        /// <summary>
        /// Sends a command to the device expecting a fixed number of bytes in response.
        /// </summary>
        /// <param name="charCount">The char count.</param>
        /// <returns>Response from the device, of byte array type, with the expected length.</returns>
        protected byte[] GetBinaryBlock(int charCount)
        {
            var returnMessage = new byte[charCount];
            // Binary reads always run on the extended page. Exactly charCount bytes are read, and
            // the call blocks until they arrive.
            SetCommandPage(CommandPage.Extended);
            TunableFilterHelper.SendQuery(m_PortName, 'j');
            TunableFilterHelper.ReadBlocking(m_PortName, returnMessage, 0, returnMessage.Length);
            return returnMessage;
        }

        #endregion

        public enum BusyStatus
        {
            /// <summary>
            /// These numbers are the device's busy-check codes, with 0 meaning busy and 1 meaning
            /// ready.
            /// </summary>
            Busy = 0,
            Ready = 1,
            Neither = 2,
        }

        public enum CommandPage
        {
            Normal = 0,
            Extended = 1,
            /// <summary>
            /// Undefined matches no real page, so the first SetCommandPage after a reset always
            /// sends a page command.
            /// </summary>
            Undefined = -1,
        }

        public enum ErrorCode
        {
            NoErrorInformationAvailable = -1,
            Success = 0,
            NotOpen = 100,
            BadHandle = 101,
            NotInitialized = 102,
            AlreadyOpen = 103,
            InterfaceNotAvailable = 104,
            CommunicationFailed = 105,
            DeviceNotPresent = 106,
            SendFailed = 107,
            ReplyFailed = 108,
            CommunicationGeneralFailure = 109,
            BlockSendFailed = 110,
            BlockReceiveFailed = 111,
            NoReplyToReadyQuery = 112,
            CommandTooLong = 113,
            SetParameterFailed = 114,
            GetParameterFailed = 115,
            DeviceBusy = 116,
            NoCharacterEcho = 117,
            SetBlockTimeoutFailed = 118,
            SetFloatFailed = 119,
            InitializationFailed = 120,
            GetErrorFailed = 121,
            VersionReadbackFailed = 122,
            ConfigurationReadFailed = 123,
            AttemptToSetReadOnlyParameter = 124,
            NullReturnPointer = 125,
            InternalRangeError = 126,
            TooManyDevicesOpen = 127,
            ObsoleteFunction = 128,
            ObsoleteDevice = 129,
            TruckMotionFailed = 130,
            OpenModeError = 131,
            PortNameError = 132,
            NoWaveplatesPresent = 256,
            WaveplateStagesInvalid = 257,
            ObjectCreationFailed = 1000,
            UnsupportedFunction = 1001,
            MemoryAllocationFailed = 1002,
        }

        public enum Latency
        {
            Normal = 500,
            /// <summary>
            /// Connect and Find share the value 100, so as enum values they compare equal and
            /// format as the same name.
            /// </summary>
            Connect = 100,
            Find = 100,
            Minimum = 10,
            Maximum = 1000,
        }

        public enum Mode
        {
            /// <summary>
            /// Normal and AdvancePalette both send mode 0, so they are interchangeable.
            /// </summary>
            Normal = 0,
            AdvancePalette = 0,
            JumpWavelength = 4,
            WaitForTrigger = 8,
        }

        public enum ProductId
        {
            Unknown = 0,
            UnknownAlt = 1,
            VariSpec = 2,
            Nuance = 3,
            MaestroOne = 4,
            MaestroEx = 5,
            MaestroTwo = 6,
            /// <summary>
            /// The product ids are cast directly from the device reply, so a reply outside this
            /// list still becomes a ProductId value.
            /// </summary>
            Vectra = 7,
            Obsolete = 8,
            Oosight = 9,
            Abrio = 10,
            Reserved = 11,
        }
    }
}
