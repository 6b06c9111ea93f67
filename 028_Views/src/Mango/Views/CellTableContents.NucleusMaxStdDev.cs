/*
 * Exposes nucleus statistics for a cell table row as read-only string properties, one for each
 * component index. Each getter does no work of its own. It passes the Nucleus compartment and a
 * fixed zero-based index to GetComponentMaxString or GetComponentStdDevString, both defined
 * elsewhere in the class, and returns that string unchanged. The maximum set covers indices 0 to
 * 49 and the standard deviation set covers 0 to 44. Nothing is cached or stored, so every read
 * calls the helper again and these properties need no particular order of calls.
 */
using Mango.Data;
using System.Windows.Forms;

namespace Mango.Views {
    internal abstract partial class CellTableContents : BaseTableContents {

        #region Public Accessors



        /// <summary>
        /// The number at the end of the property name must equal the integer literal passed on its
        /// return line, because the name is the only link between this accessor and its component
        /// index; here the suffix 0 passes index 0.
        /// </summary>
        public string NucleusMaxComponent0 {
            get {
                // No field backs this property, so each get calls GetComponentMaxString again and
                // returns what it gives at the moment of the read, not a value taken when the
                // object was built.
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 0);
            }
        }
        /// <summary>
        /// Indices are zero-based, so NucleusMaxComponent1 reads the second component, not the
        /// first; a caller counting components from one must subtract one to pick the right
        /// property.
        /// </summary>
        public string NucleusMaxComponent1 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 1);
            }
        }
        /// <summary>
        /// Every accessor in this region passes the Nucleus compartment, so a maximum for another
        /// compartment cannot come from these properties; only the index literal changes from one
        /// getter to the next.
        /// </summary>
        public string NucleusMaxComponent2 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 2);
            }
        }
        public string NucleusMaxComponent3 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 3);
            }
        }
        /// <summary>
        /// When a getter is copied to add or alter an entry, both the name suffix and the literal
        /// must be edited together; a copied 4 left under a new name would silently read component
        /// 4.
        /// </summary>
        public string NucleusMaxComponent4 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 4);
            }
        }
        public string NucleusMaxComponent5 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 5);
            }
        }
        public string NucleusMaxComponent6 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 6);
            }
        }
        public string NucleusMaxComponent7 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 7);
            }
        }
        public string NucleusMaxComponent8 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 8);
            }
        }
        /// <summary>
        /// Worked example: NucleusMaxComponent9 passes 9, the tenth component counting from 0, so a
        /// table with ten nucleus components has its last maximum here.
        /// </summary>
        public string NucleusMaxComponent9 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 9);
            }
        }
        /// <summary>
        /// Two-digit suffixes follow the same rule: the digits after Component are the literal
        /// index, so NucleusMaxComponent10 passes 10 and reads the eleventh component.
        /// </summary>
        public string NucleusMaxComponent10 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 10);
            }
        }
        public string NucleusMaxComponent11 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 11);
            }
        }
        public string NucleusMaxComponent12 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 12);
            }
        }
        public string NucleusMaxComponent13 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 13);
            }
        }
        public string NucleusMaxComponent14 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 14);
            }
        }
        public string NucleusMaxComponent15 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 15);
            }
        }
        public string NucleusMaxComponent16 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 16);
            }
        }
        public string NucleusMaxComponent17 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 17);
            }
        }
        public string NucleusMaxComponent18 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 18);
            }
        }
        public string NucleusMaxComponent19 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 19);
            }
        }
        /// <summary>
        /// Index 20 is the twenty-first component; the mapping stays linear across the whole
        /// region, with no offset or gap between consecutive maximum accessors from 0 through 49.
        /// </summary>
        public string NucleusMaxComponent20 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 20);
            }
        }
        public string NucleusMaxComponent21 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 21);
            }
        }
        public string NucleusMaxComponent22 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 22);
            }
        }
        public string NucleusMaxComponent23 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 23);
            }
        }
        public string NucleusMaxComponent24 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 24);
            }
        }
        public string NucleusMaxComponent25 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 25);
            }
        }
        public string NucleusMaxComponent26 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 26);
            }
        }
        public string NucleusMaxComponent27 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 27);
            }
        }
        public string NucleusMaxComponent28 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 28);
            }
        }
        public string NucleusMaxComponent29 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 29);
            }
        }
        /// <summary>
        /// Each getter is independent of the others, so reading NucleusMaxComponent30 neither needs
        /// nor triggers a read of any lower index; each call reaches the helper with only its own
        /// literal.
        /// </summary>
        public string NucleusMaxComponent30 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 30);
            }
        }
        public string NucleusMaxComponent31 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 31);
            }
        }
        public string NucleusMaxComponent32 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 32);
            }
        }
        public string NucleusMaxComponent33 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 33);
            }
        }
        public string NucleusMaxComponent34 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 34);
            }
        }
        public string NucleusMaxComponent35 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 35);
            }
        }
        public string NucleusMaxComponent36 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 36);
            }
        }
        public string NucleusMaxComponent37 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 37);
            }
        }
        public string NucleusMaxComponent38 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 38);
            }
        }
        public string NucleusMaxComponent39 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 39);
            }
        }
        /// <summary>
        /// Index 40 lies beyond the top of the standard deviation set, which ends at 44, yet below
        /// the top of the maximum set, so maximum accessors exist for some indices that standard
        /// deviation accessors do not cover.
        /// </summary>
        public string NucleusMaxComponent40 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 40);
            }
        }
        public string NucleusMaxComponent41 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 41);
            }
        }
        public string NucleusMaxComponent42 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 42);
            }
        }
        public string NucleusMaxComponent43 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 43);
            }
        }
        public string NucleusMaxComponent44 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 44);
            }
        }
        public string NucleusMaxComponent45 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 45);
            }
        }
        public string NucleusMaxComponent46 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 46);
            }
        }
        /// <summary>
        /// The value returned is the helper's string as is; this accessor adds no formatting,
        /// rounding or null handling of its own, so any such rule lives in GetComponentMaxString.
        /// </summary>
        public string NucleusMaxComponent47 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 47);
            }
        }
        public string NucleusMaxComponent48 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 48);
            }
        }
        /// <summary>
        /// Last maximum accessor: passing 49 makes the maximum set fifty properties, indices 0
        /// through 49; reading component 50 or above needs a new property here with literal 50 and
        /// a matching name.
        /// </summary>
        public string NucleusMaxComponent49 {
            get {
                return GetComponentMaxString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 49);
            }
        }



        /// <summary>
        /// Standard deviation accessors begin here and mirror the maximum ones: for any index N in
        /// 0 to 44, NucleusStdDevComponentN and NucleusMaxComponentN pass the same compartment and
        /// N, differing only in the helper called.
        /// </summary>
        public string NucleusStdDevComponent0 {
            get {
                // Only the helper differs from NucleusMaxComponent0: GetComponentStdDevString
                // receives the same Nucleus compartment and index 0, so both statistics for the
                // first component come from the same arguments.
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 0);
            }
        }


        public string NucleusStdDevComponent1 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 1);
            }
        }


        public string NucleusStdDevComponent2 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 2);
            }
        }


        /// <summary>
        /// Index 3 reads the fourth component's standard deviation; as with the maximums, the
        /// suffix and the literal must match or the column shows another component's value.
        /// </summary>
        public string NucleusStdDevComponent3 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 3);
            }
        }


        public string NucleusStdDevComponent4 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 4);
            }
        }


        public string NucleusStdDevComponent5 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 5);
            }
        }


        public string NucleusStdDevComponent6 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 6);
            }
        }


        public string NucleusStdDevComponent7 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 7);
            }
        }


        public string NucleusStdDevComponent8 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 8);
            }
        }


        /// <summary>
        /// NucleusStdDevComponent9 passes 9 and pairs with NucleusMaxComponent9; renumbering one of
        /// the pair without the other would put the two statistics for a component under different
        /// indices.
        /// </summary>
        public string NucleusStdDevComponent9 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 9);
            }
        }


        public string NucleusStdDevComponent10 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 10);
            }
        }


        public string NucleusStdDevComponent11 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 11);
            }
        }


        public string NucleusStdDevComponent12 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 12);
            }
        }


        public string NucleusStdDevComponent13 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 13);
            }
        }


        /// <summary>
        /// Like every getter in this file, this one keeps no state, so repeated reads may return
        /// different strings if whatever GetComponentStdDevString reads changes between calls.
        /// </summary>
        public string NucleusStdDevComponent14 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 14);
            }
        }


        public string NucleusStdDevComponent15 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 15);
            }
        }


        public string NucleusStdDevComponent16 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 16);
            }
        }


        public string NucleusStdDevComponent17 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 17);
            }
        }


        public string NucleusStdDevComponent18 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 18);
            }
        }


        public string NucleusStdDevComponent19 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 19);
            }
        }


        /// <summary>
        /// Index 20 again maps directly to the twenty-first component; the standard deviation
        /// region uses the same zero-based, gap-free numbering as the maximum region.
        /// </summary>
        public string NucleusStdDevComponent20 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 20);
            }
        }


        public string NucleusStdDevComponent21 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 21);
            }
        }


        public string NucleusStdDevComponent22 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 22);
            }
        }


        public string NucleusStdDevComponent23 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 23);
            }
        }


        public string NucleusStdDevComponent24 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 24);
            }
        }


        public string NucleusStdDevComponent25 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 25);
            }
        }


        public string NucleusStdDevComponent26 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 26);
            }
        }


        public string NucleusStdDevComponent27 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 27);
            }
        }


        public string NucleusStdDevComponent28 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 28);
            }
        }


        public string NucleusStdDevComponent29 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 29);
            }
        }


        /// <summary>
        /// Index 30 here pairs with NucleusMaxComponent30; the two regions line up one to one only
        /// up to index 44, where this set ends.
        /// </summary>
        public string NucleusStdDevComponent30 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 30);
            }
        }


        public string NucleusStdDevComponent31 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 31);
            }
        }


        public string NucleusStdDevComponent32 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 32);
            }
        }


        public string NucleusStdDevComponent33 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 33);
            }
        }


        public string NucleusStdDevComponent34 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 34);
            }
        }


        public string NucleusStdDevComponent35 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 35);
            }
        }


        public string NucleusStdDevComponent36 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 36);
            }
        }


        /// <summary>
        /// NucleusStdDevComponent37 passes 37; the order of declaration has no effect on behaviour,
        /// since each property reaches its component only through its own literal.
        /// </summary>
        public string NucleusStdDevComponent37 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 37);
            }
        }


        public string NucleusStdDevComponent38 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 38);
            }
        }


        public string NucleusStdDevComponent39 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 39);
            }
        }


        public string NucleusStdDevComponent40 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 40);
            }
        }


        public string NucleusStdDevComponent41 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 41);
            }
        }


        public string NucleusStdDevComponent42 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 42);
            }
        }


        /// <summary>
        /// Index 43 is the second-to-last standard deviation accessor; the set stays contiguous, so
        /// each index from 0 to 44 has exactly one property.
        /// </summary>
        public string NucleusStdDevComponent43 {
            get {
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 43);
            }
        }


        /// <summary>
        /// Last standard deviation accessor: passing 44 makes this set forty-five properties,
        /// indices 0 through 44. Indices 45 to 49 have maximum accessors above but no standard
        /// deviation accessor in this file, so adding one means a new getter here with the matching
        /// suffix and literal.
        /// </summary>
        public string NucleusStdDevComponent44 {
            get {
                // Passes index 44 with the Nucleus compartment, as NucleusMaxComponent44 does, so
                // both statistics for the forty-fifth component use the same arguments.
                return GetComponentStdDevString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 44);
            }
        }

        #endregion
    }
}
