using System;

namespace Scanner.Hardware {
	public interface IMagellanAxis {
		uint Acceleration { get; set; }

		/// <summary>
		/// CommandedPosition is the trajectory target and can differ from ActualPosition while
		/// moving or in error.
		/// </summary>
		int CommandedPosition { get; }

		uint Deceleration { get; set; }
		// Rounds up to nearest count and subtracts 1 (allowing for offset of 1)
		// Reported value may not be suited for computation without adjustment
		int ActualPosition { get; set; }

		PMDActualPositionUnits ActualPositionUnits { get; set; }

		uint Jerk { get; set; }

		int Position { get; set; }

		PMDProfileMode ProfileMode { get; set; }

		uint StartVelocity { get; set; }
		
		PMDMotionCompleteMode MotionCompleteMode { get; set; }

		int Velocity { get; set; }

		// Motor command after MotorLimit is applied
		short ActiveMotorCommand { get; }

		short MotorCommand { get; set; }

		/// <summary>
		/// MotorLimit caps the motor command; ActiveMotorCommand reports the value after this cap.
		/// </summary>
		ushort MotorLimit { get; set; }

		// The number of steps per transition
		ushort PhaseCounts { get; set; }

		PMDMotorOutputMode OutputMode { get; set; }

		// If Atlas Current Control Mode is used, then this is read only.
		PMDCurrentControlMode CurrentControlMode { get; set; }

		ushort PhaseAngle { get; set; }

		/// <summary>
		/// MotorBias is a constant offset added to the motor command.
		/// </summary>
		short MotorBias { get; set; }

		PMDMotorType MotorType { get; set; }

		ushort StepRange { get; set; }

		ushort SynchronizationMode { get; set; }

		PMDCaptureSource CaptureSource { get; set; }
		// This only returns the capture source position if this axis if the 
		// capture source. Otherwise it returns the current encoder position.
		int CaptureValue { get; }

		ushort EncoderModulus { get; set; }

		PMDEncoderSource EncoderSource { get; set; }

		uint PositionErrorLimit { get; set; }

		// Settle time is illegal value on asynchronous motor outputs
		ushort SettleTime { get; set; }
		// SettleWindow is illegal value on asynchronous motor outputs
		ushort SettleWindow { get; set; }

		PMDSignalMask SignalSense { get; set; }
		
		PMDSignalMask SignalStatus { get; }

		ushort TrackingWindow { get; set; }

		bool IsConnected {
			get;
		}

		PMDDriveFaultStatusMask DriveFaultStatus { get; }

		PMDDriveStatusMask DriveStatus { get; }

		PMDEventMask EventStatus { get; }

		PMDInstructionError InstructionError { get; }

		/// <summary>
		/// OperatingMode is the requested mode; ActiveOperatingMode may differ after a fault.
		/// </summary>
		PMDOperatingModeMask OperatingMode { get; set; }

		PMDOperatingModeMask ActiveOperatingMode { get; }

		void Close();

		string GetVersionString();

		void Reset();

		void Update();

		void SetCurrent(PMDCurrent parameter, ushort value);

		void ClearPositionError();

		void SetPositionLoop(PMDPositionLoop parameter, int value);

		int GetPositionLoop(PMDPositionLoop parameter);

		void SetGearMaster(PMDAxisNumber MasterAxis, PMDGearMasterSource source);

		void ResetEventStatus(PMDEventMask statusMask);

		/// <summary>
		/// The selection mask chooses the register bits and the sense mask inverts them.
		/// </summary>
		void SetAxisOutMask(PMDAxisNumber sourceAxis, PMDAxisOutRegister sourceRegister, 
			ushort selectionMask, ushort senseMask);

		void SetDriveFaultParameter(PMDDriveFaultParameter parameter, ushort value);

		void SetEventAction(PMDEventActionEvent ActionEvent, PMDEventAction Action);

		void GetBreakpoint(Scanner.Hardware.IBreakpointWrapper breakpoint, out PMDAxisNumber SourceAxis, out PMDBreakpointAction Action,
			out PMDBreakpointTrigger Trigger);

		void SetBreakpoint(Scanner.Hardware.IBreakpointWrapper breakpointId, int SourceAxis, PMDBreakpointAction Action,
			PMDBreakpointTrigger Trigger);

		void SetBreakpointUpdateMask(Scanner.Hardware.IBreakpointWrapper breakpoint, PMDBreakpointUpdateMask Mask);

		void SetBreakpointValue(Scanner.Hardware.IBreakpointWrapper breakpoint, int value);

		void GetBreakpointUpdateMask(Scanner.Hardware.IBreakpointWrapper breakpoint, out PMDBreakpointUpdateMask Mask);

		int GetBreakpointValue(Scanner.Hardware.IBreakpointWrapper breakpoint);
	}
}
