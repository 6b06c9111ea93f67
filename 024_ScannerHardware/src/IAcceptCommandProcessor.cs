/*
 * Contract for parts that are handed a DSP controller connection to work through.
 */
namespace Scanner.Hardware {
	public interface IAcceptCommandProcessor {
		void AttachConnection(Scanner.Hardware.Communication.DspController dsp);
	}
}
