/*
 * Exposes per-component cytoplasm statistics as read-only string properties, one per statistic and
 * component index, for a table view built on BaseTableContents. Each property is an
 * expression-bodied getter that forwards the fixed compartment
 * CellCompartment.CompartmentType.Cytoplasm and a fixed integer index to one of three helpers:
 * GetComponentMaxString, GetComponentStdDevString or GetComponentTotalString. The properties hold
 * no state and cache nothing, so every read calls its helper again and reflects whatever data the
 * helper sees at that moment. No call order is required between them, and any property can be read
 * on its own.
 */
using Mango.Data;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        
        
        /// <summary>
        /// First of the maximum-value properties in this file, which cover indices 28 through 49,
        /// twenty-two in all. The digits at the end of each name and the literal passed as the
        /// second argument are kept equal by hand. The compiler does not check them, so a mismatch
        /// would quietly show one component's value under another component's name.
        /// </summary>
        public string CytoplasmMaxComponent28 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 28);
        
        /// <summary>
        /// Reading CytoplasmMaxComponent29 evaluates GetComponentMaxString(Cytoplasm, 29) and
        /// returns that string unchanged. The property adds no formatting, rounding or fallback of
        /// its own, so how an absent or empty value is rendered is decided entirely by the helper.
        /// </summary>
        public string CytoplasmMaxComponent29 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 29);
        
        public string CytoplasmMaxComponent30 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 30);
        
        public string CytoplasmMaxComponent31 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 31);
        
        public string CytoplasmMaxComponent32 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 32);
        
        public string CytoplasmMaxComponent33 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 33);
        
        public string CytoplasmMaxComponent34 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 34);
        
        public string CytoplasmMaxComponent35 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 35);
        
        public string CytoplasmMaxComponent36 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 36);
        
        public string CytoplasmMaxComponent37 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 37);
        
        /// <summary>
        /// Each getter is an expression body with no backing field. A table that reads all of these
        /// columns for a row therefore makes one helper call per column on every read, and nothing
        /// here stores a result between reads.
        /// </summary>
        public string CytoplasmMaxComponent38 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 38);
        
        public string CytoplasmMaxComponent39 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 39);
        
        public string CytoplasmMaxComponent40 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 40);
        
        public string CytoplasmMaxComponent41 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 41);
        
        public string CytoplasmMaxComponent42 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 42);
        
        public string CytoplasmMaxComponent43 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 43);
        
        public string CytoplasmMaxComponent44 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 44);
        
        public string CytoplasmMaxComponent45 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 45);
        
        public string CytoplasmMaxComponent46 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 46);
        
        public string CytoplasmMaxComponent47 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 47);
        
        public string CytoplasmMaxComponent48 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 48);
        
        /// <summary>
        /// Last maximum-value property here. Index 49 is also the highest index used by any
        /// property in this file.
        /// </summary>
        public string CytoplasmMaxComponent49 => this.GetComponentMaxString(CellCompartment.CompartmentType.Cytoplasm, 49);
        
        /// <summary>
        /// Standard-deviation properties start here and run over every index from 0 to 49, fifty
        /// properties in all. This is a wider span than the maximum group above, which begins only
        /// at 28. Each property passes the same Cytoplasm compartment with its own index to
        /// GetComponentStdDevString.
        /// </summary>
        public string CytoplasmStdDevComponent0 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 0);
        
        /// <summary>
        /// Adding a component means adding a property whose name suffix and argument both carry the
        /// new index. Deleting or renaming one changes the public member set, so any code that
        /// refers to these properties by name must be updated with it.
        /// </summary>
        public string CytoplasmStdDevComponent1 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 1);
        
        public string CytoplasmStdDevComponent2 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 2);
        
        public string CytoplasmStdDevComponent3 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 3);
        
        public string CytoplasmStdDevComponent4 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 4);
        
        public string CytoplasmStdDevComponent5 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 5);
        
        public string CytoplasmStdDevComponent6 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 6);
        
        public string CytoplasmStdDevComponent7 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 7);
        
        public string CytoplasmStdDevComponent8 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 8);
        
        public string CytoplasmStdDevComponent9 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 9);
        
        public string CytoplasmStdDevComponent10 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 10);
        
        public string CytoplasmStdDevComponent11 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 11);
        
        public string CytoplasmStdDevComponent12 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 12);
        
        public string CytoplasmStdDevComponent13 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 13);
        
        public string CytoplasmStdDevComponent14 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 14);
        
        public string CytoplasmStdDevComponent15 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 15);
        
        public string CytoplasmStdDevComponent16 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 16);
        
        public string CytoplasmStdDevComponent17 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 17);
        
        public string CytoplasmStdDevComponent18 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 18);
        
        public string CytoplasmStdDevComponent19 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 19);
        
        public string CytoplasmStdDevComponent20 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 20);
        
        public string CytoplasmStdDevComponent21 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 21);
        
        public string CytoplasmStdDevComponent22 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 22);
        
        /// <summary>
        /// Example trace: reading CytoplasmStdDevComponent23 calls GetComponentStdDevString with
        /// CellCompartment.CompartmentType.Cytoplasm and 23. The property's value is exactly the
        /// string that call returns, computed fresh on that read.
        /// </summary>
        public string CytoplasmStdDevComponent23 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 23);
        
        public string CytoplasmStdDevComponent24 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 24);
        
        public string CytoplasmStdDevComponent25 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 25);
        
        public string CytoplasmStdDevComponent26 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 26);
        
        public string CytoplasmStdDevComponent27 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 27);
        
        public string CytoplasmStdDevComponent28 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 28);
        
        public string CytoplasmStdDevComponent29 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 29);
        
        public string CytoplasmStdDevComponent30 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 30);
        
        public string CytoplasmStdDevComponent31 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 31);
        
        public string CytoplasmStdDevComponent32 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 32);
        
        public string CytoplasmStdDevComponent33 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 33);
        
        public string CytoplasmStdDevComponent34 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 34);
        
        public string CytoplasmStdDevComponent35 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 35);
        
        public string CytoplasmStdDevComponent36 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 36);
        
        public string CytoplasmStdDevComponent37 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 37);
        
        public string CytoplasmStdDevComponent38 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 38);
        
        public string CytoplasmStdDevComponent39 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 39);
        
        public string CytoplasmStdDevComponent40 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 40);
        
        public string CytoplasmStdDevComponent41 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 41);
        
        public string CytoplasmStdDevComponent42 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 42);
        
        public string CytoplasmStdDevComponent43 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 43);
        
        public string CytoplasmStdDevComponent44 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 44);
        
        public string CytoplasmStdDevComponent45 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 45);
        
        public string CytoplasmStdDevComponent46 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 46);
        
        public string CytoplasmStdDevComponent47 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 47);
        
        public string CytoplasmStdDevComponent48 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 48);
        
        /// <summary>
        /// Closes the standard-deviation group at index 49, matching the upper end of the maximum
        /// group. For indices 28 to 49, this file therefore supplies both a maximum and a
        /// standard-deviation property.
        /// </summary>
        public string CytoplasmStdDevComponent49 => this.GetComponentStdDevString(CellCompartment.CompartmentType.Cytoplasm, 49);
        
        /// <summary>
        /// Total-value properties begin here and cover indices 0 through 20, twenty-one properties
        /// in all. Each one forwards to GetComponentTotalString with the Cytoplasm compartment and
        /// its own index.
        /// </summary>
        public string CytoplasmTotalComponent0 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 0);
        
        public string CytoplasmTotalComponent1 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 1);
        
        public string CytoplasmTotalComponent2 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 2);
        
        public string CytoplasmTotalComponent3 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 3);
        
        public string CytoplasmTotalComponent4 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 4);
        
        public string CytoplasmTotalComponent5 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 5);
        
        public string CytoplasmTotalComponent6 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 6);
        
        public string CytoplasmTotalComponent7 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 7);
        
        public string CytoplasmTotalComponent8 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 8);
        
        public string CytoplasmTotalComponent9 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 9);
        
        /// <summary>
        /// The same statistic for a different compartment follows this pattern by changing only the
        /// CompartmentType member, with the property name changed to match. The helper and the
        /// index stay the same, since the helper receives the compartment as an argument rather
        /// than fixing it.
        /// </summary>
        public string CytoplasmTotalComponent10 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 10);
        
        public string CytoplasmTotalComponent11 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 11);
        
        public string CytoplasmTotalComponent12 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 12);
        
        public string CytoplasmTotalComponent13 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 13);
        
        public string CytoplasmTotalComponent14 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 14);
        
        public string CytoplasmTotalComponent15 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 15);
        
        public string CytoplasmTotalComponent16 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 16);
        
        public string CytoplasmTotalComponent17 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 17);
        
        public string CytoplasmTotalComponent18 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 18);
        
        public string CytoplasmTotalComponent19 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 19);
        
        /// <summary>
        /// Last property in this file, ending the total group at index 20. In this file, indices 0
        /// to 20 have standard-deviation and total properties, and indices 21 to 27 have a
        /// standard-deviation property only. Indices 28 to 49 have maximum and standard-deviation
        /// properties but no total.
        /// </summary>
        public string CytoplasmTotalComponent20 => this.GetComponentTotalString(CellCompartment.CompartmentType.Cytoplasm, 20);
    }
}
