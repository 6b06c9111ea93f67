using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("1.0.*")]

// 003's stage-coordinate alignment reads StageRegionDefaults' internal regions and origins.
[assembly: InternalsVisibleTo("AlignmentAppCore")]
[assembly: InternalsVisibleTo("Tests")]
