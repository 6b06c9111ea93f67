/*
 * Exposes statistics for a cell's cytoplasm as read-only string properties, one for each pair of
 * statistic and component index. Each property passes CompartmentType.Cytoplasm and a fixed
 * integer index to one of three helpers: GetComponentMinString, GetComponentMeanString or
 * GetComponentMaxString. The Min group here covers indices 34 to 49, the Mean group 0 to 49, and
 * the Max group 0 to 27. Nothing is stored, so every read calls the helper again and returns
 * whatever it produces at that moment. Because the properties take no arguments, a caller that
 * knows only a member name can get a value without supplying the compartment or the index.
 */
using Mango.Data;
using static Mango.Data.CellCompartment;

namespace Mango.Views
{
	abstract partial class CellTableContents : BaseTableContents
	{
		/// <summary>
		/// Each of these is a get-only, expression-bodied property, so no backing field exists and
		/// GetComponentMinString runs on every access. The number at the end of the name is the
		/// literal passed as the index argument, as in CytoplasmMinComponent34, which passes 34.
		/// Nothing ties the two together, so a renamed or copied line can silently show the wrong
		/// component.
		/// </summary>
		public string CytoplasmMinComponent34 => GetComponentMinString( CompartmentType.Cytoplasm, 34 );
		/// <summary>
		/// Only the index changes from one Min property to the next, rising by one per line.
		/// Compartment and helper stay the same, so one mistyped literal gives a property whose
		/// name and value disagree.
		/// </summary>
		public string CytoplasmMinComponent35 => GetComponentMinString( CompartmentType.Cytoplasm, 35 );
		public string CytoplasmMinComponent36 => GetComponentMinString( CompartmentType.Cytoplasm, 36 );
		public string CytoplasmMinComponent37 => GetComponentMinString( CompartmentType.Cytoplasm, 37 );
		public string CytoplasmMinComponent38 => GetComponentMinString( CompartmentType.Cytoplasm, 38 );
		public string CytoplasmMinComponent39 => GetComponentMinString( CompartmentType.Cytoplasm, 39 );
		public string CytoplasmMinComponent40 => GetComponentMinString( CompartmentType.Cytoplasm, 40 );
		public string CytoplasmMinComponent41 => GetComponentMinString( CompartmentType.Cytoplasm, 41 );
		public string CytoplasmMinComponent42 => GetComponentMinString( CompartmentType.Cytoplasm, 42 );
		public string CytoplasmMinComponent43 => GetComponentMinString( CompartmentType.Cytoplasm, 43 );
		public string CytoplasmMinComponent44 => GetComponentMinString( CompartmentType.Cytoplasm, 44 );
		public string CytoplasmMinComponent45 => GetComponentMinString( CompartmentType.Cytoplasm, 45 );
		public string CytoplasmMinComponent46 => GetComponentMinString( CompartmentType.Cytoplasm, 46 );
		public string CytoplasmMinComponent47 => GetComponentMinString( CompartmentType.Cytoplasm, 47 );
		public string CytoplasmMinComponent48 => GetComponentMinString( CompartmentType.Cytoplasm, 48 );
		/// <summary>
		/// Index 49 is the highest index in the Min group and also the highest in the Mean group.
		/// The Max group stops earlier, at 27.
		/// </summary>
		public string CytoplasmMinComponent49 => GetComponentMinString( CompartmentType.Cytoplasm, 49 );

