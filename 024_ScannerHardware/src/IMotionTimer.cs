/*
 * A timer contract that is started and stopped and reports elapsed time in milliseconds as a
 * double.
 */
namespace Scanner.Hardware {
	internal interface IMotionTimer {
		double ElapsedMs { get; }

		void Start();

		void Stop();
	}
}
