using System.Runtime.CompilerServices;

// The tests use the parts' own test hooks (e.g. CodexScanOperation's fake-hardware constructor).
[assembly: InternalsVisibleTo("Tests")]
