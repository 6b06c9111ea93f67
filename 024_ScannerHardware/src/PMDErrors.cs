/*
 * Defines flag and value enums for the motion processor: operating mode, drive fault, drive
 * status, event, signal and activity masks. It also holds plain codes for profile, stop, encoder,
 * trace, axis, breakpoint and event action settings. The [Flags] masks combine with bitwise OR,
 * and test bits with AND or HasFlag, not equality. Several named members are precomputed unions of
 * single bits or aliases of other members, so one numeric value can carry two names.
 */
using System;

namespace Scanner.Hardware {
	// From <pmdcodes.h>
	// Can be read from axis.ActualPositionUnits
	public enum PMDActualPositionUnits {
		Counts = 0,
		Steps = 1
	}

	// Can be read from axis.OperatingMode
	[Flags]
	public enum PMDOperatingModeMask : int {
		AxisEnabledMask = 1,
		MotorOutputEnabledMask = 2,
		CurrentControlEnabledMask = 4,
		/// <summary>
		/// Bit 0x8 has no member, so the enable bits in use are 0x1, 0x2, 0x4, 0x10 and 0x20.
		/// </summary>
		PositionLoopEnabledMask = 0x10,
		TrajectoryEnabledMask = 0x20,
		/// <summary>
		/// Axis, output and trajectory bits give 0x1 | 0x2 | 0x20 = 0x23. The Atlas stepper mode
		/// adds 0x4 to make 0x27, the brushless linear mode adds 0x10 to make 0x33, and
		/// AllEnabledMask combines both to make 0x37.
		/// </summary>
		AllegroStepperModeMask = AxisEnabledMask | MotorOutputEnabledMask |
				TrajectoryEnabledMask,
		AtlasStepperModeMask = AllegroStepperModeMask | CurrentControlEnabledMask,
		BrushlessLinearModeMask = AllegroStepperModeMask | PositionLoopEnabledMask,
		/// <summary>
		/// Some names share a value. FieldOrientedControl and EncoderFeedbackC are both 0x7, which
		/// is the Atlas stepper mode without the trajectory bit. EncoderFeedBackL equals
		/// BrushlessLinearModeMask at 0x33, so ToString can return either name.
		/// </summary>
		AllEnabledMask = AtlasStepperModeMask | PositionLoopEnabledMask,
		/// <summary>No part of the axis enabled.</summary>
		Disabled = 0,
		/// <summary>
		/// Current (field oriented) control with the axis and motor output on but no position loop or
		/// trajectory, as phase initialization needs.
		/// </summary>
		FieldOrientedControl = AxisEnabledMask | MotorOutputEnabledMask | CurrentControlEnabledMask,
		/// <summary>The position loop closed on the encoder (with the axis, output and trajectory on).</summary>
		EncoderFeedBackL = BrushlessLinearModeMask,
		/// <summary>The field oriented current loop commutated from the encoder.</summary>
		EncoderFeedbackC = FieldOrientedControl
	}
	
	// Can be read from axis.MotorType
	public enum PMDMotorType {
		BrushlessDC_3Phase = 0,
		BrushlessDC_2Phase = 1,
		Microstepping_3Phase = 2,
		Microstepping_2Phase = 3,
		Stepper = 4,
		DCBrush = 7
	}

	/// <summary>
	/// Bits 0x10, 0x1000 and 0x2000 have no member. A [Flags] status with any of them set prints as
	/// a plain number instead of a list of names.
	/// </summary>
	[Flags]
	public enum PMDDriveFaultStatusMask {
		None = 0,
		ShortCircuitFaultMask = 1,
		GroundFaultMask = 2,
		ExternalLogicFaultMask = 4,
		OpModeMismatchMask = 8,
		OvervoltageFaultMask = 0x20,
		UndervoltageFaultMask = 0x40,
		DisabledMask = 0x80,
		CurrentFoldbackMask = 0x100,
		OverTemperatureMask = 0x200,
		AtlasDetectedSPIChecksumMask = 0x400,
		WatchdogMask = 0x800,
		MagellanDetectedSPIChecksumMask = 0x4000,
		MotorTypeMismatchMask = 0x8000
	}

