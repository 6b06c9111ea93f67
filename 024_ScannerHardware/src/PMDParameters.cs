/*
 * Defines value codes for motion processor settings. These cover device and memory types,
 * commutation and phase setup, current and holding current, serial links, default parameters,
 * capture sources, current loop, FOC, foldback, drive fault and PWM parameters. Most enums are
 * plain, non-flag codes whose numbers are passed through as they are. A few members alias another
 * member, so the two names cannot be told apart once stored.
 */
using System;

namespace Scanner.Hardware {
	public enum PMDDeviceType {
		None = 0,
		ResourceProtocol = 1,
		MotionProcessor = 2
	}

	public enum PMDMemoryType {
		DPRAM = 0,
		NVRAM = 1
	}

    /// <summary>
    /// FOC shares the value 0 with Sinusoidal, so a stored mode of 0 may print as either name.
    /// </summary>
    public enum PMDCommutationMode {
		// Standard sinusoidal
        Sinusoidal = 0,
        HallBased = 1,
        /// <summary>Field oriented control commutates sinusoidally.</summary>
        FOC = Sinusoidal
    }

	public enum PMDPhaseInitializeMode {
        Algorithmic = 0,
		// Originally from 'b1512' changelog and might have been implemented in PIC firmware.
		// Supported in firmware 2.29+.
        HallBased = 1
    }

	/// <summary>
	/// Div8 aliases Prescale256 at 3, so choosing either sets the same prescale.
	/// </summary>
	public enum PMDPhasePrescaleMode {
		PrescaleOff = 0,
		Prescale64 = 1,
		Prescale128 = 2,
		Prescale256 = 3,
		/// <summary>Divide by 2^8.</summary>
		Div8 = Prescale256
	}

    public enum PMDPhaseCorrectionMode {
        Disable = 0,
        Enable = 1
    }

	// Holding Current
	public enum PMDHoldingCurrent {
		MotorLimit = 0,
		Delay = 1
	}

	/// <summary>
	/// Unlike PMDHoldingCurrent, this enum adds DriveCurrent at 2, while HoldingCurrent and Delay
	/// stay at 0 and 1.
	/// </summary>
	public enum PMDCurrent {
		HoldingCurrent = 0,
		Delay = 1,
		DriveCurrent = 2
	}

	public enum PMDSPIMode {
		RisingEdge = 0,
		RisingEdgeDelay = 1,
		FallingEdge = 2,
		FallingEdgeDelay = 3
	}

	public enum PMDSerialParity {
		None = 0,
		Odd = 1,
		Even = 2
	}

	public enum PMDSerialProtocol {
		Point2Point = 0,
		MultiDropUsingIdleLineDetection = 1
	}

	public enum PMDSerialStopBits {
		Bits1 = 0,
		Bits2 = 1
	}

	/// <summary>
	/// Each code is a 16-bit number. Factory uses all bits set, 0xFFFF, and stands apart from the
	/// numbered entries.
	/// </summary>
	public enum PMDDefault {
		CP_Serial = 0x0101,
		CP_MotorType = 0x0102,
		IPAddress = 0x0303,
		NetMask = 0x0304,
		Gateway = 0x0305,
		IPPort = 0x0106,
		MACH = 0x0307,
		MACL = 0x0308,
		COM1 = 0x010e,
		COM2 = 0x010f,
		RS485Duplex = 0x0110,
		CAN = 0x0111,
		AutoStartMode = 0x0114,
		DebugSource = 0x0117,
		ConsoleIntfType = 0x0118,
		ConsoleIntfAddr = 0x0319,
		ConsoleIntfPort = 0x011A,
		Factory = 0xFFFF
	}

	public enum PMDAxisMode {
		ModeOff = 0,
		ModeOn = 1
	}

	public enum PMDCaptureSource {
		Index = 0,
		Home = 1,
		HSI = 2
	}

	public enum PMDCurrentControlMode {
		CurrentLoop = 0,
		FOC = 1
	}

	// From <pmdcodes.h>
	public enum PMDCurrentLoopNumber {
		PhaseA = 0,
		PhaseB = 1,
		Both = 2
	}

	public enum PMDCurrentLoopParameter {
		ProportionalGain = 0,
		IntegralGain = 1,
		IntegralSumLimit = 2
	}

	/// <summary>
	/// Node numbers skip 4 and 7 to 9, so casting those integers yields unnamed values that print
	/// as numbers.
	/// </summary>
	public enum PMDCurrentLoopValueNode {
		Reference = 0,
		ActualCurrent = 1,
		CurrentError = 2,
		IntegratorSum = 3,
		IntegralContribution = 5,
		Output = 6,
		ISquaredTEnergy = 10
	}

	public enum PMDDriveFaultParameter {
		OverVoltageLimit = 0,
		UnderVoltageLimit = 1,
		RecoveryMode = 2,
		WatchdogLimit = 3,
		TemperatureLimit = 4,
		TemperatureHysteresis = 5
	}

	public enum PMDDrivePWM {
		PWMLimit = 0
	}

	public enum PMDFeedbackParameter {
		EncoderModulus = 0
	}

	public enum PMDFOCLoopNumber {
		Direct = 0,
		Quadrature = 1,
		Both = 2
	}

	public enum PMDFOCLoopParameter {
		ProportionalGain = 0,
		IntegralGain = 1,
		IntegralSumLimit = 2
	}

	public enum PMDFoldbackCurrentParameter {
		ContinuousCurrentLimit = 0,
		EnergyLimit = 1
	}

	/// <summary>
	/// Version codes skip 2, 6 and 7, so only the six listed numbers have names.
	/// </summary>
	public enum PMDMotorTypeVersion {
		BrushedServo = 1,
		BrushlessServo = 3,
		MicroStepping = 4,
		Stepping = 5,
		AllMotor = 8,
		IONMotor = 9
	}
}
