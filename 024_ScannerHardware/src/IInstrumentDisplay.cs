/*
 * A display that takes a DSP connection and can be configured, cleared and shut down.
 */
namespace Scanner.Hardware {
	public interface IInstrumentDisplay : Scanner.Hardware.IAcceptCommandProcessor {
		void Shutdown();

		void Clear();

		void Configure();
	}
}
