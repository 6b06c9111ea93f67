/*
 * Switches the fluidics instrument between layout versions and connects to it, returning outcomes
 * to the caller instead of throwing in most cases. SwitchConfiguration works out the active layout
 * file, releases the instrument, and then copies the file for the requested version over it.
 * ConnectToInstrument first checks the Z limit, then probes the peripheral board, pump and robot
 * one at a time, and only opens the full connection when all three succeed. Each probe reports its
 * outcome through its own event, so a subscribed view sees port names and firmware versions as the
 * checks run. Failures come back as a MessageForUserDto out parameter, a false return value, or a
 * log entry.
 */
using System;
using System.IO;

using Prinera.Fluidics;
using AlignmentApp.Core;

using FenteRia;

using Lego.Util;

using Scanner.Data;

namespace AlignmentApp.Core
{
    public class PCHomeEditorModel
    {
        /// <summary>
        /// Shared by every method here; Releaseinstrument sets it to null after a successful
        /// release.
        /// </summary>
        private IConfigurableInstrument m_fluidicsInstrument;
        /// <summary>
        /// Backing delegates for the three explicit events; the probe methods read them and treat
        /// null as having no subscribers.
        /// </summary>
        private Action<bool, string, string> m_connectedToBoardAction;
        private Action<bool, string, string> m_connectedToPumpAction;
        private Action<bool, string> m_connectedToRobotAction;
        private int m_instrumentLayoutVersion;

        #region Public

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fluidicsInstrument"> The instrument to get the layout version, and connect from </param>
        public PCHomeEditorModel(IConfigurableInstrument fluidicsInstrument)
        {
            m_fluidicsInstrument = fluidicsInstrument;
            // The setter ignores the assigned value and reads LayoutVersion from the instrument,
            // so this stores the instrument's current version.
            InstrumentLayoutVersion = m_fluidicsInstrument.LayoutVersion;
        }

        /// <summary>
        /// Event raised when peripheral board is connected
        /// </summary>
        public event Action<bool, string, string> ConnectedToBoardEvent
        {
            // Handlers are combined into the private delegate, which TestConnectToPeripheralBoard
            // invokes on both success and failure.
            add
            {
                m_connectedToBoardAction += value;
            }
            remove
            {
                m_connectedToBoardAction -= value;
            }
        }

        /// <summary>
        /// Event raised when pump is connected
        /// </summary>
        public event Action<bool, string, string> ConnectedToPumpEvent
        {
            add
            {
                m_connectedToPumpAction += value;
            }
            remove
            {
                m_connectedToPumpAction -= value;
            }
        }

        /// <summary>
        /// Event raised when robot is connected
        /// </summary>
        public event Action<bool, string> ConnectedToRobotEvent
        {
            add
            {
                m_connectedToRobotAction += value;
            }
            remove
            {
                m_connectedToRobotAction -= value;
            }
        }

        /// <summary>
        /// Gets and Sets the instrument version
        /// </summary>
        public int InstrumentLayoutVersion
        { 
            get
            {
                return m_instrumentLayoutVersion;
            }
            set
            {
                // Assigning any number refreshes the field from the instrument's LayoutVersion, so
                // a caller cannot set an arbitrary version this way.
                m_instrumentLayoutVersion = m_fluidicsInstrument.LayoutVersion;
            }
        }

