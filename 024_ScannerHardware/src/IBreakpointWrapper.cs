/*
 * A disposable handle for one motion processor breakpoint, reporting its ID, availability and a
 * thread ID.
 */
using System;

namespace Scanner.Hardware {
	public interface IBreakpointWrapper : IDisposable {
		PMDBreakpoint ID { get; }

		bool Available { get; }

		int ThreadID { get; }
	}
}
