using System;
using System.Threading;

using FenteRia;

using Mango.Serialization;

using Dralaren.Acquisition;

namespace Scanner.Hardware {

	/// <summary>
	/// A Z axis operates as a subset of the standard motion domain for a particular axis, forcing
	/// the axis to preserve the index position captured as a 'nominal' position during the
	/// calibration sequence. By providing specific calls for operating within the different zones
	/// (active and scanning), we can check error codes, confirm successful moves, and guarantee
	/// safety across the two different modes.
	/// </summary>
	public abstract class ZAxis : BrushlessLinearAxis {
		public static double SpeedLimitMicronsPerSecond {
			get { return 160000.0; }
		}

		public static double AccelLimitMicronsPerSecond2 {
			get { return 800000.0; }
		}

		/// <summary>
		/// A factory setting of where the Z stage believes the "zero encoder point" to be:
		/// the location where Z provides 'default focus' at the instrument level.
		/// </summary>
		public double NominalFocusMmFromIndex {
			// Only the millimetre value is saved; Deserialize restores m_nominalFocusCounts
			// from it.
			get; protected set;
		}

		public int EncoderCountsRelativeToNominalFocus {
			get {
				// The difference is 0 at nominal focus; before RecordNominalZ or Deserialize
				// runs, m_nominalFocusCounts is 0 and raw encoder counts are returned.
				return EncoderCounts - m_nominalFocusCounts;
			}
		}

		/// <summary>
		/// The point at which the Z stage homes. This should be the bottom corner so that
		/// upon homing the stage doesn't slam into the bottom or top, as the magnet is there.
		/// </summary>
		internal ushort DefaultIndexPhaseAngle {
			get {
				return HomeCommutationPhase;
			}
		}

		internal void SetPhaseAngle(ushort phaseAngle) {
			ValidateCommutation();
			PerformHomeImpl();
            MoveAbsolute(0, DefaultMotionProfile, false);
			Log.TraceDebug("Setting phase angle to {0}", phaseAngle);
			AxisController.PhaseAngle = phaseAngle;
			// Homing and moving to index 0 come before the phase angle is written, so the new
			// angle is applied with the axis at a known position; the final move returns it to
			// home.
			MoveToHomeImpl();
		}
        /// <summary>
        /// Intermediate setting used to remind us when we are switching Z modes from scanning to AF engaged. This enumeration
		/// replaces the old notion test of NearFocus when called "AFSwitch_Before/After."
        /// </summary>
        public ZMechanismStatus ZMechanismStatus {
            get {
                return m_zMechanismZone;
            }
            set {
                // Every zone change checks commutation first, so no move is commanded on an axis
                // whose phase has not been validated.
                ValidateCommutation();
				int target = 0;
                switch (value) {
				case ZMechanismStatus.Engaged: {
						target = m_engagedPositionCounts;
						break;
					}
				case ZMechanismStatus.AboutToEngage: {
						// Going straight from AboutToDisengage to AboutToEngage passes through
						// Engaged first, so the axis always goes by the engaged position between
						// the two opposite transitions.
						if (m_zMechanismZone == ZMechanismStatus.AboutToDisengage)
							ZMechanismStatus = ZMechanismStatus.Engaged;
                        // The engaged bias is set before the move, so the move to the focusing
                        // offset already runs with the focusing bias.
                        AxisController.MotorBias = EngagedMotorBias;
                        // The focusing target is measured from the recorded nominal focus: with
                        // nominal 12000 and offset -500 counts, the axis goes to 11500.
                        target = m_nominalFocusCounts + m_mechanismStatusFocusingOffsetCounts;
                        break;
					}
                case ZMechanismStatus.AboutToDisengage: {
                        // This mirrors the AboutToEngage case: a direct reversal first passes
                        // through Engaged.
                        if (m_zMechanismZone == ZMechanismStatus.AboutToEngage)
                            ZMechanismStatus = ZMechanismStatus.Engaged;
						AxisController.MotorBias = DisengagedMotorBias;
						target = m_safePosition;
						break;
					}
				case ZMechanismStatus.Disengaged: {
						// Disengaged is reached only through AboutToDisengage, so the disengaged
						// bias and the safe position are applied before the final retract. From
						// Disengaged or AboutToDisengage the step is skipped.
						if (m_zMechanismZone != ZMechanismStatus.Disengaged && m_zMechanismZone != ZMechanismStatus.AboutToDisengage)
							ZMechanismStatus = ZMechanismStatus.AboutToDisengage;
						target = FarthestAwayPositionCounts;
						break;
					}
				default: {
						throw FenteRia.EnumUtils.UnrecognizedException(value, "mechanism status");
					}
				}
                // The move does not wait for completion, so the zone is recorded and listeners are
                // told while the axis may still be in motion. Callers that need the final position
                // must call WaitForSettling.
                MoveAbsolute(target, DefaultMotionProfile, false);
                // The zone is stored only after the move has been commanded; if the switch or
                // MoveAbsolute throws, the old zone is kept and no event is raised.
                m_zMechanismZone = value;        
                if (ZMechanismStatusChangedEvent != null) {
                    ZMechanismStatusChangedEvent(ZMechanismStatus);
                }
            }
        }

