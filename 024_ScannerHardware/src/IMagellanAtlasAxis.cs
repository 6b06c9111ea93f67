/*
 * Extends the Magellan axis contract with Atlas drive settings: current loop, field oriented
 * control, foldback, PWM, commutation and phase initialization. It also reads back current loop
 * and FOC node values, activity flags and the sample time. Each setter takes an enum from
 * PMDParameters to choose the parameter, plus a raw 16-bit value.
 */
using FenteRia;

namespace Scanner.Hardware {
	public interface IMagellanAtlasAxis : Scanner.Hardware.IMagellanAxis {
		void SetCurrentFoldback(PMDFoldbackCurrentParameter parameter, ushort value);

		void SetCurrentLoop(PMDCurrentLoopNumber phase, PMDCurrentLoopParameter parameter, ushort value);

		void SetFOC(PMDFOCLoopNumber ControlLoop, PMDFOCLoopParameter parameter, ushort value);

		void SetDrivePWM(PMDDrivePWM parameter, ushort value);

		PMDCommutationMode CommutationMode { get; set; }

		PMDPhaseCorrectionMode PhaseCorrectionMode { get; set; }

		PMDPhaseInitializeMode PhaseInitializeMode { get; set; }

		ushort PhaseInitializeTime { get; set; }

		PMDPhasePrescaleMode PhasePrescale { get; set; }

		void InitializePhase();

		void ClearDriveFaultStatus();

		int GetCurrentLoopValue(PMDCurrentLoopNumber phase, PMDCurrentLoopValueNode node);

		int GetFOCValue(PMDFOCLoopNumber loop, PMDFOCValueNode node);

		PMDActivityMask ActivityStatus { get; }

		uint SampleTime { get; }
	}
}
