using System;

using Mango;
using Mango.Serialization;

using Scanner.Hardware;
using Scanner.Acquisition;

using FenteRia;

namespace Lego.Hardware
{
    /// <summary>
    /// X stage class for Fusion
    /// </summary>
    [MangoSerialization(SerializeAs = "XStage")]
    public class XStage : XYStage
    {
        public XStage()
            : base()
        {
            // The board and axis numbers must match the trigger and endpoint map in
            // SlideScannerUtils.
            BoardNumber = SlideScannerUtils.XStageEndPoint.ChipID;
            AxisNumber = SlideScannerUtils.XStageEndPoint.AxisID;
            Name = "X Stage";

            // These parameters are also hardcoded in the dsp >> PMDWrapper.cpp
            MicronsPerCount = .005;
            // This is the phase angle at the home index, within the 0 to 23817 commutation period.
            // It is added to the offset in CalculatePhaseAngle.
            m_homeCommutationPhase = 13178;

            // These are in mm units. ConfigureMotionProfiles converts them to counts, giving
            // 16,000,000 for speed and 80,000,000 for acceleration at 200,000 counts per mm.
            DefaultSpeedMmPerSecond = 80; 
            DefaultAccelMmPerSecond2 = 400;
        }

        /// <summary>
        /// This encoder count is treated as the home position. Phase calculation measures distance
        /// from it.
        /// </summary>
        protected override int HomeIndex { get { return 17000000; } }

        /// <summary>
        /// The values here are also hardcoded in the dsp >> PMDWrapper.cpp
        /// </summary>
        protected override void ConfigureMotorParameters()
        {
            //
            // Position Registers
            //
            m_positionServoPars.ProportionalGain = 100;
            m_positionServoPars.IntegralGain = 40;
            // This limit caps the integral accumulator so a long-held error cannot wind up the
            // output.
            m_positionServoPars.IntegralSumLimit = 10000000;
            m_positionServoPars.DerivativeGain = 200;
            m_positionServoPars.DerivativeTime = 4;
            m_positionServoPars.OutputGain = 2621;

            //
            // Field-Oriented Control Registers
            //
            m_focPars.ProportionalGain = 975;
            m_focPars.IntegralGain = 2000;
            m_focPars.IntegralSumLimit = 16383;

            // X travel is 118 mm, against 64 mm for Y.
            m_totalTravelMM = 118;

            // Position PID Loop Feedback source is the external encoders 
            // Field Oriented Control PID Loop Feedback source is the external encoders
            m_operatingMode = PMDOperatingModeMask.EncoderFeedBackL | PMDOperatingModeMask.EncoderFeedbackC;

            // The base call runs last. It computes counts per mm from MicronsPerCount and then
            // uses the values set above.
            base.ConfigureMotorParameters();
        }

        protected override void ConfigureMotionProfiles()
        {
            DefaultMotionProfile = new MotionProfile(
                                MMToCounts(DefaultAccelMmPerSecond2),
                                MMToCounts(DefaultAccelMmPerSecond2),
                                 0,
                                MMToCounts(DefaultSpeedMmPerSecond),
                                 PMDProfileMode.Trapezoidal);

            // The homing profile is given in raw counts, so it is not scaled by the default speed
            // or acceleration.
            HomingProfile = new MotionProfile(3000000, 3000000, 0, 2000000, PMDProfileMode.Trapezoidal);
        }

        #region Serialization

        public override void Serialize(Serializer ser)
        {
            // The version is written before the base data, and Deserialize reads it in the same
            // order.
            ser.Serialize(1, Version);
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // version number not used in v1
            int version = ser.Deserialize<int>(Version);

            // The base data is read before the version check, so a bad version throws only after
            // the stream has been consumed.
            base.Deserialize(ser);

            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, "XStage");
        }

        #endregion // Serialization
    }
}