		/// <summary>
		/// The Mean group starts at index 0 and has one property for every index through 49, fifty
		/// properties in all. It passes the same compartment as the Min group, so only the helper
		/// that is called differs between the two groups.
		/// </summary>
		public string CytoplasmMeanComponent0 => GetComponentMeanString( CompartmentType.Cytoplasm, 0 );
		public string CytoplasmMeanComponent1 => GetComponentMeanString( CompartmentType.Cytoplasm, 1 );
		public string CytoplasmMeanComponent2 => GetComponentMeanString( CompartmentType.Cytoplasm, 2 );
		public string CytoplasmMeanComponent3 => GetComponentMeanString( CompartmentType.Cytoplasm, 3 );
		public string CytoplasmMeanComponent4 => GetComponentMeanString( CompartmentType.Cytoplasm, 4 );
		public string CytoplasmMeanComponent5 => GetComponentMeanString( CompartmentType.Cytoplasm, 5 );
		public string CytoplasmMeanComponent6 => GetComponentMeanString( CompartmentType.Cytoplasm, 6 );
		public string CytoplasmMeanComponent7 => GetComponentMeanString( CompartmentType.Cytoplasm, 7 );
		public string CytoplasmMeanComponent8 => GetComponentMeanString( CompartmentType.Cytoplasm, 8 );
		public string CytoplasmMeanComponent9 => GetComponentMeanString( CompartmentType.Cytoplasm, 9 );
		public string CytoplasmMeanComponent10 => GetComponentMeanString( CompartmentType.Cytoplasm, 10 );
		public string CytoplasmMeanComponent11 => GetComponentMeanString( CompartmentType.Cytoplasm, 11 );
		public string CytoplasmMeanComponent12 => GetComponentMeanString( CompartmentType.Cytoplasm, 12 );
		public string CytoplasmMeanComponent13 => GetComponentMeanString( CompartmentType.Cytoplasm, 13 );
		public string CytoplasmMeanComponent14 => GetComponentMeanString( CompartmentType.Cytoplasm, 14 );
		public string CytoplasmMeanComponent15 => GetComponentMeanString( CompartmentType.Cytoplasm, 15 );
		public string CytoplasmMeanComponent16 => GetComponentMeanString( CompartmentType.Cytoplasm, 16 );
		public string CytoplasmMeanComponent17 => GetComponentMeanString( CompartmentType.Cytoplasm, 17 );
		public string CytoplasmMeanComponent18 => GetComponentMeanString( CompartmentType.Cytoplasm, 18 );
		public string CytoplasmMeanComponent19 => GetComponentMeanString( CompartmentType.Cytoplasm, 19 );
		public string CytoplasmMeanComponent20 => GetComponentMeanString( CompartmentType.Cytoplasm, 20 );
		public string CytoplasmMeanComponent21 => GetComponentMeanString( CompartmentType.Cytoplasm, 21 );
		public string CytoplasmMeanComponent22 => GetComponentMeanString( CompartmentType.Cytoplasm, 22 );
		public string CytoplasmMeanComponent23 => GetComponentMeanString( CompartmentType.Cytoplasm, 23 );
		/// <summary>
		/// Like every property in this class, this one calls its helper again on each read. A
		/// caller that reads it twice may get different text if the underlying values change
		/// between reads.
		/// </summary>
		public string CytoplasmMeanComponent24 => GetComponentMeanString( CompartmentType.Cytoplasm, 24 );
		public string CytoplasmMeanComponent25 => GetComponentMeanString( CompartmentType.Cytoplasm, 25 );
		public string CytoplasmMeanComponent26 => GetComponentMeanString( CompartmentType.Cytoplasm, 26 );
		public string CytoplasmMeanComponent27 => GetComponentMeanString( CompartmentType.Cytoplasm, 27 );
		public string CytoplasmMeanComponent28 => GetComponentMeanString( CompartmentType.Cytoplasm, 28 );
		public string CytoplasmMeanComponent29 => GetComponentMeanString( CompartmentType.Cytoplasm, 29 );
		public string CytoplasmMeanComponent30 => GetComponentMeanString( CompartmentType.Cytoplasm, 30 );
		public string CytoplasmMeanComponent31 => GetComponentMeanString( CompartmentType.Cytoplasm, 31 );
		public string CytoplasmMeanComponent32 => GetComponentMeanString( CompartmentType.Cytoplasm, 32 );
		public string CytoplasmMeanComponent33 => GetComponentMeanString( CompartmentType.Cytoplasm, 33 );
		public string CytoplasmMeanComponent34 => GetComponentMeanString( CompartmentType.Cytoplasm, 34 );
		public string CytoplasmMeanComponent35 => GetComponentMeanString( CompartmentType.Cytoplasm, 35 );
		public string CytoplasmMeanComponent36 => GetComponentMeanString( CompartmentType.Cytoplasm, 36 );
		public string CytoplasmMeanComponent37 => GetComponentMeanString( CompartmentType.Cytoplasm, 37 );
		public string CytoplasmMeanComponent38 => GetComponentMeanString( CompartmentType.Cytoplasm, 38 );
		public string CytoplasmMeanComponent39 => GetComponentMeanString( CompartmentType.Cytoplasm, 39 );
		public string CytoplasmMeanComponent40 => GetComponentMeanString( CompartmentType.Cytoplasm, 40 );
		public string CytoplasmMeanComponent41 => GetComponentMeanString( CompartmentType.Cytoplasm, 41 );
		public string CytoplasmMeanComponent42 => GetComponentMeanString( CompartmentType.Cytoplasm, 42 );
		public string CytoplasmMeanComponent43 => GetComponentMeanString( CompartmentType.Cytoplasm, 43 );
		public string CytoplasmMeanComponent44 => GetComponentMeanString( CompartmentType.Cytoplasm, 44 );
		public string CytoplasmMeanComponent45 => GetComponentMeanString( CompartmentType.Cytoplasm, 45 );
		public string CytoplasmMeanComponent46 => GetComponentMeanString( CompartmentType.Cytoplasm, 46 );
		public string CytoplasmMeanComponent47 => GetComponentMeanString( CompartmentType.Cytoplasm, 47 );
		public string CytoplasmMeanComponent48 => GetComponentMeanString( CompartmentType.Cytoplasm, 48 );
		/// <summary>
		/// CytoplasmMeanComponent49 ends the Mean group. It uses the same highest index as the Min
		/// group, so both groups end at 49.
		/// </summary>
		public string CytoplasmMeanComponent49 => GetComponentMeanString( CompartmentType.Cytoplasm, 49 );

