using System.Runtime.CompilerServices;

// The simulated instrument reuses the instrument's calibration and pump/leak rules; the tests reach
// the instrument file and deck positions through the same internal members.
[assembly: InternalsVisibleTo("FakeFluidicsInstruments")]
[assembly: InternalsVisibleTo("Tests")]
