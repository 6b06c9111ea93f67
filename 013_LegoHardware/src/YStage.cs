/*
 * Sets the Y axis values for the shared XYStage logic. These are its chip and axis from
 * SlideScannerUtils.YStageEndPoint, 0.005 microns per count, its home commutation phase and home
 * index, the servo and field-oriented control gains, 64 mm of travel and the default and homing
 * motion profiles. Serialization writes version 1 ahead of the base data and rejects any other
 * version when reading.
 */
using System;

using Mango;
using Mango.Serialization;

using Scanner.Hardware;
using Scanner.Acquisition;

using FenteRia;

namespace Lego.Hardware
{
    /// <summary>
    /// Y stage class for Fusion
    /// </summary>
    [MangoSerialization(SerializeAs = "YStage")]
    public class YStage : XYStage
    {
        public YStage()
            : base()
        {
            // The endpoint is read twice, and each read builds a new EndPoint with the same chip
            // and axis.
            BoardNumber = SlideScannerUtils.YStageEndPoint.ChipID;
            AxisNumber = SlideScannerUtils.YStageEndPoint.AxisID;
            Name = "Y Stage";

            MicronsPerCount = .005;
            // CalculatePhaseAngle adds this to the position-derived remainder, so it sets the
            // phase at HomeIndex.
            m_homeCommutationPhase = 17305;

            DefaultSpeedMmPerSecond = 80; 
            DefaultAccelMmPerSecond2 = 400;
        }

        /// <summary>
        /// Encoder positions are measured from this count when the commutation phase is computed.
        /// </summary>
        protected override int HomeIndex { get { return 11000000; } }

        /// <summary>
        /// The values here are also hardcoded in the dsp >> PMDWrapper.cpp
        /// </summary>
        protected override void ConfigureMotorParameters()
        {
            //
            // Position Registers
            //
            m_positionServoPars.ProportionalGain = 100;
            // The position gains differ from XStage's: integral 160 against 40, derivative 800
            // against 200, with a shorter derivative time.
            m_positionServoPars.IntegralGain = 160;
            m_positionServoPars.IntegralSumLimit = 10000000;
            m_positionServoPars.DerivativeGain = 800;
            m_positionServoPars.DerivativeTime = 1;
            m_positionServoPars.OutputGain = 1189;

            //
            // Field-Oriented Control Registers
            //
            m_focPars.ProportionalGain = 40;
            // The field-oriented control gains are far lower than XStage's 975 and 2000.
            m_focPars.IntegralGain = 50;
            m_focPars.IntegralSumLimit = 16383;

            // Position PID Loop Feedback source is the external encoders 
            // Field Oriented Control PID Loop Feedback source is the external encoders
            m_operatingMode = PMDOperatingModeMask.EncoderFeedBackL | PMDOperatingModeMask.EncoderFeedbackC;
            // Y travel is 64 mm, against 118 mm for X.
            m_totalTravelMM = 64;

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

            // The homing profile is given in raw counts, so unlike the default profile it does not
            // change with DefaultSpeedMmPerSecond or MicronsPerCount.
            HomingProfile = new MotionProfile(3000000, 3000000, 0, 2000000, PMDProfileMode.Trapezoidal);
        }

        #region Serialization

        public override void Serialize(Serializer ser)
        {
            // The version is written before the base data; Deserialize must read fields in this
            // same order.
            ser.Serialize(1, Version);
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // version number not used in v1
            int version = ser.Deserialize<int>(Version);

            base.Deserialize(ser);

            // The version is checked only after the base data has been read, so any value other
            // than 1 throws even though the stream was fully consumed.
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, "YStage");
        }

        #endregion // Serialization
    }
}
