/*
 * Configures a stepper axis that outputs pulse and direction, with the driver reached through
 * DspController. Drive currents, the microstep code and the m_resetting flag go to the driver
 * separately. EnableMotor, ReleaseMotor and SetMicrostepping each resend the microstep code and
 * the flag together through UpdateMotorParameters, so the driver gets whatever flag value was set
 * just before.
 */
using FenteRia;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using System;
using System.Linq;

namespace Scanner.Hardware
{
    public abstract class AllegroSteppedRotaryAxis : SteppedRotaryAxis<IMagellanAxis>
    {
        /// <summary>
        /// Sent to the driver as byte 1 when true and 0 when false. Only EnableMotor sets it;
        /// ConfigureMotorParameters and ReleaseMotor clear it.
        /// </summary>
        private bool m_resetting;

        protected override IMagellanAxis MakeAxisController(EndPoint ep, CommandProcessor cp)
        {
            return new MotionAxisController(ep, cp);
        }

        protected override void ConfigureMotorParameters()
        {
            // Cleared here without being sent, so the driver only sees the new value at the next
            // UpdateMotorParameters call.
            m_resetting = false;

            // Event status is cleared both before and after the motor type change, so the output
            // mode is set with no events latched from that change.
            AxisController.ResetEventStatus(PMDEventMask.All);
            AxisController.MotorType = PMDMotorType.Stepper;
            AxisController.ResetEventStatus(PMDEventMask.All);
            AxisController.OutputMode = PMDMotorOutputMode.PulseAndDirection;

            SetDriveAndHoldCurrents();
            AxisController.SetCurrent(PMDCurrent.Delay, m_driveCurrentPars.HoldingDelayMs);
            AxisController.StepRange = 8;
            AxisController.ActualPositionUnits = PMDActualPositionUnits.Steps;

            base.ConfigureMotorParameters();
        }

        protected override void SetMicrostepping()
        {
            // Microstepping is not written to the axis controller. It goes to the driver together
            // with the current m_resetting value, so calling this also resends that flag.
            UpdateMotorParameters();
        }

        protected void SetDriveAndHoldCurrents()
        {
            DspController.SetAllegroDriveCurrent(EndPoint, F2Current(m_driveCurrentPars.DriveCurrentAmps));
            DspController.SetAllegroHoldCurrent(EndPoint, F2Current(m_driveCurrentPars.HoldingCurrentAmps));
        }

        internal override void ReleaseMotor()
        {
            // Base release runs first; then the flag is cleared and sent, so the driver receives 0
            // after the motor is released.
            base.ReleaseMotor();
            m_resetting = false;
            UpdateMotorParameters();
        }

        protected override void EnableMotor()
        {
            AxisController.OperatingMode = PMDOperatingModeMask.AllegroStepperModeMask;
            m_resetting = true;
            UpdateMotorParameters();
        }

        protected override void ConfigureAxisImpl()
        {
            AxisController.ResetEventStatus(PMDEventMask.All);
            AxisController.ProfileMode = PMDProfileMode.Trapezoidal;
            AxisController.Update();
            base.ConfigureAxisImpl();
        }

        private void UpdateMotorParameters()
        {
            DspController.SetAllegroParameters(EndPoint, Mstep2Byte(m_ustepsPerStep), Convert.ToByte(m_resetting));
        }

        /// <summary>
        /// Linear scale where 2.0 A maps to 4095. The cast truncates, so 1.0 A gives 2047.5 and is
        /// sent as 2047.
        /// </summary>
        private ushort F2Current(double a)
        {
            return (ushort)(a * 4095 / 2.0);
        }

        private double Current2F(ushort a)
        {
            return a * 2.0 / 4095;
        }

        /// <summary>
        /// Maps a power-of-two microstep count to its driver code: 1, 2, 4 and 8 give 0 to 3, and
        /// 16 gives 7. Counts above 16 or not a power of two throw; for example 6 &amp; 5 is 4, so
        /// 6 is rejected. 0 passes the power-of-two test but reaches the default case and throws.
        /// </summary>
        private byte Mstep2Byte(int a)
        {
            if (m_ustepsPerStep > 16)
                throw new ArgumentException("m_ustepsPerStep", "Unsupported microstepping");
            if ((a & a - 1) != 0)
                throw new ArgumentException("m_ustepsPerStep", "Unsupported microstepping");

            switch (a)
            {
                case 1: return 0;
                case 2: return 1;
                case 4: return 2;
                case 8: return 3;
                case 16: return 7;
                default: throw new ArgumentException("m_ustepsPerStep", "Unsupported microstepping");
            }                
        }

        /// <summary>
        /// Reverses Mstep2Byte. Codes 4 to 6 pass the range check but have no count, so they throw.
        /// </summary>
        private int Byte2Mstep(byte a)
        {
            if (a > 7)
                throw new ArgumentOutOfRangeException("a", "Unsupported microstepping");
            switch (a)
            {
                case 0: return 1;
                case 1: return 2;
                case 2: return 4;
                case 3: return 8;
                case 7: return 16;
                default: throw new ArgumentException("m_ustepsPerStep", "a");
            }

        }
    }
}
