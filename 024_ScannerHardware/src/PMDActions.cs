namespace Scanner.Hardware
{
	// Parameter codes of the motion chip's breakpoint, event-action, instruction-error, output-mode,
	// position-loop and FOC commands; the values travel on the wire.

	/// <summary>
	/// Action taken when a breakpoint fires (SetBreakpoint, bits 4-7).
	/// </summary>
	public enum PMDBreakpointAction {
		None = 0,
		Update = 1,
		AbruptStop = 2,
		SmoothStop = 3,
		DisablePositionLoopAndHigherModules = 5,
		DisableCurrentLoopAndHigherModules = 6,
		DisableMotorOutputAndHigherModules = 7,
		AbruptStopWithPositionErrorClear = 8
	}

	/// <summary>
	/// Condition a breakpoint watches (SetBreakpoint, bits 8-15). The four status registers come in
	/// the same order as in PMDTraceCondition and PMDAxisOutRegister.
	/// </summary>
	public enum PMDBreakpointTrigger {
		Disable = 0,
		GreaterOrEqualCommandedPosition = 1,
		LesserOrEqualCommandedPosition = 2,
		GreaterOrEqualActualPosition = 3,
		LesserOrEqualActualPosition = 4,
		CommandedPositionCrossed = 5,
		ActualPositionCrossed = 6,
		Time = 7,
		EventStatus = 8,
		ActivityStatus = 9,
		SignalStatus = 10,
		DriveStatus = 11
	}

	/// <summary>
	/// Action taken on a PMDEventActionEvent; same codes as the breakpoint actions, without Update.
	/// </summary>
	public enum PMDEventAction {
		None = 0,
		AbruptStop = 2,
		SmoothStop = 3,
		DisablePositionLoopAndHigherModules = 5,
		DisableCurrentLoopAndHigherModules = 6,
		DisableMotorOutputAndHigherModules = 7,
		AbruptStopWithPositionErrorClear = 8
	}

	/// <summary>
	/// GetInstructionError codes: the chip's own result codes, as PMDresult lists them below 0x100.
	/// </summary>
	public enum PMDInstructionError {
		NoError = (int)PMDresult.NOERROR,
		ProcessorReset = (int)PMDresult.ERR_Reset,
		InvalidInstruction = (int)PMDresult.ERR_InvalidInstruction,
		InvalidAxis = (int)PMDresult.ERR_InvalidAxis,
		InvalidParameter = (int)PMDresult.ERR_InvalidParameter,
		TraceRunning = (int)PMDresult.ERR_TraceRunning,
		BlockOutOfBounds = (int)PMDresult.ERR_BlockOutOfBounds,
		TraceBufferZero = (int)PMDresult.ERR_TraceBufferZero,
		BadSerialChecksum = (int)PMDresult.ERR_BadSerialChecksum,
		InvalidNegativeValue = (int)PMDresult.ERR_InvalidNegativeValue,
		InvalidParameterChange = (int)PMDresult.ERR_InvalidParameterChange,
		LimitEventPending = (int)PMDresult.ERR_LimitEventPending,
		InvalidMoveIntoLimit = (int)PMDresult.ERR_InvalidMoveIntoLimit,
		InvalidOperatingModeRestore = (int)PMDresult.ERR_InvalidOperatingModeRestore,
		InvalidOperatingModeForCommand = (int)PMDresult.ERR_InvalidOperatingModeForCommand
	}

	/// <summary>
	/// SetOutputMode modes the axes use. Numbered in declaration order: the chip's codes for these
	/// two modes are not given anywhere in this code.
	/// </summary>
	public enum PMDMotorOutputMode {
		PulseAndDirection = 0,
		Atlas = 1
	}

	/// <summary>
	/// SetPositionLoop / GetPositionLoop parameter selector (the servo gains, in the order
	/// AtlasExtensions sets them).
	/// </summary>
	public enum PMDPositionLoop {
		ProportionalGain = 0,
		IntegratorGain = 1,
		IntegratorLimit = 2,
		DerivativeGain = 3,
		DerivativeTime = 4,
		OutputGain = 5,
		VelocityFeedforwardGain = 6,
		AccelerationFeedforwardGain = 7
	}

	/// <summary>
	/// GetFOCValue node, laid out like the current loop's PMDCurrentLoopValueNode.
	/// </summary>
	public enum PMDFOCValueNode {
		Reference = 0,
		Feedback = 1,
		Error = 2,
		IntegratorSum = 3,
		IntegralContribution = 5,
		Output = 6
	}
}
