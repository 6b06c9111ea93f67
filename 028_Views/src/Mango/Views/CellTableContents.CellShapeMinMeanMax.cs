/*
 * Publishes cell shape measurements and per-component minimum, mean and maximum values as
 * read-only string properties of the abstract CellTableContents partial class. The shape values
 * are passed straight through from the Strategy object. The component statistics go through three
 * index-taking helpers: GetCellComponentMinString, GetCellComponentMeanString and
 * GetCellComponentMaxString. No field or cache is kept here, so every property read makes a fresh
 * call and returns whatever the underlying source gives at that moment. The numbered properties
 * turn component indices into fixed property names: fifty for minimum (0 to 49), fifty for mean (0
 * to 49) and ten for maximum (0 to 9).
 */
namespace Mango.Views
{
    abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        /// These six shape properties hold no state of their own. Each get forwards to the matching
        /// Strategy method and returns its string unchanged, so any formatting, units or handling
        /// of missing data is decided there, not here.
        /// </summary>
        public string CellArea { get => Strategy.GetCellArea(); }

        /// <summary>
        /// The percentage is fetched by its own Strategy call rather than worked out from CellArea
        /// in this class, so the two strings are produced independently of each other.
        /// </summary>
        public string CellAreaInPercent { get => Strategy.GetCellAreaInPercent(); }

        /// <summary>
        /// Compactness is requested directly from Strategy; nothing in this class combines area and
        /// axis values to produce it.
        /// </summary>
        public string CellCompactness { get => Strategy.GetCellCompactness(); }

        /// <summary>
        /// Major and minor axis are separate Strategy calls, and reading both makes two independent
        /// calls with no shared snapshot between them.
        /// </summary>
        public string CellMajorAxis { get => Strategy.GetCellMajorAxis(); }

        public string CellMinorAxis { get => Strategy.GetCellMinorAxis(); }

        /// <summary>
        /// The ratio is not computed from CellMajorAxis and CellMinorAxis here; for example,
        /// strings "10" and "5" from the two axis properties are never divided in this class, and
        /// the ratio text comes only from Strategy.
        /// </summary>
        public string CellAxisRatio { get => Strategy.GetCellAxisRatio(); }

