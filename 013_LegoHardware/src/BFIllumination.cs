using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using FenteRia;
using Dralaren.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Lego.Hardware.Communication;
namespace Lego.Hardware
{
    /// <summary>
    /// A class to manage a bright field illuminator attached to an
    /// Allegro driver
    /// </summary>
    public class BFIllumination : IAcceptCommandProcessor
    {
        /// <summary>
        /// Sets up the illuminator with the shutter in an unknown (uncalibrated) state
        /// and the lamp disabled.
        /// </summary>
        public BFIllumination()
        {
            // Starts Unknown so the ShutterState setter refuses every request until
            // CalibrateShutter has driven the shutter to a known closed position.
            this.m_shutter = ShutterState.Unknown; 
            // Chip 0, axis 1 is the Allegro channel that every driver current and parameter call
            // in Initialize and Shutdown addresses.
            m_lightEndpoint = new Scanner.Hardware.Communication.EndPoint() { ChipID = 0, AxisID = 1 };
            // Null means no brightness has been chosen yet, so enabling the lamp before one is set
            // sends an intensity of 0.
            m_brightness = null;
            m_LampState = LampState.Disabled;
        }

        /// <summary>
        /// The allowable range of brightness values
        /// </summary>
        internal static Range<UInt16> BrightnessRange
        {
            get { 
                // Upper bound 4095 is the largest 12-bit value; a new Range is built on each read.
                return new Range<UInt16>(0, 4095); 
            }
        }

        /// <summary>
        /// Implements <see cref="BFIllumination.ShutterState"/>
        /// </summary>
        public ShutterState ShutterState
        {
            get { return this.m_shutter; }
            set
            {
                // Checked before the value so an uncalibrated shutter fails with
                // InvalidOperationException even for a valid request.
                if (m_shutter == ShutterState.Unknown)
                    throw new InvalidOperationException("Cannot set shutter to any known state until it's been calibrated");
                if (value == ShutterState.Unknown)
                    throw new ArgumentException("Cannot set Shutter to Unknown; it is for diagnostic use only");

                // nothing to do if existing state = requested state
                if (value != m_shutter)
                {
                    // Any value other than Open and Unknown (Unknown was rejected above) is
                    // treated as a request to close.
                    if (ShutterState.Open == value)
                        OpenShutter();
                    else
                        CloseShutter();

                    // Record our new state
                    m_shutter = value;
                    // The state is recorded only after the move returns, so an exception thrown
                    // while moving leaves the old state in place.
                    Log.TraceDebug("BFIllumination: shutter set to {0}", m_shutter);
                }
            }
        }

        /// <summary>
        /// Implements <see cref="BFIllumination.Brightness"/>
        /// </summary>
        public UInt16 Brightness
        {
            set
            {
                // An unchanged value is skipped before the range check, so only a new value can
                // throw.
                if (!m_brightness.HasValue || value != m_brightness.Value)
                {
                    if (!BrightnessRange.Contains(value))
                        throw new ArgumentOutOfRangeException(
                            String.Format("{0} is not in the valid range ({1}) for brightness.", value, BrightnessRange));

                    // The value is stored even when the lamp is not in Contact, so it is applied
                    // the next time LampState becomes Contact.
                    m_brightness = value;

                    // Only set the new brightness on the lamp if it's in contact light state
                    if (LampState.Contact == m_LampState)
                        m_controller.SetBFLampIntensity(m_brightness.Value);
                }
            }
        }

        /// <summary>
        /// Implements <see cref="BFIllumination.LampState"/>
        /// </summary>
        public LampState LampState
        {
            set
            {
                // Setting the same state again sends nothing to the controller.
                if (value != m_LampState)
                {
                    // Every state except Contact writes intensity 0, so Disabled and other states
                    // are put into effect by dimming the lamp rather than by a separate switch
                    // command.
                    UInt16 intensity = ((LampState.Contact == value) && m_brightness.HasValue) ? m_brightness.Value : (UInt16)0;
                    m_controller.SetBFLampIntensity(intensity);
                    // The state is stored only after the intensity command returns, so a failed
                    // command leaves the previous state.
                    m_LampState = value;
                }
            }
        }

        /// <summary>
        /// Implements <see cref="Scanner.Hardware.IAcceptCommandProcessor.AttachConnection"/>
        /// </summary>
        /// <param name="controller"></param>
        public void AttachConnection(Scanner.Hardware.Communication.DspController controller)
        {
            // The connection must be the Lego subclass because the BF shutter, opto and intensity
            // commands exist only there; no other controller type is accepted.
            if (controller is Lego.Hardware.Communication.DspController)
                m_controller = (Lego.Hardware.Communication.DspController)controller;
            else
                throw new ArgumentException(
                    "This element can't work with anything other than an Lego.Hardware.Communication.DspController.");
        }

        /// <summary>
        /// Implements <see cref="IAcceptCommandProcessor.Initialize"/>
        /// </summary>
        public void Initialize()
        {            
            // Driver parameters and currents must be set before CalibrateShutter moves the motor;
            // the meaning of 7, 1, 512 and 1024 lies in the driver firmware.
            m_controller.SetAllegroParameters(m_lightEndpoint, 7, 1);
            m_controller.SetAllegroHoldCurrent(m_lightEndpoint, 512);
            m_controller.SetAllegroDriveCurrent(m_lightEndpoint, 1024);
            CalibrateShutter();
            // m_LampState already starts as Disabled, so this assignment sends no intensity
            // command and does not clear a lamp left on from before.
            LampState = LampState.Disabled;

            Log.TraceDebug("BFIllumination: initialized");
        }

