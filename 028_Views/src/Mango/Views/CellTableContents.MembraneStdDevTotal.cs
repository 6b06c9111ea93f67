/*
 * Exposes membrane component values as read-only string properties, giving each component index
 * its own fixed property name. Every getter passes CellCompartment.CompartmentType.Membrane and
 * the index written in its own name to one of two helpers, GetComponentStdDevString or
 * GetComponentTotalString, and returns that helper's string as is. No state is held here: nothing
 * is cached, so each read calls the helper again and shows whatever that helper produces at that
 * moment. The std-dev group covers indices 5 to 49 (45 properties) and the total group covers 0 to
 * 49 (50 properties), and no getter depends on the order in which the others are read.
 */
using Mango.Data;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {        

        /// <summary>
        /// The number at the end of each property name and the integer literal passed to the helper
        /// must stay equal. For example, MembraneStdDevComponent5 passes 5. Renaming a property or
        /// editing its literal on its own would make it report a different component than its name
        /// says, and nothing in these getters would notice.
        /// </summary>
        public string MembraneStdDevComponent5 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 5); } }
        public string MembraneStdDevComponent6 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 6); } }
        public string MembraneStdDevComponent7 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 7); } }
        public string MembraneStdDevComponent8 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 8); } }
        /// <summary>
        /// These getters do no range or null checking of their own. Whatever the helper does for an
        /// index that has no data behind it, whether it returns a string or throws, reaches the
        /// caller directly through the property read.
        /// </summary>
        public string MembraneStdDevComponent9 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 9); } }
        public string MembraneStdDevComponent10 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 10); } }
        public string MembraneStdDevComponent11 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 11); } }
        public string MembraneStdDevComponent12 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 12); } }
        public string MembraneStdDevComponent13 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 13); } }
        public string MembraneStdDevComponent14 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 14); } }
        /// <summary>
        /// Each property has only a getter, so callers can read these values but can never assign
        /// them. Any change to the underlying numbers has to happen in the data the helper reads,
        /// not through this property.
        /// </summary>
        public string MembraneStdDevComponent15 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 15); } }
        public string MembraneStdDevComponent16 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 16); } }
        public string MembraneStdDevComponent17 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 17); } }
        public string MembraneStdDevComponent18 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 18); } }
        public string MembraneStdDevComponent19 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 19); } }
        /// <summary>
        /// The compartment argument is hard-coded to Membrane in every getter of this group. A
        /// property for another compartment therefore cannot be made by changing only the index;
        /// the CompartmentType argument has to change as well.
        /// </summary>
        public string MembraneStdDevComponent20 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 20); } }
        public string MembraneStdDevComponent21 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 21); } }
        public string MembraneStdDevComponent22 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 22); } }
        public string MembraneStdDevComponent23 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 23); } }
        public string MembraneStdDevComponent24 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 24); } }
        /// <summary>
        /// Because no value is stored, reading the same property twice can return different strings
        /// if the helper's data changed between the reads. Callers that need a stable snapshot have
        /// to keep the returned string themselves.
        /// </summary>
        public string MembraneStdDevComponent25 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 25); } }
        public string MembraneStdDevComponent26 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 26); } }
        public string MembraneStdDevComponent27 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 27); } }
        public string MembraneStdDevComponent28 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 28); } }
        public string MembraneStdDevComponent29 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 29); } }
        /// <summary>
        /// Every entry follows the same one-line pattern, so a wrong literal is easy to miss. In
        /// this line, name suffix 30 must match argument 30, and the same holds on every line of
        /// this file.
        /// </summary>
        public string MembraneStdDevComponent30 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 30); } }
        public string MembraneStdDevComponent31 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 31); } }
        public string MembraneStdDevComponent32 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 32); } }
        public string MembraneStdDevComponent33 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 33); } }
        public string MembraneStdDevComponent34 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 34); } }
        public string MembraneStdDevComponent35 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 35); } }
        public string MembraneStdDevComponent36 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 36); } }
        /// <summary>
        /// Indices advance by exactly one per line with no gaps from 5 to 49. A missing or repeated
        /// number would leave one component with no property, or give two properties the same
        /// value.
        /// </summary>
        public string MembraneStdDevComponent37 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 37); } }
        public string MembraneStdDevComponent38 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 38); } }
        public string MembraneStdDevComponent39 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 39); } }
        public string MembraneStdDevComponent40 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 40); } }
        public string MembraneStdDevComponent41 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 41); } }
        public string MembraneStdDevComponent42 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 42); } }
        public string MembraneStdDevComponent43 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 43); } }
        public string MembraneStdDevComponent44 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 44); } }
        /// <summary>
        /// Extending the range means adding another property by hand with the next literal. For
        /// example, MembraneStdDevComponent50 would pass 50; nothing in this file generates these
        /// entries.
        /// </summary>
        public string MembraneStdDevComponent45 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 45); } }
        public string MembraneStdDevComponent46 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 46); } }
        public string MembraneStdDevComponent47 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 47); } }
        public string MembraneStdDevComponent48 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 48); } }
        /// <summary>
        /// This is the last std-dev entry, at index 49, the same upper end as the total group. So
        /// from index 5 upward, every std-dev property here has a total property with the same
        /// number.
        /// </summary>
        public string MembraneStdDevComponent49 { get { return GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 49); } }

        /// <summary>
        /// The total group starts at index 0, unlike the std-dev group, which starts at 5. Indices
        /// 0 through 4 therefore have a total property in this file but no std-dev property.
        /// </summary>
        public string MembraneTotalComponent0 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 0); } }
        public string MembraneTotalComponent1 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 1); } }
        public string MembraneTotalComponent2 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 2); } }
        public string MembraneTotalComponent3 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 3); } }
        /// <summary>
        /// Index 4 is the last total property in this file without a std-dev counterpart of the
        /// same number.
        /// </summary>
        public string MembraneTotalComponent4 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 4); } }
        /// <summary>
        /// From here on, totals and std-dev values pair up by number. For example,
        /// MembraneTotalComponent5 and MembraneStdDevComponent5 both pass Membrane and 5, but they
        /// go to different helpers, so they can return different strings for the same component.
        /// </summary>
        public string MembraneTotalComponent5 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 5); } }
        public string MembraneTotalComponent6 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 6); } }
        public string MembraneTotalComponent7 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 7); } }
        public string MembraneTotalComponent8 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 8); } }
        public string MembraneTotalComponent9 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 9); } }
        public string MembraneTotalComponent10 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 10); } }
        public string MembraneTotalComponent11 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 11); } }
        public string MembraneTotalComponent12 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 12); } }
        public string MembraneTotalComponent13 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 13); } }
        public string MembraneTotalComponent14 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 14); } }
        /// <summary>
        /// As in the std-dev group, the suffix in the name and the literal argument must agree.
        /// Here both are 15, and a mismatch would silently show another component's total.
        /// </summary>
        public string MembraneTotalComponent15 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 15); } }
        public string MembraneTotalComponent16 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 16); } }
        public string MembraneTotalComponent17 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 17); } }
        public string MembraneTotalComponent18 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 18); } }
        public string MembraneTotalComponent19 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 19); } }
        public string MembraneTotalComponent20 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 20); } }
        public string MembraneTotalComponent21 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 21); } }
        public string MembraneTotalComponent22 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 22); } }
        public string MembraneTotalComponent23 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 23); } }
        public string MembraneTotalComponent24 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 24); } }
        /// <summary>
        /// Each total getter calls GetComponentTotalString afresh on every read. A caller that
        /// reads many of these properties in a row makes one helper call per property.
        /// </summary>
        public string MembraneTotalComponent25 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 25); } }
        public string MembraneTotalComponent26 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 26); } }
        public string MembraneTotalComponent27 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 27); } }
        public string MembraneTotalComponent28 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 28); } }
        public string MembraneTotalComponent29 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 29); } }
        public string MembraneTotalComponent30 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 30); } }
        public string MembraneTotalComponent31 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 31); } }
        public string MembraneTotalComponent32 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 32); } }
        public string MembraneTotalComponent33 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 33); } }
        public string MembraneTotalComponent34 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 34); } }
        /// <summary>
        /// These getters add no formatting of their own. Any choice of digits, units or empty
        /// output for this index is made by GetComponentTotalString, and the property returns that
        /// choice unchanged.
        /// </summary>
        public string MembraneTotalComponent35 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 35); } }
        public string MembraneTotalComponent36 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 36); } }
        public string MembraneTotalComponent37 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 37); } }
        public string MembraneTotalComponent38 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 38); } }
        public string MembraneTotalComponent39 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 39); } }
        public string MembraneTotalComponent40 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 40); } }
        public string MembraneTotalComponent41 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 41); } }
        public string MembraneTotalComponent42 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 42); } }
        public string MembraneTotalComponent43 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 43); } }
        public string MembraneTotalComponent44 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 44); } }
        public string MembraneTotalComponent45 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 45); } }
        public string MembraneTotalComponent46 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 46); } }
        public string MembraneTotalComponent47 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 47); } }
        public string MembraneTotalComponent48 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 48); } }
        /// <summary>
        /// This is the last total entry, at index 49. It closes the group at the same index as the
        /// last std-dev entry, so both groups end together. A new component index needs a matching
        /// pair of properties added after these lines, one per group.
        /// </summary>
        public string MembraneTotalComponent49 { get { return GetComponentTotalString(CellCompartment.CompartmentType.Membrane, 49); } }


    }
}
