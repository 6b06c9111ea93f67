/*
 * Exposes per-component summary figures for the membrane compartment as read-only string
 * properties, one property per statistic and component index. Each property is an
 * expression-bodied getter that passes the constant CellCompartment.CompartmentType.Membrane and a
 * fixed integer index to GetComponentMeanString, GetComponentMaxString or
 * GetComponentStdDevString, and returns that helper's string unchanged. No fields or state are
 * held here, and nothing is cached, so every read calls the helper again. The getters do no
 * checking of their own, so what happens for an index the current data lacks is decided entirely
 * by the helpers. The properties here cover mean indices 10 through 49, max indices 0 through 49
 * and standard deviation indices 0 through 4.
 */
using Mango.Data;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        /// The number in the property name and the literal index passed on must stay equal. If a
        /// line is copied and only one of the two is changed, the property still compiles but shows
        /// another component's figure.
        /// </summary>
        public string MembraneMeanComponent10 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 10);

        /// <summary>
        /// The getters have no setter, so callers can only read these values and cannot write them
        /// back through this class.
        /// </summary>
        public string MembraneMeanComponent11 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 11);

        public string MembraneMeanComponent12 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 12);

        public string MembraneMeanComponent13 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 13);

        public string MembraneMeanComponent14 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 14);

        public string MembraneMeanComponent15 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 15);

        public string MembraneMeanComponent16 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 16);

        public string MembraneMeanComponent17 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 17);

        public string MembraneMeanComponent18 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 18);

        public string MembraneMeanComponent19 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 19);

        /// <summary>
        /// For example, reading MembraneMeanComponent20 is exactly a call to
        /// GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 20). The compartment
        /// argument is the same constant in every property here, so only the index and the helper
        /// vary from line to line.
        /// </summary>
        public string MembraneMeanComponent20 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 20);

        public string MembraneMeanComponent21 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 21);

        public string MembraneMeanComponent22 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 22);

        public string MembraneMeanComponent23 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 23);

        public string MembraneMeanComponent24 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 24);

        public string MembraneMeanComponent25 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 25);

        public string MembraneMeanComponent26 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 26);

        public string MembraneMeanComponent27 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 27);

        public string MembraneMeanComponent28 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 28);

        public string MembraneMeanComponent29 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 29);

        /// <summary>
        /// No loop, array or indexer produces these properties. Supporting another component index
        /// means writing one more property in this same pattern.
        /// </summary>
        public string MembraneMeanComponent30 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 30);

        public string MembraneMeanComponent31 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 31);

        public string MembraneMeanComponent32 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 32);

        public string MembraneMeanComponent33 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 33);

        public string MembraneMeanComponent34 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 34);

        public string MembraneMeanComponent35 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 35);

        public string MembraneMeanComponent36 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 36);

        public string MembraneMeanComponent37 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 37);

        public string MembraneMeanComponent38 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 38);

        public string MembraneMeanComponent39 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 39);

        public string MembraneMeanComponent40 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 40);

        public string MembraneMeanComponent41 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 41);

        public string MembraneMeanComponent42 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 42);

        public string MembraneMeanComponent43 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 43);

        public string MembraneMeanComponent44 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 44);

        public string MembraneMeanComponent45 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 45);

        public string MembraneMeanComponent46 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 46);

        public string MembraneMeanComponent47 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 47);

        public string MembraneMeanComponent48 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 48);

        /// <summary>
        /// Index 49 is the highest mean index in this file. Component 50 has no property here, so a
        /// caller wanting it must call the helper directly.
        /// </summary>
        public string MembraneMeanComponent49 => GetComponentMeanString(CellCompartment.CompartmentType.Membrane, 49);

        /// <summary>
        /// The max series starts at index 0 and follows the same pattern, but calls
        /// GetComponentMaxString instead. A mean getter and a max getter for the same index pass
        /// identical arguments and differ only in which helper they call.
        /// </summary>
        public string MembraneMaxComponent0 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 0);

        public string MembraneMaxComponent1 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 1);

        public string MembraneMaxComponent2 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 2);

        public string MembraneMaxComponent3 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 3);

        public string MembraneMaxComponent4 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 4);

        public string MembraneMaxComponent5 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 5);

        public string MembraneMaxComponent6 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 6);

        public string MembraneMaxComponent7 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 7);

        public string MembraneMaxComponent8 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 8);

        public string MembraneMaxComponent9 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 9);

        /// <summary>
        /// From index 10 onward, every max property here has a mean property with the same index.
        /// For example, MembraneMaxComponent10 and MembraneMeanComponent10 both pass Membrane and
        /// 10.
        /// </summary>
        public string MembraneMaxComponent10 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 10);

        public string MembraneMaxComponent11 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 11);

        public string MembraneMaxComponent12 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 12);

        public string MembraneMaxComponent13 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 13);

        public string MembraneMaxComponent14 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 14);

        public string MembraneMaxComponent15 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 15);

        public string MembraneMaxComponent16 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 16);

        public string MembraneMaxComponent17 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 17);

        public string MembraneMaxComponent18 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 18);

        public string MembraneMaxComponent19 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 19);

        public string MembraneMaxComponent20 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 20);

        public string MembraneMaxComponent21 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 21);

        public string MembraneMaxComponent22 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 22);

        public string MembraneMaxComponent23 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 23);

        /// <summary>
        /// The getters take no parameters, so each component number is fixed when the code is
        /// compiled. Code that needs a run-time index has to call the helpers with that index
        /// rather than use these properties.
        /// </summary>
        public string MembraneMaxComponent24 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 24);

        public string MembraneMaxComponent25 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 25);

        public string MembraneMaxComponent26 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 26);

        public string MembraneMaxComponent27 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 27);

        public string MembraneMaxComponent28 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 28);

        public string MembraneMaxComponent29 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 29);

        public string MembraneMaxComponent30 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 30);

        public string MembraneMaxComponent31 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 31);

        public string MembraneMaxComponent32 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 32);

        public string MembraneMaxComponent33 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 33);

        public string MembraneMaxComponent34 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 34);

        public string MembraneMaxComponent35 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 35);

        public string MembraneMaxComponent36 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 36);

        public string MembraneMaxComponent37 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 37);

        public string MembraneMaxComponent38 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 38);

        public string MembraneMaxComponent39 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 39);

        public string MembraneMaxComponent40 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 40);

        public string MembraneMaxComponent41 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 41);

        public string MembraneMaxComponent42 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 42);

        public string MembraneMaxComponent43 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 43);

        public string MembraneMaxComponent44 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 44);

        public string MembraneMaxComponent45 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 45);

        public string MembraneMaxComponent46 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 46);

        public string MembraneMaxComponent47 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 47);

        public string MembraneMaxComponent48 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 48);

        /// <summary>
        /// MembraneMaxComponent49 closes the max series, giving 50 max properties for indices 0 to
        /// 49. Each passes an index equal to its name suffix.
        /// </summary>
        public string MembraneMaxComponent49 => GetComponentMaxString(CellCompartment.CompartmentType.Membrane, 49);

        /// <summary>
        /// The standard deviation series calls GetComponentStdDevString with the same Membrane
        /// constant. Here it covers indices 0 to 4, five properties in all.
        /// </summary>
        public string MembraneStdDevComponent0 => GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 0);

        public string MembraneStdDevComponent1 => GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 1);

        public string MembraneStdDevComponent2 => GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 2);

        public string MembraneStdDevComponent3 => GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 3);

        /// <summary>
        /// MembraneStdDevComponent4 is the last property in this part of the class. Any further
        /// standard deviation index added here must keep the rule that the name suffix equals the
        /// index passed.
        /// </summary>
        public string MembraneStdDevComponent4 => GetComponentStdDevString(CellCompartment.CompartmentType.Membrane, 4);
    }
}