        /// <summary>
        /// Implements <see cref="IAcceptCommandProcessor.Shutdown"/>
        /// </summary>
        public void Shutdown()
        {            
            // Zero hold and drive current takes power off the motor; the recorded shutter state is
            // kept, and Initialize must run again to re-apply the currents.
            m_controller.SetAllegroHoldCurrent(m_lightEndpoint, 0);
            m_controller.SetAllegroDriveCurrent(m_lightEndpoint, 0);

            Log.TraceDebug("BFIllumination: shutdown");
        }

        internal enum MotionStatus : UInt16
        {
            /// <summary>
            /// The numeric values must match the words returned by GetShutterMotionStatus; only
            /// Active is tested here.
            /// </summary>
            Idle = 0,    //no move command since power-up or module reset
            Complete,    //prev. command executed successfully, not busy now
            Active,      //a motion is going as we speak
        };

        /* OPEN_FAST_SHUTTER 
         * dir=1, # steps=1088 => dir = 1, 17 groups of 64 steps
         */
        void OpenShutter()
        {
            // A second move command is refused while one is running, because the step count
            // assumes the motor starts from rest.
            if (GetBFMotionStatus() == MotionStatus.Active)
                throw new InvalidOperationException("MotorStatus is Active already when trying to open BF shutter.");

            // 0x44 * 16 = 1088 steps in direction 1, which is 17 groups of 64.
            m_controller.StartBFShutterMotion(1, 0x44 * 16);

            // This blocks the caller until the motion stops; there is no timeout, so a status
            // stuck at Active hangs here.
            while (GetBFMotionStatus() == MotionStatus.Active)
                Thread.Sleep(5);
        }

        /* CLOSE_FAST_SHUTTER 
         * dir=0, # steps=1056 => dir=0, 16 groups of 64 steps then 32 steps
         */
        void CloseShutter()
        {
            if (GetBFMotionStatus() == MotionStatus.Active)
                throw new InvalidOperationException("MotorStatus is Active already when trying to close BF shutter.");

            // 0x42 * 16 = 1056 steps in direction 0, which is 16 groups of 64 plus 32. That is 32
            // fewer than the opening move.
            m_controller.StartBFShutterMotion(0, 0x42 * 16);

            while (GetBFMotionStatus() == MotionStatus.Active)
                Thread.Sleep(5);
        }

        /// <summary>
        /// Opens first if the opto reads blocked, then closes, so the last move always ends at the
        /// closed position whatever the start state was.
        /// </summary>
        void CalibrateShutter()
        {
            //Ensure the opto is enabled (the DSP doesn't do this automatically)
            try
            {
                EnableShutterOpto(true);
                // The opto is read only after EnableShutterOpto's settle delay, because a read
                // taken before power-up is not valid.
                Log.TraceDebug("BFIllumination: Calibrating shutter, opto enabled == {0}", ShutterOptoStatus);

                // should be blocked, so open the shutter
                if (ShutterOptoStatus)
                    OpenShutter();

                // close shutter now that we're open
                CloseShutter();

                // Set the shutter state now that we're closed
                m_shutter = ShutterState.Closed;

                // The state is set to Closed even when this check fails; a failed calibration is
                // only logged and not thrown.
                if (ShutterOptoStatus)
                {
                    Log.TraceDebug("BFIllumination: Shutter calibration complete.");
                }
                else
                {
                    Log.TraceDebug("BFIllumination: BF Shutter closed but opto is not blocked; calibration failed.");
                }
            }
            finally
            {
                // Disable the opto now to save power
                EnableShutterOpto(false);
            }
        }

        /// <summary>
        /// The raw status word is cast without checking, so an unknown value becomes an undefined
        /// enum value that does not equal Active.
        /// </summary>
        MotionStatus GetBFMotionStatus()
        {
            return (MotionStatus)m_controller.GetBFShutterMotionStatus();
        }

        /// <summary>
        /// FOR TESTING ONLY.
        /// QUERY BF SHUTTER MOTION STATUS.
        /// </summary>
        /// <returns></returns>
        internal MotionStatus GetBFMotionStatusForTest()
        {
            return GetBFMotionStatus();
        }

        /// <summary>
        /// Turn on or off power to the opto sensor.
        /// </summary>
        /// <param name="enable">true to enable; false to disable</param>
        void EnableShutterOpto(bool enable)
        {
            // Only enabling needs the 5 ms delay, so that the opto has power before it is read;
            // disabling returns at once.
            m_controller.SetBFShutterOptoEnable((UInt16)(enable ? 1 : 0));
            // added the sleep to make sure the Opto is on and ready to be read by Ucbm (the Opto Enable function is done outside of an ucbmcommand)
            if (enable)
                Thread.Sleep(5);
        }

        bool ShutterOptoStatus
        {
            // The controller reports 0 for a blocked opto, so true here means blocked.
            get { return m_controller.GetBFShutterOptoState() == 0; }
        }

        // index to Adam channel
        readonly Scanner.Hardware.Communication.EndPoint m_lightEndpoint;
        // The shutter state
        private ShutterState m_shutter;
        // The lamp state
        LampState m_LampState;
        /// <summary>
        /// The currently set brightness level 
        /// </summary>
        UInt16? m_brightness;
        // The lamp controller
        Lego.Hardware.Communication.DspController m_controller;
    }
}