        // Min
        public string CellMinComponent0 { get => GetCellComponentMinString(0); }
        /// <summary>
        /// The numeric suffix of each name must equal the index passed to the helper, e.g.
        /// CellMinComponent1 passes 1. If a copied line keeps a stale argument, that property
        /// silently shows another component's minimum.
        /// </summary>
        public string CellMinComponent1 { get => GetCellComponentMinString(1); }
        public string CellMinComponent2 { get => GetCellComponentMinString(2); }
        public string CellMinComponent3 { get => GetCellComponentMinString(3); }
        public string CellMinComponent4 { get => GetCellComponentMinString(4); }
        public string CellMinComponent5 { get => GetCellComponentMinString(5); }
        public string CellMinComponent6 { get => GetCellComponentMinString(6); }
        public string CellMinComponent7 { get => GetCellComponentMinString(7); }
        public string CellMinComponent8 { get => GetCellComponentMinString(8); }
        public string CellMinComponent9 { get => GetCellComponentMinString(9); }
        /// <summary>
        /// Index 10 is where suffixes become two digits; the argument is still the plain integer
        /// with the same value as the suffix.
        /// </summary>
        public string CellMinComponent10 { get => GetCellComponentMinString(10); }
        public string CellMinComponent11 { get => GetCellComponentMinString(11); }
        public string CellMinComponent12 { get => GetCellComponentMinString(12); }
        public string CellMinComponent13 { get => GetCellComponentMinString(13); }
        public string CellMinComponent14 { get => GetCellComponentMinString(14); }
        public string CellMinComponent15 { get => GetCellComponentMinString(15); }
        public string CellMinComponent16 { get => GetCellComponentMinString(16); }
        public string CellMinComponent17 { get => GetCellComponentMinString(17); }
        public string CellMinComponent18 { get => GetCellComponentMinString(18); }
        public string CellMinComponent19 { get => GetCellComponentMinString(19); }
        public string CellMinComponent20 { get => GetCellComponentMinString(20); }
        public string CellMinComponent21 { get => GetCellComponentMinString(21); }
        public string CellMinComponent22 { get => GetCellComponentMinString(22); }
        public string CellMinComponent23 { get => GetCellComponentMinString(23); }
        public string CellMinComponent24 { get => GetCellComponentMinString(24); }
        public string CellMinComponent25 { get => GetCellComponentMinString(25); }
        public string CellMinComponent26 { get => GetCellComponentMinString(26); }
        public string CellMinComponent27 { get => GetCellComponentMinString(27); }
        public string CellMinComponent28 { get => GetCellComponentMinString(28); }
        public string CellMinComponent29 { get => GetCellComponentMinString(29); }
        /// <summary>
        /// Reading a minimum property for an index the helper cannot serve gives whatever that
        /// helper returns or throws; this getter adds no bounds check of its own.
        /// </summary>
        public string CellMinComponent30 { get => GetCellComponentMinString(30); }
        public string CellMinComponent31 { get => GetCellComponentMinString(31); }
        public string CellMinComponent32 { get => GetCellComponentMinString(32); }
        public string CellMinComponent33 { get => GetCellComponentMinString(33); }
        public string CellMinComponent34 { get => GetCellComponentMinString(34); }
        public string CellMinComponent35 { get => GetCellComponentMinString(35); }
        public string CellMinComponent36 { get => GetCellComponentMinString(36); }
        public string CellMinComponent37 { get => GetCellComponentMinString(37); }
        public string CellMinComponent38 { get => GetCellComponentMinString(38); }
        public string CellMinComponent39 { get => GetCellComponentMinString(39); }
        public string CellMinComponent40 { get => GetCellComponentMinString(40); }
        public string CellMinComponent41 { get => GetCellComponentMinString(41); }
        public string CellMinComponent42 { get => GetCellComponentMinString(42); }
        public string CellMinComponent43 { get => GetCellComponentMinString(43); }
        public string CellMinComponent44 { get => GetCellComponentMinString(44); }
        public string CellMinComponent45 { get => GetCellComponentMinString(45); }
        public string CellMinComponent46 { get => GetCellComponentMinString(46); }
        public string CellMinComponent47 { get => GetCellComponentMinString(47); }
        public string CellMinComponent48 { get => GetCellComponentMinString(48); }
        public string CellMinComponent49 { get => GetCellComponentMinString(49); }

