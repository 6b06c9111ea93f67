/*
 * Exposes a fixed set of read-only string properties, each giving one per-cell measurement for a
 * compartment: nucleus standard deviations and totals for numbered components, cytoplasm shape
 * measures, and cytoplasm minimums for numbered components. No property stores anything. Each
 * getter passes a compartment type, plus a hard-coded index for component values, to a helper and
 * returns that helper's string unchanged. Component properties go through the class's own
 * GetComponentStdDevString, GetComponentTotalString and GetComponentMinString helpers, while the
 * cytoplasm shape properties call Strategy directly. Nothing is cached, so every read recomputes
 * the text from whatever the data holds at that moment, and the properties can be read in any
 * order.
 */
using System.Windows.Forms;

namespace Mango.Views
{
    abstract partial class CellTableContents : BaseTableContents
    {
        // NUCLEUS
        public string NucleusStdDevComponent45 { get { return GetComponentStdDevString(Data.CellCompartment.CompartmentType.Nucleus, 45); } }
        public string NucleusStdDevComponent46 { get { return GetComponentStdDevString(Data.CellCompartment.CompartmentType.Nucleus, 46); } }
        public string NucleusStdDevComponent47 { get { return GetComponentStdDevString(Data.CellCompartment.CompartmentType.Nucleus, 47); } }
        public string NucleusStdDevComponent48 { get { return GetComponentStdDevString(Data.CellCompartment.CompartmentType.Nucleus, 48); } }
        /// <summary>
        /// Index 49 is the highest component index used by any property in this file, and the
        /// nucleus total series below also stops at 49.
        /// </summary>
        public string NucleusStdDevComponent49 { get { return GetComponentStdDevString(Data.CellCompartment.CompartmentType.Nucleus, 49); } }