	/// <summary>
	/// Bits such as 0x1, 0x8 and 0x100 to 0x800 have no member. Several named bits can be set at
	/// once, so compare single bits with a mask, not the whole value.
	/// </summary>
	[Flags]
	public enum PMDDriveStatusMask {
		None = 0,
		InFoldbackMask = 2,
		Overtemperature = 4,
		InHolding = 0x10,
		Overvoltage = 0x20,
		Undervoltage = 0x40,
		Disabled = 0x80,
		OutputClipped = 0x1000,
		DriveNotInitialized = 0x8000
	}

	[Flags]
	public enum PMDEventMask {
		None = 0,
		MotionComplete = 1,
		WrapAround = 2,
		Breakpoint1 = 4,
		CaptureReceived = 8,
		MotionError = 0x10,
		InPositiveLimit = 0x20,
		InNegativeLimit = 0x40,
		InstructionError = 0x80,
		DriveDisabled = 0x100,
		OvertemperatureFault = 0x200,
		DriveException = 0x400,
		CommutationError = 0x800,
		CurrentFoldback = 0x1000,
		/// <summary>
		/// NonAtlas covers the nine low bits, 0x1FF. All adds the overtemperature, drive exception,
		/// commutation error and foldback bits to make 0x1FFF, so All &amp; ~NonAtlas leaves
		/// exactly 0x1E00.
		/// </summary>
		NonAtlas = MotionComplete | WrapAround | Breakpoint1 | CaptureReceived |
			MotionError | InPositiveLimit | InNegativeLimit | InstructionError |
			DriveDisabled,
		All = MotionComplete | Breakpoint1 | CaptureReceived | MotionError |
			WrapAround | InPositiveLimit | InNegativeLimit | InstructionError |
			DriveDisabled | OvertemperatureFault | DriveException | CommutationError |
			CurrentFoldback
	}

	/// <summary>
	/// Each signal owns one bit, from 0x1 to 0x4000; None (0) means no signal bit is set.
	/// </summary>
	[Flags]
	public enum PMDSignalMask {
		None = 0x0000,
		EncoderAMask = 0x0001,
		EncoderBMask = 0x0002,
		EncoderIndexMask = 0x0004,
		EncoderHomeMask = 0x0008,
		PositiveLimitMask = 0x0010,
		NegativeLimitMask = 0x0020,
		AxisInMask = 0x0040,
		HallAMask = 0x0080,
		HallBMask = 0x0100,
		HallCMask = 0x0200,
		AxisOutMask = 0x0400,
		StepOutputInvertMask = 0x0800,
		MotorDirectionMask = 0x1000,
		EnableIn = 0x2000,
		FaultOut = 0x4000
	}

	/// <summary>
	/// There is no zero member, so a value with no bits set prints as 0. ProfileBit1 to ProfileBit3
	/// form a field at 0x38, read as (value &amp; 0x38) &gt;&gt; 3 to get 0 to 7.
	/// ProfileSegmentBit1 to ProfileSegmentBit3 form a field at 0xE000, read the same way with a
	/// shift of 13.
	/// </summary>
	[Flags]
	public enum PMDActivityMask {
		PhasingInitializedMask = 1,
		AtMaximumVelocityMask = 2,
		TrackingMask = 4,
		ProfileBit1 = 8,
		ProfileBit2 = 0x10,
		ProfileBit3 = 0x20,
		Reserved = 0x40,
		AxisSettledMask = 0x80,
		MotorOnMask = 0x100,
		PositionCaptureMask = 0x200,
		InMotionMask = 0x400,
		InPositiveLimitMask = 0x800,
		InNegativeLimitMask = 0x1000,
		ProfileSegmentBit1 = 0x2000,
		ProfileSegmentBit2 = 0x4000,
		ProfileSegmentBit3 = 0x8000
	}

	public enum PMDProfileMode {
		Trapezoidal = 0,
		VelocityContouring = 1,
		SCurve = 2,
		ElectronicGear = 3
	}

	public enum PMDStopMode {
		NoStop = 0,
		Abrupt = 1,
		Smooth = 2
	}