        //Mean
        public string CellMeanComponent0 { get => GetCellComponentMeanString(0); }
        /// <summary>
        /// Mean properties follow the same pattern as the minimum ones over the same 0 to 49 range,
        /// so CellMeanComponentN and CellMinComponentN with equal N refer to the same component
        /// index.
        /// </summary>
        public string CellMeanComponent1 { get => GetCellComponentMeanString(1); }
        public string CellMeanComponent2 { get => GetCellComponentMeanString(2); }
        public string CellMeanComponent3 { get => GetCellComponentMeanString(3); }
        public string CellMeanComponent4 { get => GetCellComponentMeanString(4); }
        public string CellMeanComponent5 { get => GetCellComponentMeanString(5); }
        public string CellMeanComponent6 { get => GetCellComponentMeanString(6); }
        public string CellMeanComponent7 { get => GetCellComponentMeanString(7); }
        public string CellMeanComponent8 { get => GetCellComponentMeanString(8); }
        public string CellMeanComponent9 { get => GetCellComponentMeanString(9); }
        public string CellMeanComponent10 { get => GetCellComponentMeanString(10); }
        public string CellMeanComponent11 { get => GetCellComponentMeanString(11); }
        public string CellMeanComponent12 { get => GetCellComponentMeanString(12); }
        public string CellMeanComponent13 { get => GetCellComponentMeanString(13); }
        public string CellMeanComponent14 { get => GetCellComponentMeanString(14); }
        public string CellMeanComponent15 { get => GetCellComponentMeanString(15); }
        public string CellMeanComponent16 { get => GetCellComponentMeanString(16); }
        public string CellMeanComponent17 { get => GetCellComponentMeanString(17); }
        public string CellMeanComponent18 { get => GetCellComponentMeanString(18); }
        public string CellMeanComponent19 { get => GetCellComponentMeanString(19); }
        public string CellMeanComponent20 { get => GetCellComponentMeanString(20); }
        public string CellMeanComponent21 { get => GetCellComponentMeanString(21); }
        public string CellMeanComponent22 { get => GetCellComponentMeanString(22); }
        public string CellMeanComponent23 { get => GetCellComponentMeanString(23); }
        public string CellMeanComponent24 { get => GetCellComponentMeanString(24); }
        public string CellMeanComponent25 { get => GetCellComponentMeanString(25); }
        public string CellMeanComponent26 { get => GetCellComponentMeanString(26); }
        public string CellMeanComponent27 { get => GetCellComponentMeanString(27); }
        public string CellMeanComponent28 { get => GetCellComponentMeanString(28); }
        /// <summary>
        /// Each mean getter calls GetCellComponentMeanString again on every read, so a consumer
        /// that polls repeatedly triggers repeated calls.
        /// </summary>
        public string CellMeanComponent29 { get => GetCellComponentMeanString(29); }
        public string CellMeanComponent30 { get => GetCellComponentMeanString(30); }
        public string CellMeanComponent31 { get => GetCellComponentMeanString(31); }
        public string CellMeanComponent32 { get => GetCellComponentMeanString(32); }
        public string CellMeanComponent33 { get => GetCellComponentMeanString(33); }
        public string CellMeanComponent34 { get => GetCellComponentMeanString(34); }
        public string CellMeanComponent35 { get => GetCellComponentMeanString(35); }
        public string CellMeanComponent36 { get => GetCellComponentMeanString(36); }
        public string CellMeanComponent37 { get => GetCellComponentMeanString(37); }
        public string CellMeanComponent38 { get => GetCellComponentMeanString(38); }
        public string CellMeanComponent39 { get => GetCellComponentMeanString(39); }
        public string CellMeanComponent40 { get => GetCellComponentMeanString(40); }
        public string CellMeanComponent41 { get => GetCellComponentMeanString(41); }
        public string CellMeanComponent42 { get => GetCellComponentMeanString(42); }
        public string CellMeanComponent43 { get => GetCellComponentMeanString(43); }
        public string CellMeanComponent44 { get => GetCellComponentMeanString(44); }
        public string CellMeanComponent45 { get => GetCellComponentMeanString(45); }
        public string CellMeanComponent46 { get => GetCellComponentMeanString(46); }
        public string CellMeanComponent47 { get => GetCellComponentMeanString(47); }
        public string CellMeanComponent48 { get => GetCellComponentMeanString(48); }
        /// <summary>
        /// CellMeanComponent49 closes the mean range at index 49, matching the last minimum
        /// property.
        /// </summary>
        public string CellMeanComponent49 { get => GetCellComponentMeanString(49); }

        //Max
        public string CellMaxComponent0 { get => GetCellComponentMaxString(0); }
        /// <summary>
        /// Maximum properties exist only for indices 0 to 9, so minimum and mean for component N
        /// can be paired with a maximum property only when N is at most 9. Each getter passes its
        /// suffix to GetCellComponentMaxString.
        /// </summary>
        public string CellMaxComponent1 { get => GetCellComponentMaxString(1); }
        public string CellMaxComponent2 { get => GetCellComponentMaxString(2); }
        public string CellMaxComponent3 { get => GetCellComponentMaxString(3); }
        public string CellMaxComponent4 { get => GetCellComponentMaxString(4); }
        public string CellMaxComponent5 { get => GetCellComponentMaxString(5); }
        public string CellMaxComponent6 { get => GetCellComponentMaxString(6); }
        public string CellMaxComponent7 { get => GetCellComponentMaxString(7); }
        public string CellMaxComponent8 { get => GetCellComponentMaxString(8); }
        /// <summary>
        /// CellMaxComponent9 is the highest maximum index exposed here; it passes 9, in line with
        /// the suffix-equals-argument rule shared by all three groups.
        /// </summary>
        public string CellMaxComponent9 { get => GetCellComponentMaxString(9); }

    }
}
