/*
 * A status source, attached to a DSP connection, that reports the event status and clears only the
 * parts passed in.
 */
namespace Scanner.Hardware {
	public interface IInstrumentStatusManager : Scanner.Hardware.IAcceptCommandProcessor {
		Scanner.Hardware.Communication.DspEventStatus GetEventStatus();

		void ClearEventStatus(Scanner.Hardware.Communication.DspEventStatus toClear);
	}
}
