using System.Runtime.CompilerServices;

// LegoHardware sets the stage regions through Stage.SetRegionWithOrigins; the tests drive the
// simulated stage the same way.
[assembly: InternalsVisibleTo("LegoHardware")]
[assembly: InternalsVisibleTo("Tests")]
