/*
 * Shared motion logic for the X and Y stage axes. Subclasses set MicronsPerCount, the home
 * commutation phase and HomeIndex, and this class turns them into counts per mm and into the
 * motor's commutation phase. Homing runs CommutateMotor and ValidateCommutation without moving the
 * axis. CommutateImpl either derives the phase from the current encoder position through
 * CalculatePhaseAngle or, when the test flag is set, lets the controller find it algorithmically.
 * Both paths end in CommutateToPhaseAngle, which restores the operating mode the subclass chose.
 */
using System;

using Mango.Serialization;

using Scanner.Hardware;
using Scanner.Acquisition;

using FenteRia;
using System.Threading;

namespace Lego.Hardware
{
    /// <summary>
    /// Base X/Y stage class for Fusion
    /// </summary>
    [MangoSerialization(SerializeAs = "LegoXYAxis")]
    public abstract partial class XYStage : XYAxis
    {
        /// <summary>
        /// False by default. When set, CommutateImpl uses controller-driven phase initialization
        /// instead of the computed phase angle.
        /// </summary>
        bool algorithmicPhasingForTest;

        /// <summary>
        /// Set by each subclass in ConfigureMotorParameters. CommutateToPhaseAngle writes it back
        /// to the controller, so it must be set before commutation runs.
        /// </summary>
        protected PMDOperatingModeMask m_operatingMode;
        protected XYStage()
            : base()
        {
            AlgorithmicPhasingForTest = false;
        }

        /// <summary>
        /// One commutation cycle is 23818 phase counts. ConfigureAxisImpl sends this value to the
        /// controller, and CalculatePhaseAngle uses it as the modulus.
        /// </summary>
        protected override ushort PhaseCountsPeriod { get { return 23818; } }
        
        internal bool AlgorithmicPhasingForTest
        {
            get { return algorithmicPhasingForTest; }
            set { algorithmicPhasingForTest = value; }
        }

        internal int MotionTimeoutMs
        {
            get { return m_motionTimeoutMs; }
            set { m_motionTimeoutMs = value; }
        }

        protected override void ConfigureMotorParameters()
        {
            // Subclasses set MicronsPerCount in their constructors. With 0.005 this gives
            // round(1000 / 0.005) = 200000 counts per mm. Subclass overrides set their gains first
            // and then call this before the base setup.
            m_countsPerMM = (int)Math.Round(1000/MicronsPerCount);
            base.ConfigureMotorParameters();
        }

        protected override void CommutateImpl()
        {
            ushort phaseAngleAtHomeIndex;
            if (AlgorithmicPhasingForTest == true)
            {
                AxisController.OperatingMode = PMDOperatingModeMask.FieldOrientedControl;
                AxisController.CommutationMode = PMDCommutationMode.FOC;
                AxisController.PhaseInitializeMode = PMDPhaseInitializeMode.Algorithmic;
                AxisController.PhaseCorrectionMode = PMDPhaseCorrectionMode.Disable;
                AxisController.PhasePrescale = PMDPhasePrescaleMode.Div8;
                AxisController.PhaseInitializeTime = 5859;

                AxisController.MotorCommand = 3277;

                // After starting phase initialization, the controller is polled every 100 ms until
                // the in-motion bit clears. The check fails on the 52nd poll, after about 5.2 s,
                // with an exception.
                AxisController.InitializePhase();
                int numTries = 0;
                do
                {
                    // Don't flood the CAN bus
                    Thread.Sleep(100);

                    if(numTries++ > 50)
                        throw new Exception("Axis constantly in motion while trying to commutate");
                }
                while ((AxisController.ActivityStatus & PMDActivityMask.InMotionMask) == PMDActivityMask.InMotionMask);
                AxisController.ResetEventStatus(PMDEventMask.All);
                AxisController.ResetEventStatus(PMDEventMask.MotionError);

                AxisController.PositionErrorLimit = int.MaxValue;
                // The 0 is never sent: CommutateToPhaseAngle skips writing PhaseAngle while the
                // test flag is set, so the controller keeps the phase it found.
                phaseAngleAtHomeIndex = 0;
                AxisController.PositionErrorLimit = (uint)MMToCounts(.2);
            }
            else
            {
                int currPos = AxisController.ActualPosition;
                Log.TraceDebug(@"Commutation phase shift: Actual position: [{0}], current: [{1}]",Name,currPos);

                // The phase is computed from where the encoder is now, relative to HomeIndex, so
                // no homing move is needed.
                phaseAngleAtHomeIndex = CalculatePhaseAngle(currPos);
                Log.TraceDebug(@"Calculated phase shift: Home commutation phase: [{0}], computed phase angle: [{1}]", m_homeCommutationPhase, phaseAngleAtHomeIndex);
            }

            CommutateToPhaseAngle(phaseAngleAtHomeIndex);

            Log.TraceDebug("Commutation phase shift: {0}", Name);

            // The position error limit is left at 0.2 mm converted to counts, whichever path was
            // taken.
            AxisController.PositionErrorLimit = (uint)MMToCounts(.2);

            // The axis is marked as homed only after the phase has been applied.
            HomeRecorded = true;
        }

        internal ushort CalculatePhaseAngle(int actualPosition)
        {
            double pos = CountsToMM(actualPosition - HomeIndex); // pos is in mm!!!

            // The cast cuts toward zero. For pos = 15.25 mm, half of the 30.5 mm period, tmp =
            // (int)(23818 * 0.5) = 11909.
            int tmp = (int)(PhaseCountsPeriod * (pos / 30.5d)); // Counts since homing, modulo +/- the 30.5 mm period of the commutation

            int perTheirCode = Lego.Data.DataUtilities.Modulo(tmp, PhaseCountsPeriod);
            int remainder = perTheirCode;

            // The remainder is added to the subclass's home phase and wrapped to the period. For
            // YStage (17305) with a remainder of 11909: (17305 + 11909) % 23818 = 5396.
            return (ushort)((m_homeCommutationPhase + remainder) % PhaseCountsPeriod);
        }

        protected override void PerformHomeImpl()
        {
            // Need to do commutation and home.  If this is handled correctly you shouldn't see any move
            // the motor after homing 
            CommutateMotor();
            // Homing is commutation followed by a check of the result; MoveToHomeImpl is empty, so
            // the axis is not driven to a home position.
            ValidateCommutation(); 
        }

        protected override void MoveToHomeImpl()
        {
           
        }

        void CommutateToPhaseAngle(ushort angle)
        {
            // Make sure the motor is not moving
            AxisController.MotorCommand = 0;

            // The zero motor command is applied before the phase changes, so the motor is not
            // driven while the phase moves.
            AxisController.Update();

            if (algorithmicPhasingForTest == false)
                AxisController.PhaseAngle = angle;

            // The position error is cleared after the phase is set, so the position error limit is
            // checked against a fresh baseline once the operating mode is restored.
            AxisController.ClearPositionError();
            AxisController.Update();

            // Phase is set, return to original operating mode
            AxisController.OperatingMode = m_operatingMode;
            AxisController.Update();
        }

        protected override void ConfigureAxisImpl()
        {
            AxisController.SynchronizationMode = 1; // sets the LEI Command -> will turn on the encoder
            AxisController.PhasePrescale = PMDPhasePrescaleMode.Div8;
            AxisController.EncoderSource = PMDEncoderSource.Incremental;
            // The controller's commutation period matches the one CalculatePhaseAngle assumes; if
            // they differed, the computed phase would not line up with the motor.
            AxisController.PhaseCounts = PhaseCountsPeriod;
            base.ConfigureAxisImpl();
        }
    }
}
