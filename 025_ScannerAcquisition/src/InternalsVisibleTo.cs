using System.Runtime.CompilerServices;

// 010's acquirers and tabulators derive from this part's internal bases (SharpnessTabulatorBase,
// RasterColAcquirer.MakeColProcessor, ...); 011 builds SharpnessTabulatorFL for snapshots.
[assembly: InternalsVisibleTo("LegoAcquisition")]
[assembly: InternalsVisibleTo("LegoCore")]