        /// <summary>
        /// Changes to the appropriate version configuration file
        /// </summary>
        /// <param name="version">The version of the instrumennt</param>
        /// <param name="messageDto">Us this to display information to the user</param>
        public void SwitchConfiguration(int version, out MessageForUserDto messageDto)
        {
            Log.TraceDebug($"InstrumentLayoutVersion = {m_instrumentLayoutVersion}, Switch instrument Layout version = {version}");
            // The target path is normally the instrument's config file; with fake hardware
            // enabled, the fake helper's path is used instead. This lookup must run before
            // Releaseinstrument, because the helper is passed the instrument field, which that
            // call sets to null.
            string layoutFilePath = Instrument.ConfigFilePath;
            if (ConfigHelperBase.UseFakeHardware)
            {
                layoutFilePath = FakeInstrumentHelper.GetConfigPath(m_fluidicsInstrument);
            }

            messageDto = null;
            string newCongfigFilePath;

            // Version-specific layout files are read from a FluidicsConfig folder under the
            // application's base directory.
            string baseDirectory =  Path.Combine( AppDomain.CurrentDomain.BaseDirectory, @"FluidicsConfig");

            // The instrument is shut down, disconnected and disposed before its config file is
            // overwritten. If any of those steps throws, the method returns here with that message
            // and does not copy anything.
            Releaseinstrument(out messageDto);

            if (messageDto != null)
                return;

            // Only versions 1 and 2 map to a source file; for example, version 2 resolves to the
            // FLUIDICS_VER2 file name inside FluidicsConfig. Any other value throws
            // ArgumentException, and by that point the instrument has already been released.
            switch (version)
            {
                case 1:
                    newCongfigFilePath = Path.Combine(baseDirectory, LegoUtil.FLUIDICS_VER1);
                    break;
                case 2:
                    newCongfigFilePath = Path.Combine(baseDirectory, LegoUtil.FLUIDICS_VER2);
                    break;
                default:
                    throw new ArgumentException(@"instrument layout version no supported");
            }

            if (File.Exists(newCongfigFilePath))
            {
                // The true argument overwrites the existing layout file in place.
                File.Copy(newCongfigFilePath, layoutFilePath, true);
            }
            else
            {
                // When the source file is missing, the layout file is left as it was and only the
                // user message and a debug log record the failure.
                messageDto = new MessageForUserDto($"ERROR: Alignment will not be able to connect to {LegoUtil.CODEX_BRAND_NAME} because {" \n\n " + newCongfigFilePath + " was not found.  This likely means that the {LegoUtil.CODEX_BRAND_NAME} installation was corrupted.  The failure to locate the configuration file is critical and Alignment will likely only be able to run in simulation mode."}", "Please contact Prinera support.");
                Log.TraceDebug($"{" \n\n " + newCongfigFilePath + " not found. "}");
            }

        }

