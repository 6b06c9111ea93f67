/*
 * Configures a stepper axis on a controller with an integrated drive, using the AtlasExtensions
 * helpers. ConfigureMotorParameters runs the drive startup first. It then writes fixed track and
 * settle values, then foldback, currents and current loop gains from the protected fields, and
 * calls the base configuration last. ConfigureAxisImpl clears faults and zeroes the position
 * before the base axis setup.
 */
using FenteRia;
using Scanner.Hardware;
using Scanner.Hardware.AtlasImpl;
using Scanner.Hardware.Communication;
using System;

namespace Scanner.Hardware
{
    public abstract class AtlasSteppedRotaryAxis : SteppedRotaryAxis<IMagellanAtlasAxis>
    {
        /// <summary>
        /// m_foldbackPars and m_currentServoPars are read but not assigned in this class.
        /// m_trackPars is overwritten with fixed values on every configure.
        /// </summary>
        protected CurrentFoldbackPars m_foldbackPars;
        protected ServoLoopPars m_currentServoPars;
        protected TrackAndSettlePars m_trackPars;

        protected override void ConfigureMotorParameters()
        {
            m_trackPars.SettleTimeMs = 50;
            m_trackPars.SettleWindow = 1000;
            m_trackPars.TrackingWindow = 0;
            m_trackPars.PositionErrorLimit = 65535;

            // Must run before SetCurrentFoldback, which caps the energy limit by the motor type
            // set here.
            AxisController.InitializeAtlas(PMDMotorType.Stepper, Name);
            Log.TraceDebug("motor type stepper {0} - {1}", Name, AxisController.EventStatus);

            AxisController.SetTrackAndSettle(m_trackPars);
            AxisController.SetCurrentFoldback(m_foldbackPars);
            AxisController.SetAtlasCurrents(m_driveCurrentPars);

            AxisController.SetCurrentServoPars(m_currentServoPars);

            base.ConfigureMotorParameters();
        }

        protected override IMagellanAtlasAxis MakeAxisController(EndPoint ep, CommandProcessor cp)
        {
            return new MotionAxisController(ep, cp);
        }

        protected override void SetMicrostepping()
        {
            // Four phase counts per microstep count, so 16 microsteps gives 64.
            AxisController.PhaseCounts = (ushort)(m_ustepsPerStep * 4);
        }        

        protected override void EnableMotor()
        {
            Log.TraceDebug("enableMotor {0}", Name);
            AxisController.OperatingMode = PMDOperatingModeMask.AtlasStepperModeMask;
        }

        protected override void ConfigureAxisImpl()
        {
            try
            {
                AxisController.ClearDriveFaultStatus();
                AxisController.ResetEventStatus(PMDEventMask.CurrentFoldback);
                AxisController.ClearPositionError();
                AxisController.ActualPosition = 0;

                AxisController.Update();
            }
            catch (Exception ex)
            {
                Log.TraceDebug("Failed to initialize atlas hardware for {0}: {1}", Name, ex);
                // The failure is logged and rethrown, so base.ConfigureAxisImpl runs only when
                // every step above succeeded.
                throw;
            }
            base.ConfigureAxisImpl();
        }

        protected override void InvertSignalBits(PMDSignalMask signalBits)
        {
            // ^ binds tighter than |, so the chosen bits are toggled against the stored mask. The
            // step-output invert bit set by InitializeAtlas is always kept.
            AxisController.SignalSense = m_signalInvertMask ^ signalBits | PMDSignalMask.StepOutputInvertMask; 
        }
    }
}
