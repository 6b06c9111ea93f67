using System.Runtime.CompilerServices;

// The preflight state machine's disk-space members are internal; the test suite wires them as a
// derived preflight in this assembly would.
[assembly: InternalsVisibleTo("Tests")]