        /// <summary>
        /// Nucleus totals follow the same pattern as the standard deviations: one property for each
        /// component index from 0 to 49, fifty in all, each passing Nucleus and its index to
        /// GetComponentTotalString. A further component would need a new property whose suffix and
        /// literal match, for example NucleusTotalComponent50 passing 50.
        /// </summary>
        public string NucleusTotalComponent0 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 0); } }
        public string NucleusTotalComponent1 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 1); } }
        public string NucleusTotalComponent2 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 2); } }
        public string NucleusTotalComponent3 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 3); } }
        public string NucleusTotalComponent4 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 4); } }
        public string NucleusTotalComponent5 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 5); } }
        public string NucleusTotalComponent6 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 6); } }
        public string NucleusTotalComponent7 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 7); } }
        public string NucleusTotalComponent8 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 8); } }
        public string NucleusTotalComponent9 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 9); } }
        /// <summary>
        /// From here the suffix gains a second digit. The index argument is still the plain
        /// integer, so NucleusTotalComponent10 asks for component 10, not a padded or text key.
        /// </summary>
        public string NucleusTotalComponent10 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 10); } }
        public string NucleusTotalComponent11 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 11); } }
        public string NucleusTotalComponent12 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 12); } }
        public string NucleusTotalComponent13 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 13); } }
        public string NucleusTotalComponent14 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 14); } }
        public string NucleusTotalComponent15 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 15); } }
        public string NucleusTotalComponent16 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 16); } }
        public string NucleusTotalComponent17 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 17); } }
        public string NucleusTotalComponent18 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 18); } }
        public string NucleusTotalComponent19 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 19); } }
        public string NucleusTotalComponent20 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 20); } }
        public string NucleusTotalComponent21 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 21); } }
        public string NucleusTotalComponent22 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 22); } }
        public string NucleusTotalComponent23 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 23); } }
        public string NucleusTotalComponent24 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 24); } }
        public string NucleusTotalComponent25 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 25); } }
        public string NucleusTotalComponent26 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 26); } }
        public string NucleusTotalComponent27 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 27); } }
        public string NucleusTotalComponent28 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 28); } }
        public string NucleusTotalComponent29 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 29); } }
        public string NucleusTotalComponent30 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 30); } }
        public string NucleusTotalComponent31 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 31); } }
        public string NucleusTotalComponent32 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 32); } }
        public string NucleusTotalComponent33 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 33); } }
        public string NucleusTotalComponent34 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 34); } }
        public string NucleusTotalComponent35 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 35); } }
        public string NucleusTotalComponent36 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 36); } }
        public string NucleusTotalComponent37 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 37); } }
        public string NucleusTotalComponent38 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 38); } }
        public string NucleusTotalComponent39 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 39); } }
        public string NucleusTotalComponent40 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 40); } }
        public string NucleusTotalComponent41 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 41); } }
        public string NucleusTotalComponent42 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 42); } }
        public string NucleusTotalComponent43 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 43); } }
        public string NucleusTotalComponent44 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 44); } }
        public string NucleusTotalComponent45 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 45); } }
        public string NucleusTotalComponent46 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 46); } }
        public string NucleusTotalComponent47 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 47); } }
        public string NucleusTotalComponent48 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 48); } }
        /// <summary>
        /// This is the last nucleus total. Its getter for index 49 has the same form as the one for
        /// index 0, so any range or bounds handling for the index happens inside
        /// GetComponentTotalString, not in these properties.
        /// </summary>
        public string NucleusTotalComponent49 { get { return GetComponentTotalString(Data.CellCompartment.CompartmentType.Nucleus, 49); } }
        
        // CYTOPLASM
        public string CytoplasmArea { get { return Strategy.GetCompartmentAreaString(Data.CellCompartment.CompartmentType.Cytoplasm); } }
        /// <summary>
        /// CytoplasmArea calls a Strategy method whose name ends in String, while this getter and
        /// the ones after it call methods without that suffix. Since every property here is typed
        /// string, all of them must still yield a string, and callers see no difference in type.
        /// </summary>
        public string CytoplasmAreaInPercent { get { return Strategy.GetCompartmentAreaInPercent(Data.CellCompartment.CompartmentType.Cytoplasm); } }
        public string CytoplasmCompactness { get { return Strategy.GetCompartmentCompactness(Data.CellCompartment.CompartmentType.Cytoplasm); } }
        /// <summary>
        /// Major axis, minor axis and axis ratio come from three separate Strategy calls. Reading
        /// all three therefore asks Strategy three times, rather than deriving the ratio here from
        /// the two axes.
        /// </summary>
        public string CytoplasmMajorAxis { get { return Strategy.GetCompartmentMajorAxis(Data.CellCompartment.CompartmentType.Cytoplasm); } }
        public string CytoplasmMinorAxis { get { return Strategy.GetCompartmentMinorAxis(Data.CellCompartment.CompartmentType.Cytoplasm); } }
        /// <summary>
        /// The ratio is whatever string Strategy returns for the cytoplasm. No division happens in
        /// this getter, so a zero minor axis is handled, if at all, inside Strategy.
        /// </summary>
        public string CytoplasmAxisRatio { get { return Strategy.GetCompartmentAxisRatio(Data.CellCompartment.CompartmentType.Cytoplasm); } }

        /// <summary>
        /// Cytoplasm minimums return to the per-component pattern, passing Cytoplasm and the index
        /// to GetComponentMinString. In this file the series runs from component 0 through 33,
        /// thirty-four properties in all.
        /// </summary>
        public string CytoplasmMinComponent0 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 0); } }
        public string CytoplasmMinComponent1 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 1); } }
        public string CytoplasmMinComponent2 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 2); } }
        public string CytoplasmMinComponent3 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 3); } }
        public string CytoplasmMinComponent4 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 4); } }
        public string CytoplasmMinComponent5 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 5); } }
        public string CytoplasmMinComponent6 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 6); } }
        public string CytoplasmMinComponent7 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 7); } }
        public string CytoplasmMinComponent8 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 8); } }
        /// <summary>
        /// The same suffix-equals-index rule holds as in the nucleus series. CytoplasmMinComponent9
        /// passes 9, and the next property switches to two-digit names starting at index 10.
        /// </summary>
        public string CytoplasmMinComponent9 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 9); } }
        public string CytoplasmMinComponent10 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 10); } }
        public string CytoplasmMinComponent11 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 11); } }
        public string CytoplasmMinComponent12 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 12); } }
        public string CytoplasmMinComponent13 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 13); } }
        public string CytoplasmMinComponent14 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 14); } }
        public string CytoplasmMinComponent15 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 15); } }
        public string CytoplasmMinComponent16 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 16); } }
        public string CytoplasmMinComponent17 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 17); } }
        public string CytoplasmMinComponent18 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 18); } }
        public string CytoplasmMinComponent19 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 19); } }
        public string CytoplasmMinComponent20 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 20); } }
        public string CytoplasmMinComponent21 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 21); } }
        public string CytoplasmMinComponent22 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 22); } }
        public string CytoplasmMinComponent23 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 23); } }
        public string CytoplasmMinComponent24 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 24); } }
        public string CytoplasmMinComponent25 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 25); } }
        public string CytoplasmMinComponent26 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 26); } }
        public string CytoplasmMinComponent27 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 27); } }
        public string CytoplasmMinComponent28 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 28); } }
        public string CytoplasmMinComponent29 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 29); } }
        public string CytoplasmMinComponent30 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 30); } }
        public string CytoplasmMinComponent31 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 31); } }
        public string CytoplasmMinComponent32 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 32); } }
        /// <summary>
        /// The highest cytoplasm minimum index in this file is 33. A property for a further
        /// component would follow this line with its own suffix and a matching literal index.
        /// </summary>
        public string CytoplasmMinComponent33 { get { return GetComponentMinString(Data.CellCompartment.CompartmentType.Cytoplasm, 33); } }
    }
}