        /// <summary>
        /// connects peripheral, pump, and robot
        /// </summary>
        /// <param name="messageDto"></param>
        /// <returns></returns>
        public bool ConnectToInstrument(out MessageForUserDto messageDto)
        {
            bool isConnected;

            Log.TraceInformation("Connect To Instrument");
            messageDto = null;

            try
            {
                // The Z limit is checked before any connection attempt. Any exception from the
                // check produces a message asking whether to reset the limit, and the method
                // returns false without touching the hardware.
                LegoUtil.CheckZMaxWithinRange(m_fluidicsInstrument, false);
            }
            catch (Exception e)
            {
                messageDto = new MessageForUserDto($"{e.Message}\n\nDo you want to reset z limit to default value?", "Please contact Prinera support.");
                return false;
            }

            try
            {
                // An instrument that is already connected counts as success right away, and no
                // probes or events run.
                if (m_fluidicsInstrument.IsConnected)
                {
                    messageDto = new MessageForUserDto($"{LegoUtil.CODEX_BRAND_NAME} is connected", $"Successfully reconnected to {LegoUtil.CODEX_BRAND_NAME}");
                    isConnected = true;
                }
                else
                {
                    // All three probes run even when an earlier one fails. As a result, every
                    // event fires and the error text can list each component that failed.
                    bool isBoardConnected = TestConnectToPeripheralBoard();
                    bool isPumpConnected = TestConnectToPump();
                    bool isConnectedToRobot = TestConnectToRobot();

                    if (isBoardConnected && isPumpConnected && isConnectedToRobot)
                    {
                        // Disconnect runs before Connect, so the full connection starts from a
                        // disconnected state after the single-component probes.
                        m_fluidicsInstrument.Disconnect();
                        m_fluidicsInstrument.Connect();

                        isConnected = true;
                    }
                    else
                    {
                        // On any probe failure the instrument is left disconnected before the
                        // error message is built.
                        m_fluidicsInstrument.Disconnect();

                        if (!isBoardConnected && !isPumpConnected && !isConnectedToRobot)
                        {
                            Log.TraceError("Activation process had an error");
                            messageDto = new MessageForUserDto($"ERROR: Peripheral device, pump, and robot could not be connected to {LegoUtil.CODEX_BRAND_NAME}", $"Prinera Technical Services Being The process: {LegoUtil.CODEX_BRAND_NAME}");
                        }
                        else
                        {
                            // Builds one line per failed component. For example, if the board
                            // succeeds but the pump and robot fail, the text is "Pump issue" and
                            // "Robot issue", each followed by a newline.
                            string strError = string.Empty;
                            if (!isBoardConnected)
                            {
                                strError = strError + "Peripheral device issue" + Environment.NewLine;
                            }
                            if (!isPumpConnected)
                            {
                                strError = strError + "Pump issue" + Environment.NewLine;
                            }
                            if (!isConnectedToRobot)
                            {
                                strError = strError + "Robot issue" + Environment.NewLine;
                            }

                            Log.TraceError(strError);
                            messageDto = new MessageForUserDto(strError, "Prinera Technical Services to resolve issues.");
                        }

                        isConnected = false;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from connecting or disconnecting is logged and turned into false.
                // messageDto remains null in that case, so callers can receive false with no
                // message.
                Log.TraceError($"Activation could not connected to {LegoUtil.CODEX_BRAND_NAME}.", e);
                isConnected = false;
            }

            return isConnected;
        }

        /// <summary>
        /// Disconnects from the instrument.  This is not bound with IDisposable because the instrument is associated with multiple pages
        /// and we do not want to dispose the instrument when the individual PCHomeEditorModel or FlushPrimeModel go out of scope.
        /// </summary>
        public void DisconnectInstrument()
        {
            try
            {
                // Exceptions are logged and swallowed, so this call does not throw even if the
                // driver fails to disconnect.
                m_fluidicsInstrument.Disconnect();
            }
            catch (Exception ex)
            {
                Log.TraceError($"Disconnect Fluidics Driver: Could not disconnect from {LegoUtil.CODEX_BRAND_NAME}.", ex);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Attempts to connect to the instrument's peripheral board
        /// </summary>
        /// <returns></returns>
        private bool TestConnectToPeripheralBoard()
        {
            bool isConnected;

            // The probe does not throw on a connection failure. On success, subscribers get true,
            // the port name and the peripheral firmware version; on failure, they get false with
            // empty strings, the error is logged, and the method returns false.
            try
            {
                m_fluidicsInstrument.ConnectToPeripheralBoardOnly(out string portName);
                m_connectedToBoardAction?.Invoke(true, portName, m_fluidicsInstrument.PeripheralFirmwareVersion);
                isConnected = true;
            }
            catch (Exception ex)
            {
                if (m_connectedToBoardAction != null)
                {
                    m_connectedToBoardAction(false, string.Empty, string.Empty);
                }

                Log.TraceError("Cannot Connect to Peripheral Board", ex);
                isConnected = false;
            }

            return isConnected;
        }

        /// <summary>
        /// Attempts to connect to the instrument's pump
        /// </summary>
        /// <returns></returns>
        private bool TestConnectToPump()
        {
            bool isConnected;

            // Follows the same pattern as the board probe, but reports the pump port and pump
            // firmware version.
            try
            {
                m_fluidicsInstrument.ConnectToPumpOnly(out string portName);
                m_connectedToPumpAction?.Invoke(true, portName, m_fluidicsInstrument.PumpFirmwareVersion);
                isConnected = true;
            }
            catch (Exception ex)
            {
                if (m_connectedToPumpAction != null)
                {
                    m_connectedToPumpAction(false, string.Empty, string.Empty);
                }

                Log.TraceError("Cannot Connect to Pump", ex);
                isConnected = false;
            }

            return isConnected;
        }

        /// <summary>
        /// Attempts to connect to the instrument's robot
        /// </summary>
        /// <returns></returns>
        private bool TestConnectToRobot()
        {
            bool isConnected;

            // Follows the same pattern, but the robot event carries only the success flag and port
            // name, with no firmware version.
            try
            {
                m_fluidicsInstrument.ConnectToRobotOnly(out string portName);
                if (m_connectedToRobotAction != null)
                {
                    m_connectedToRobotAction(true, portName);
                }

                isConnected = true;
            }
            catch (Exception ex)
            {
                if (m_connectedToRobotAction != null)
                {
                    m_connectedToRobotAction( false, string.Empty );
                }

                Log.TraceError("Cannot Connect to Robot", ex);
                isConnected = false;
            }
            return isConnected;
        }


        /// <summary>
        /// Tells the driver to release pump, robot and periphery controller,
        /// </summary>
        private void Releaseinstrument(out MessageForUserDto messageDto)
        {
            messageDto = null;
            // The steps run in order: shut down, disconnect, dispose, then clear the field. If one
            // throws, the later steps are skipped, the field keeps its instance, and messageDto is
            // set so SwitchConfiguration stops before copying the file.
            try
            {
                m_fluidicsInstrument.Shutdown();
                m_fluidicsInstrument.Disconnect();
                m_fluidicsInstrument.Dispose();
                m_fluidicsInstrument = null;
            }
            catch (Exception ex)
            {
                messageDto = new MessageForUserDto($"ERROR: Alignment could not release the {LegoUtil.CODEX_BRAND_NAME}", "Prinera Technical Services Being The process");
                Log.TraceError($"ERROR: Alignment could not release the {LegoUtil.CODEX_BRAND_NAME}", ex);
            }
        }

        #endregion
    }
}
