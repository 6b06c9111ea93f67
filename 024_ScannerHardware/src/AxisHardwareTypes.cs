/*
 * Names the X, Y and Z axes and groups drive current, holding current and holding delay values.
 */
namespace Scanner.Hardware {
	public enum AlioType {
		X = 0,
		Y = 1,
		Z = 2
	}

	public struct DriveCurrentPars {
		public double DriveCurrentAmps;
		public double HoldingCurrentAmps;
		public ushort HoldingDelayMs;
	};
}
