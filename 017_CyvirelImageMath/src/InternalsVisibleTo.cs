using System.Runtime.CompilerServices;

// InteropUtils (and other internals) are called from these parts.
[assembly: InternalsVisibleTo("MangoData")]
[assembly: InternalsVisibleTo("Lego")]
[assembly: InternalsVisibleTo("LegoCore")]
[assembly: InternalsVisibleTo("PelbeTor")]
[assembly: InternalsVisibleTo("ScannerAcquisition")]
[assembly: InternalsVisibleTo("ScannerData")]
[assembly: InternalsVisibleTo("Views")]
[assembly: InternalsVisibleTo("Tests")]
