/*
 * Chooses whether a move target is an absolute position or an increment from the current one.
 */
namespace Scanner.Hardware {
	public enum MotionType {
		ABSOLUTE = 0,
		INCREMENTAL = 1
	}
}
