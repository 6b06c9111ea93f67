/*
 * Extension methods that program an axis controller from parameter structs, converting physical
 * units to controller counts before each write. InitializeAtlas runs the startup sequence. It
 * disables output on any immediate event and sets the motor type. It waits for the drive and
 * switches to the drive output mode, then retries while a motor type mismatch is reported. Last,
 * it sets PWM and fault limits. The other public setters only write gains, windows and currents.
 * SetCurrentFoldback reads the motor type back from the controller, so it belongs after
 * InitializeAtlas. The private converters truncate through ushort casts.
 */
using System;
using System.Linq;
using FenteRia;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware.AtlasImpl
{
    public static class AtlasExtensions
    {
        /// <summary>
        /// InitializeAtlas writes Min as the under-voltage limit and Max as the over-voltage limit,
        /// both passed through without conversion.
        /// </summary>
        private static Range<ushort> m_supplyVoltageRange = new Range<ushort>(12345, 22345);

        public static void SetCurrentServoPars(this IMagellanAtlasAxis axis, ServoLoopPars pars)
        {
            // The control mode is selected before the gains, and the same three gains are written
            // to both current loops.
            axis.CurrentControlMode = PMDCurrentControlMode.CurrentLoop;
            axis.SetCurrentLoop(PMDCurrentLoopNumber.Both, 
                PMDCurrentLoopParameter.ProportionalGain, pars.ProportionalGain);
            axis.SetCurrentLoop(PMDCurrentLoopNumber.Both,
                PMDCurrentLoopParameter.IntegralGain, pars.IntegralGain);
            axis.SetCurrentLoop(PMDCurrentLoopNumber.Both,
                PMDCurrentLoopParameter.IntegralSumLimit, pars.IntegralSumLimit);
        }

        public static void SetFOCServoPars(this IMagellanAtlasAxis axis, ServoLoopPars pars)
        {
            axis.CurrentControlMode = PMDCurrentControlMode.FOC;
            axis.SetFOC(PMDFOCLoopNumber.Both, 
                PMDFOCLoopParameter.ProportionalGain, pars.ProportionalGain);
            axis.SetFOC(PMDFOCLoopNumber.Both,
                PMDFOCLoopParameter.IntegralGain, pars.IntegralGain);
            axis.SetFOC(PMDFOCLoopNumber.Both,
                PMDFOCLoopParameter.IntegralSumLimit, pars.IntegralSumLimit);
        }

        public static void SetCurrentFoldback(this IMagellanAtlasAxis axis, CurrentFoldbackPars pars)
        {
            axis.SetCurrentFoldback(PMDFoldbackCurrentParameter.ContinuousCurrentLimit,
                F2FoldbackCurrent(pars.ContinuousCurrentLimit));
            // The energy limit is capped by motor type. A request of 200 on a stepper becomes
            // 138.9, which F2Energy turns into 542. MotorType is read from the controller here, so
            // it must already be set.
            double motorEnergyLimit = Math.Min(pars.EnergyLimit, EnergyLimit(axis));
            axis.SetCurrentFoldback(PMDFoldbackCurrentParameter.EnergyLimit,
                F2Energy(motorEnergyLimit));
        }

        public static void SetTrackAndSettle(this IMagellanAxis axis, TrackAndSettlePars pars) // in miliseconds
        {
            // Milliseconds become seconds and then controller ticks through Time2F: 50 ms gives
            // 0.05 × 3906.25 = 195.3, written as 195.
            axis.SettleTime = Time2F(pars.SettleTimeMs / 1000d);
            axis.SettleWindow = pars.SettleWindow;
            axis.TrackingWindow = pars.TrackingWindow;
            axis.PositionErrorLimit = pars.PositionErrorLimit;
        }

        public static void SetAtlasCurrents(this IMagellanAtlasAxis axis, DriveCurrentPars pars)
        {
            axis.SetCurrent(PMDCurrent.DriveCurrent, F2Current(pars.DriveCurrentAmps));
            axis.SetCurrent(PMDCurrent.HoldingCurrent, F2Current(pars.HoldingCurrentAmps));
            // The holding delay is passed through in milliseconds unconverted, unlike the two
            // currents.
            axis.SetCurrent(PMDCurrent.Delay, pars.HoldingDelayMs);
        }

        public static void SetPositionServoPars(this IMagellanAxis axis, PositionLoopPars pars)
        {
            axis.SetPositionLoop(PMDPositionLoop.ProportionalGain, pars.ProportionalGain);
            axis.SetPositionLoop(PMDPositionLoop.IntegratorGain, pars.IntegralGain);
            axis.SetPositionLoop(PMDPositionLoop.IntegratorLimit, pars.IntegralSumLimit);
            axis.SetPositionLoop(PMDPositionLoop.DerivativeGain, pars.DerivativeGain);
            axis.SetPositionLoop(PMDPositionLoop.DerivativeTime, pars.DerivativeTime);
            axis.SetPositionLoop(PMDPositionLoop.OutputGain, pars.OutputGain);
        }

        public static void SetFeedForwardPars(this IMagellanAxis axis, FeedForwardPars pars)
        {
            axis.SetPositionLoop(PMDPositionLoop.VelocityFeedforwardGain, pars.Velocity);
            axis.SetPositionLoop(PMDPositionLoop.AccelerationFeedforwardGain, pars.Acceleration);
        }

        public static void InitializeAtlas(this IMagellanAtlasAxis axis, PMDMotorType motorType, string name)
        {
            // Replaces the whole signal sense with only the step-output invert bit.
            axis.InvertStepOutput();
            // clear  all lower level errors
            // NOTE: Atlas axis starup sequence is set initial events with disabled output
            // and then motory type, output is disabled too
            axis.SetEventAction(PMDEventActionEvent.Immediate, PMDEventAction.DisableMotorOutputAndHigherModules);
            // Whatever events are latched at this point are read and then cleared by writing back
            // that same mask.
            var eventStatus = axis.EventStatus;
            axis.ResetEventStatus(eventStatus);

            axis.MotorType = motorType;
            eventStatus = axis.EventStatus;
            //  error handling
            axis.EnableDrive();   // activates a drive fault so that I can see it, this is a requirement not in the PMD documentation    
            eventStatus = axis.EventStatus;
            axis.ResetEventStatus(eventStatus);

            // The output mode changes only after the drive has reported initialized and events are
            // cleared. The following EnableDrive waits again for the drive in the new mode.
            axis.OutputMode = PMDMotorOutputMode.Atlas;
            axis.EnableDrive();

            CheckStatus(axis, string.Format("axis {0} card output enabled", name));

            // The fault status is sampled before clearing, so a mismatch seen here starts the
            // retry loop.
            PMDDriveFaultStatusMask driveFaultStatus = axis.DriveFaultStatus;
            axis.ClearDriveFaultStatus();
            int settingsTry = 0;
            // Each pass sets the motor type again, waits for the drive, clears events and faults,
            // and rereads the fault status. settingsTry is incremented before the check, so ten
            // retries run and the eleventh pass throws.
            while ((driveFaultStatus & PMDDriveFaultStatusMask.MotorTypeMismatchMask) ==
                PMDDriveFaultStatusMask.MotorTypeMismatchMask)
            {
                settingsTry++;
                if (settingsTry > 10)
                {
                    throw new MotionAxisException(
                        string.Format("Could not set atlas drive for {0} attempts", 10));
                }

                axis.MotorType = motorType;
                axis.EnableDrive();
                eventStatus = axis.EventStatus;
                driveFaultStatus = axis.DriveFaultStatus;
                ushort instrError = (ushort)axis.InstructionError;

                axis.ResetEventStatus(eventStatus);
                axis.ClearDriveFaultStatus();
                driveFaultStatus = axis.DriveFaultStatus;
            }
            // shut down if PWM duty in a single period exceeds 99%
            axis.SetDrivePWM(PMDDrivePWM.PWMLimit, 16302);
            // From here on, a current foldback event also disables motor output.
            axis.SetEventAction(PMDEventActionEvent.CurrentFoldback,
                PMDEventAction.DisableMotorOutputAndHigherModules);

            // set drive fault limits
            axis.SetDriveFaultParameter(PMDDriveFaultParameter.UnderVoltageLimit, m_supplyVoltageRange.Min);
            axis.SetDriveFaultParameter(PMDDriveFaultParameter.OverVoltageLimit, m_supplyVoltageRange.Max);
            axis.SetDriveFaultParameter(PMDDriveFaultParameter.TemperatureLimit, 19200);
            axis.SetDriveFaultParameter(PMDDriveFaultParameter.WatchdogLimit, 5);
            CheckStatus(axis, string.Format("axis {0} fault limits setup", name));
        }

        /// <summary>
        /// Reads event and drive-fault status, then clears exactly the event bits that were read
        /// plus the drive faults, so later reads start with nothing latched.
        /// </summary>
        private static void CheckStatus(IMagellanAtlasAxis a, string st)
        {
            PMDEventMask xstatus = a.EventStatus;
            PMDDriveFaultStatusMask dstatus = a.DriveFaultStatus;
            if ((xstatus & PMDEventMask.InstructionError) == PMDEventMask.InstructionError)
            {
                ushort instructionError = (ushort)a.InstructionError;
                instructionError = (ushort)a.InstructionError;
            }
            a.ResetEventStatus(xstatus);
            a.ClearDriveFaultStatus();
        }

        private static void InvertStepOutput(this IMagellanAxis a)
        {
            a.SignalSense = PMDSignalMask.StepOutputInvertMask;
        }

        /// <summary>
        /// Sends no command in this code. It polls DriveStatus with no delay between reads until
        /// the not-initialized bit clears, and throws System.Exception once more than 1000 ms have
        /// passed.
        /// </summary>
        private static void EnableDrive(this IMagellanAxis a)
        {
            PMDDriveStatusMask d = PMDDriveStatusMask.None;
            DateTime startTime = DateTime.UtcNow;
            do
            {
                d = a.DriveStatus;
                if ((DateTime.UtcNow - startTime).TotalMilliseconds > 1000)
                    throw new System.Exception("Could not enable drive");
            } while ((d & PMDDriveStatusMask.DriveNotInitialized) == PMDDriveStatusMask.DriveNotInitialized);
        }

        /// <summary>
        /// Linear scale where 25 A maps to 32767: 2.0 A gives 2621.36, truncated to 2621.
        /// </summary>
        private static ushort F2Current(double a)
        {
            return (ushort)(a / 25 * 32767);
        }

        /// <summary>
        /// 1.0 A gives 655.3, written as 655.
        /// </summary>
        private static ushort F2FoldbackCurrent(double a)
        {
            return (ushort)(a / 0.001526);
        }

        private static ushort F2Energy(double a)
        {
            return (ushort)(a / 0.256);
        }

        /// <summary>
        /// Stepper motors get the 138.9 cap; every other motor type gets 127.5.
        /// </summary>
        private static double EnergyLimit(IMagellanAxis a)
        {
            if (a.MotorType == PMDMotorType.Stepper)
                return 138.9;
            else
                return 127.5;
        }

        private static ushort Time2F(double a)
        {
            return (ushort)(a * 3906.25);
        }
    }
}