	public enum PMDMotionCompleteMode {
		CommandedPosition = 0,
		ActualPosition = 1
	}

	public enum PMDEncoderSource {
		Incremental = 0,
		Parallel = 1,
		None = 2,
		Loopback = 3,
		Parallel32 = 6
	}

	/// <summary>
	/// Each value equals its width in bytes; for example, Size16Bit is 2.
	/// </summary>
	public enum PMDDataSize {
		Size8Bit = 1,
		Size16Bit = 2,
		Size32Bit = 4
	}

	public enum PMDTraceMode {
		OneTime = 0,
		RollingBuffer = 1
	}

	public enum PMDTraceCondition {
		Immediate = 0,
		NextUpdate = 1,
		EventStatus = 2,
		ActivityStatus = 3,
		SignalStatus = 4,
		DriveStatus = 5
	}

	/// <summary>
	/// Values are single bits (1, 2, 4), but without [Flags] a combined value such as 3 prints as a
	/// number.
	/// </summary>
	public enum PMDTraceStatusMask {
		Mode = 1,
		Activity = 2,
		DataWrap = 4
	}

	public enum PMDNVRAM {
		NVRAMMode = 0,
		EraseNVRAM = 1,
		Write = 2,
		BlockWriteBegin = 3,
		BlockWriteEnd = 4,
		Skip = 8
	}

	/// <summary>
	/// Each mask is 1 shifted left by the matching PMDAxisNumber. For example, Axis3 is number 2
	/// and mask 4. The enum has no [Flags], so combined axes print as numbers.
	/// </summary>
	public enum PMDAxisMask {
		NoAxis = 0,
		Axis1 = 1,
		Axis2 = 2,
		Axis3 = 4,
		Axis4 = 8
	}

	public enum PMDAxisNumber {
		Axis1 = 0,
		Axis2 = 1,
		Axis3 = 2,
		Axis4 = 3
	}

	public enum PMDPhaseCommand {
		A = 0,
		B = 1,
		C = 2
	}

	public enum PMDMotorMode {
		ModeOff = 0,
		ModeOn = 1
	}

	public enum PMDSynchronizationMode {
		Disabled = 0,
		Master = 1,
		Slave = 2
	}

	public enum PMDPositionLoopValueNode {
		IntegratorSum = 0,
		IntegralContribution = 1,
		Derivative = 2,
		Biquad1Input = 3,
		Biquad2Input = 4
	}

	/// <summary>
	/// Breakpoint numbers start at zero, so Breakpoint1 is 0; IBreakpointWrapper.ID reports one of
	/// these.
	/// </summary>
	public enum PMDBreakpoint {
		Breakpoint1 = 0,
		Breakpoint2 = 1
	}

	public enum PMDTraceTriggerState {
		Low = 0,
		High = 1
	}

	public enum PMDAuxiliaryEncoderMode {
		Disable = 0,
		Enable = 1
	}

	public enum PMDEventActionEvent {
		Immediate = 0,
		PositiveLimit = 1,
		NegativeLimit = 2,
		MotionError = 3,
		CurrentFoldback = 4
	}

	public enum PMDTaskState {
		NoCode = 1,
		NotStarted = 2,
		Running = 3,
		Aborted = 4
	}

	public enum PMDGearMasterSource {
		Actual = 0,
		Commanded = 1
	}

	/// <summary>
	/// Values are single bits with 0x4 unassigned; there is no [Flags], so a combination such as
	/// 0x3 prints as a number.
	/// </summary>
	public enum PMDBreakpointUpdateMask {
		TrajectoryMask = 0x0001,
		PositionLoopMask = 0x0002,
		CurrentLoopMask = 0x0008
	}

	/// <summary>
	/// Out2 aliases ActivityStatus at 2, so both names parse to the same value and ToString can
	/// show either.
	/// </summary>
	public enum PMDAxisOutRegister {
		None = 0,
		EventStatus = 1,
		ActivityStatus = 2,
		SignalStatus = 3,
		DriveStatus = 4,
		/// <summary>Source register 2.</summary>
		Out2 = ActivityStatus
	}
}
