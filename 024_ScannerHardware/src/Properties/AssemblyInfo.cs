using System.Runtime.CompilerServices;

// LegoHardware (013) derives from this part's internal classes; the tests reach internal members.
[assembly: InternalsVisibleTo("LegoHardware")]
[assembly: InternalsVisibleTo("Tests")]
