/*
 * A display that also shows progress per bar as a count out of a total, and flashes its LEDs a
 * given number of times.
 */
namespace Scanner.Hardware {
	public interface IProgressLEDDisplay : Scanner.Hardware.IInstrumentDisplay, Scanner.Hardware.IAcceptCommandProcessor {
		void SetSlideProgress(int bar, int progress, int total);
		void FlashLEDs(int numFlashes);
	}
}
