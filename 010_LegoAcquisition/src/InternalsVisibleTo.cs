using System.Runtime.CompilerServices;

// The alignment app builds its brightfield sharpness tabulator from the internal SharpnessTabulatorBF.
[assembly: InternalsVisibleTo("AlignmentAppCore")]