		/// <summary>
		/// The Max group here runs from index 0 to 27, which is twenty-eight properties and a
		/// shorter range than the Mean group. The pattern is the same as above:
		/// GetComponentMaxString receives the cytoplasm compartment and the index in the name.
		/// </summary>
		public string CytoplasmMaxComponent0 => GetComponentMaxString( CompartmentType.Cytoplasm, 0 );
		public string CytoplasmMaxComponent1 => GetComponentMaxString( CompartmentType.Cytoplasm, 1 );
		public string CytoplasmMaxComponent2 => GetComponentMaxString( CompartmentType.Cytoplasm, 2 );
		public string CytoplasmMaxComponent3 => GetComponentMaxString( CompartmentType.Cytoplasm, 3 );
		public string CytoplasmMaxComponent4 => GetComponentMaxString( CompartmentType.Cytoplasm, 4 );
		public string CytoplasmMaxComponent5 => GetComponentMaxString( CompartmentType.Cytoplasm, 5 );
		public string CytoplasmMaxComponent6 => GetComponentMaxString( CompartmentType.Cytoplasm, 6 );
		public string CytoplasmMaxComponent7 => GetComponentMaxString( CompartmentType.Cytoplasm, 7 );
		public string CytoplasmMaxComponent8 => GetComponentMaxString( CompartmentType.Cytoplasm, 8 );
		public string CytoplasmMaxComponent9 => GetComponentMaxString( CompartmentType.Cytoplasm, 9 );
		public string CytoplasmMaxComponent10 => GetComponentMaxString( CompartmentType.Cytoplasm, 10 );
		public string CytoplasmMaxComponent11 => GetComponentMaxString( CompartmentType.Cytoplasm, 11 );
		public string CytoplasmMaxComponent12 => GetComponentMaxString( CompartmentType.Cytoplasm, 12 );
		/// <summary>
		/// Index 13 sits in the middle of the Max group. Nothing about it differs from its
		/// neighbours except the literal, and that literal must still match the name.
		/// </summary>
		public string CytoplasmMaxComponent13 => GetComponentMaxString( CompartmentType.Cytoplasm, 13 );
		public string CytoplasmMaxComponent14 => GetComponentMaxString( CompartmentType.Cytoplasm, 14 );
		public string CytoplasmMaxComponent15 => GetComponentMaxString( CompartmentType.Cytoplasm, 15 );
		public string CytoplasmMaxComponent16 => GetComponentMaxString( CompartmentType.Cytoplasm, 16 );
		public string CytoplasmMaxComponent17 => GetComponentMaxString( CompartmentType.Cytoplasm, 17 );
		public string CytoplasmMaxComponent18 => GetComponentMaxString( CompartmentType.Cytoplasm, 18 );
		public string CytoplasmMaxComponent19 => GetComponentMaxString( CompartmentType.Cytoplasm, 19 );
		public string CytoplasmMaxComponent20 => GetComponentMaxString( CompartmentType.Cytoplasm, 20 );
		public string CytoplasmMaxComponent21 => GetComponentMaxString( CompartmentType.Cytoplasm, 21 );
		public string CytoplasmMaxComponent22 => GetComponentMaxString( CompartmentType.Cytoplasm, 22 );
		public string CytoplasmMaxComponent23 => GetComponentMaxString( CompartmentType.Cytoplasm, 23 );
		public string CytoplasmMaxComponent24 => GetComponentMaxString( CompartmentType.Cytoplasm, 24 );
		public string CytoplasmMaxComponent25 => GetComponentMaxString( CompartmentType.Cytoplasm, 25 );
		public string CytoplasmMaxComponent26 => GetComponentMaxString( CompartmentType.Cytoplasm, 26 );
		/// <summary>
		/// CytoplasmMaxComponent27 is the last property in the class body and passes index 27. Any
		/// property added after it should keep the name suffix equal to the index argument, as
		/// every line above does.
		/// </summary>
		public string CytoplasmMaxComponent27 => GetComponentMaxString( CompartmentType.Cytoplasm, 27 );
	}
}