		public event System.Action<ZMechanismStatus> ZMechanismStatusChangedEvent;

		public void MoveRelativeToNominalFocus(int countsRelativeToNominal) {
			ValidateCommutation();
			// A move relative to focus first puts the axis in the focusing zone, so the engaged
			// bias is in effect. If the zone is already AboutToEngage, this is skipped.
			if (m_zMechanismZone != ZMechanismStatus.AboutToEngage)
				ZMechanismStatus = ZMechanismStatus.AboutToEngage;
			// Counts are relative to nominal focus, so 0 means the calibrated focus position.
			int location = countsRelativeToNominal + m_nominalFocusCounts;
			MoveAbsolute(location, DefaultMotionProfile, false);
		}

		public void WaitForSettling() {
			WaitMoveComplete();
		}

		internal void TriggerZMove() {
			TriggerMove();
		}

		protected Dralaren.Acquisition.ZMechanismStatus m_zMechanismZone = ZMechanismStatus.Unknown;

		protected abstract ushort HomeCommutationPhase {
			get;
		}

		protected abstract int FarthestAwayPositionCounts {
			get;
		}

		protected abstract short EngagedMotorBias {
			get;
		}

		protected abstract short DisengagedMotorBias {
			get;
		}

		protected int m_nominalFocusCounts = 0;
		protected int m_engagedPositionCounts = 0;
		protected int m_mechanismStatusFocusingOffsetCounts = 0;

		protected void SafelyDisableMotor() {
			// http://swaip.pmdcorp.com/mod/forum/discuss.php?d=13701#p13700
			// Use AtlasStepper AxisEnabled mode to safely drop current to the motor
			// in order to not have the motor fry.
			if (this.AxisController.MotorType == PMDMotorType.BrushlessDC_3Phase &&
					this.AxisController.OutputMode == PMDMotorOutputMode.Atlas &&
					this.AxisController.OperatingMode == PMDOperatingModeMask.BrushlessLinearModeMask &&
					this.AxisController.ActiveOperatingMode == PMDOperatingModeMask.BrushlessLinearModeMask) {
				var bitCurrentLimit = this.AxisController.MotorLimit;
				// If the limit is zero there is no ramp, but the operating mode is still reduced
				// to axis-enabled only.
				if (bitCurrentLimit > 0) {
					// A step of one twentieth gives about 20 steps of 100 ms: a limit of 2000
					// drops by 100 per step, about 2 s in all. A limit below 20 divides to 0, and
					// the step is forced to 1 so the loop ends.
					ushort subCurrent = (ushort)(bitCurrentLimit / 20); // reduce current in 5% increments
					if (subCurrent == 0)
						subCurrent = 1;
					// drop current a bit and hope that it cools the motor...
					for (int i = bitCurrentLimit; i >= 0; i -= subCurrent) {
						this.AxisController.MotorLimit = (ushort)i;
						Thread.Sleep(100);
					}
				}
				// keep only the axis enabled, which is safe for the motor
				this.AxisController.OperatingMode = PMDOperatingModeMask.AxisEnabledMask;
			}
		}

		internal override void ReleaseMotor() {
			SafelyDisableMotor();
		}

		internal void RecordNominalZ() {
			// The nominal position is taken from the controller's actual position at the moment of
			// the call, so the axis must already sit at calibrated focus.
			m_nominalFocusCounts = AxisController.ActualPosition;
			// The stored millimetre value has the opposite sign to the counts.
			this.NominalFocusMmFromIndex = -CountsToMM(m_nominalFocusCounts);
			Log.TraceDebug("Nominal focus position was [{0}]", this.NominalFocusMmFromIndex);
		}

		public override void Deserialize(Mango.Serialization.Serializer ser) {
			// Version is read before the base data because Serialize writes it first; the two
			// orders must stay matched.
			int ver = ser.Deserialize<int>("Version");
			DeserializeImpl(ser, ver);
		}

		protected void DeserializeImpl(Mango.Serialization.Serializer ser, int ver) {
			base.Deserialize(ser);
			switch (ver) {
			case 1: {
					NominalFocusMmFromIndex = ser.Deserialize<double>("CalFromIndex");
					m_nominalFocusCounts = -MMToCounts(NominalFocusMmFromIndex);
					break;
				}
			default: {
					// Only version 1 is accepted; any other stored version throws after the base
					// data has already been read.
					throw Mango.Serialization.SerializerUtilities.MakeBadVersionException(this, ver, "serialization");
				}
			}
		}

		public override void Serialize(Mango.Serialization.Serializer ser) {
			const int ver = 1;
			ser.Serialize(ver, "Version");
			base.Serialize(ser);
			ser.Serialize(NominalFocusMmFromIndex, "CalFromIndex");
		}
	}
}
