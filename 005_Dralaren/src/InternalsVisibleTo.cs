using System.Runtime.CompilerServices;

// The tests check the sensors' pure rules (gain table, frame cropping) directly.
[assembly: InternalsVisibleTo("Tests")]
