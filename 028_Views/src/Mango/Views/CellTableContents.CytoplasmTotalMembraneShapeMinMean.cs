/*
 * Exposes computed cell values as read-only string properties: cytoplasm totals for component
 * indices 21 through 49, membrane shape measures, membrane minima for indices 0 through 49 and
 * membrane means for indices 0 through 9. Each getter keeps no state and does no arithmetic. It
 * passes a compartment type and a fixed integer literal to GetComponentTotalString,
 * GetComponentMinString or GetComponentMeanString, or it calls a Strategy method with only the
 * Membrane type. Nothing is cached, so every read calls through again and returns whatever the
 * helper or Strategy gives at that moment. The number in each property name matches the literal it
 * passes, and only the code keeps the two in step.
 */
namespace Mango.Views
{
   internal abstract partial class CellTableContents : BaseTableContents
   {
      /// <summary>
      /// Reads the cytoplasm total for component index 21 by passing Cytoplasm and the literal 21
      /// to GetComponentTotalString. The property adds nothing of its own, so any rounding, units
      /// or text for a missing value comes from that helper.
      /// </summary>
      public string CytoplasmTotalComponent21
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 21);
         }
      }
      /// <summary>
      /// Follows the same pattern as index 21 with the literal 22. To add a column by copying a
      /// block, change both the name and the literal. A mismatch still compiles and silently shows
      /// another index's value under this name.
      /// </summary>
      public string CytoplasmTotalComponent22
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 22);
         }
      }
      public string CytoplasmTotalComponent23
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 23);
         }
      }
      public string CytoplasmTotalComponent24
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 24);
         }
      }
      public string CytoplasmTotalComponent25
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 25);
         }
      }
      public string CytoplasmTotalComponent26
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 26);
         }
      }
      public string CytoplasmTotalComponent27
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 27);
         }
      }
      public string CytoplasmTotalComponent28
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 28);
         }
      }
      public string CytoplasmTotalComponent29
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 29);
         }
      }
      public string CytoplasmTotalComponent30
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 30);
         }
      }
      public string CytoplasmTotalComponent31
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 31);
         }
      }
      public string CytoplasmTotalComponent32
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 32);
         }
      }
      public string CytoplasmTotalComponent33
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 33);
         }
      }
      public string CytoplasmTotalComponent34
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 34);
         }
      }
      /// <summary>
      /// The properties are independent of one another, so removing one does not shift the index
      /// that any other property reads. Each one names its index explicitly rather than computing
      /// it from a position.
      /// </summary>
      public string CytoplasmTotalComponent35
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 35);
         }
      }
      public string CytoplasmTotalComponent36
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 36);
         }
      }
      public string CytoplasmTotalComponent37
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 37);
         }
      }
      public string CytoplasmTotalComponent38
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 38);
         }
      }
      public string CytoplasmTotalComponent39
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 39);
         }
      }
      /// <summary>
      /// The getter runs on every read, so a view that reads this property several times makes
      /// several GetComponentTotalString calls. Any cost in that helper is paid on each read, not
      /// once.
      /// </summary>
      public string CytoplasmTotalComponent40
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 40);
         }
      }
      public string CytoplasmTotalComponent41
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 41);
         }
      }
      public string CytoplasmTotalComponent42
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 42);
         }
      }
      public string CytoplasmTotalComponent43
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 43);
         }
      }
      public string CytoplasmTotalComponent44
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 44);
         }
      }
      public string CytoplasmTotalComponent45
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 45);
         }
      }
      public string CytoplasmTotalComponent46
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 46);
         }
      }
      public string CytoplasmTotalComponent47
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 47);
         }
      }
      public string CytoplasmTotalComponent48
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 48);
         }
      }
      /// <summary>
      /// Index 49 is the highest cytoplasm total read in this code. The membrane minimum properties
      /// below also stop at 49, so both runs share that upper bound.
      /// </summary>
      public string CytoplasmTotalComponent49
      {
         get
         {
            return GetComponentTotalString(Mango.Data.CellCompartment.CompartmentType.Cytoplasm, 49);
         }
      }
      /// <summary>
      /// Unlike the component properties, the membrane shape values call the Strategy member
      /// directly and pass only the compartment type, with no index. Their text therefore depends
      /// entirely on the Strategy object in place when the property is read. If that object is
      /// replaced, the next read of any of these properties reflects the new one.
      /// </summary>
      public string MembraneArea
      {
         get
         {
            return Strategy.GetCompartmentAreaString(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      /// <summary>
      /// This class does no scaling or formatting. The percentage text, including any percent sign
      /// or decimal places, is whatever Strategy.GetCompartmentAreaInPercent returns for the membrane.
      /// </summary>
      public string MembraneAreaInPercent
      {
         get
         {
            return Strategy.GetCompartmentAreaInPercent(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      /// <summary>
      /// Compactness arrives as a ready-made string, and this class neither parses nor checks it.
      /// Sorting or comparing it as a number would need parsing outside this property.
      /// </summary>
      public string MembraneCompactness
      {
         get
         {
            return Strategy.GetCompartmentCompactness(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      /// <summary>
      /// The major and minor axes come from two separate Strategy calls. A caller that reads both
      /// makes two calls, and nothing here ties them to the same state of the underlying data.
      /// </summary>
      public string MembraneMajorAxis
      {
         get
         {
            return Strategy.GetCompartmentMajorAxis(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      public string MembraneMinorAxis
      {
         get
         {
            return Strategy.GetCompartmentMinorAxis(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      /// <summary>
      /// The ratio is not computed here from the MajorAxis and MinorAxis strings. It comes straight
      /// from Strategy.GetCompartmentAxisRatio, so a change to how the axes are formatted does not alter it.
      /// </summary>
      public string MembraneAxisRatio
      {
         get
         {
            return Strategy.GetCompartmentAxisRatio(Mango.Data.CellCompartment.CompartmentType.Membrane);
         }
      }
      /// <summary>
      /// The membrane minimum run starts at index 0 and continues through 49, fifty properties in
      /// all. Each passes Membrane and its own index to GetComponentMinString; for example,
      /// MembraneMinComponent7 calls GetComponentMinString(Membrane, 7).
      /// </summary>
      public string MembraneMinComponent0
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 0);
         }
      }
      public string MembraneMinComponent1
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 1);
         }
      }
      public string MembraneMinComponent2
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 2);
         }
      }
      public string MembraneMinComponent3
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 3);
         }
      }
      public string MembraneMinComponent4
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 4);
         }
      }
      public string MembraneMinComponent5
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 5);
         }
      }
      public string MembraneMinComponent6
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 6);
         }
      }
      public string MembraneMinComponent7
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 7);
         }
      }
      public string MembraneMinComponent8
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 8);
         }
      }
      public string MembraneMinComponent9
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 9);
         }
      }
      /// <summary>
      /// The index is a literal fixed at compile time. If the data renumbers its components, these
      /// literals must be edited to match, because nothing here looks an index up by name.
      /// </summary>
      public string MembraneMinComponent10
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 10);
         }
      }
      public string MembraneMinComponent11
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 11);
         }
      }
      public string MembraneMinComponent12
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 12);
         }
      }
      public string MembraneMinComponent13
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 13);
         }
      }
      public string MembraneMinComponent14
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 14);
         }
      }
      public string MembraneMinComponent15
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 15);
         }
      }
      public string MembraneMinComponent16
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 16);
         }
      }
      public string MembraneMinComponent17
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 17);
         }
      }
      public string MembraneMinComponent18
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 18);
         }
      }
      public string MembraneMinComponent19
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 19);
         }
      }
      /// <summary>
      /// For indices 0 through 20, these properties give only the membrane minimum. The cytoplasm
      /// total properties in this code start at 21.
      /// </summary>
      public string MembraneMinComponent20
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 20);
         }
      }
      public string MembraneMinComponent21
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 21);
         }
      }
      public string MembraneMinComponent22
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 22);
         }
      }
      public string MembraneMinComponent23
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 23);
         }
      }
      public string MembraneMinComponent24
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 24);
         }
      }
      public string MembraneMinComponent25
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 25);
         }
      }
      public string MembraneMinComponent26
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 26);
         }
      }
      public string MembraneMinComponent27
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 27);
         }
      }
      public string MembraneMinComponent28
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 28);
         }
      }
      public string MembraneMinComponent29
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 29);
         }
      }
      /// <summary>
      /// Membrane minima and cytoplasm totals use different helpers and compartment types. So
      /// MembraneMinComponent30 and CytoplasmTotalComponent30 read different values even though
      /// both pass index 30.
      /// </summary>
      public string MembraneMinComponent30
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 30);
         }
      }
      public string MembraneMinComponent31
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 31);
         }
      }
      public string MembraneMinComponent32
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 32);
         }
      }
      public string MembraneMinComponent33
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 33);
         }
      }
      public string MembraneMinComponent34
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 34);
         }
      }
      public string MembraneMinComponent35
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 35);
         }
      }
      public string MembraneMinComponent36
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 36);
         }
      }
      public string MembraneMinComponent37
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 37);
         }
      }
      public string MembraneMinComponent38
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 38);
         }
      }
      public string MembraneMinComponent39
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 39);
         }
      }
      public string MembraneMinComponent40
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 40);
         }
      }
      public string MembraneMinComponent41
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 41);
         }
      }
      public string MembraneMinComponent42
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 42);
         }
      }
      public string MembraneMinComponent43
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 43);
         }
      }
      public string MembraneMinComponent44
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 44);
         }
      }
      public string MembraneMinComponent45
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 45);
         }
      }
      public string MembraneMinComponent46
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 46);
         }
      }
      public string MembraneMinComponent47
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 47);
         }
      }
      public string MembraneMinComponent48
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 48);
         }
      }
      /// <summary>
      /// This is the last membrane minimum. A minimum for index 50 or above would need a new
      /// property here, and whether the helper accepts that index depends on GetComponentMinString,
      /// not on this class.
      /// </summary>
      public string MembraneMinComponent49
      {
         get
         {
            return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Membrane, 49);
         }
      }
      /// <summary>
      /// Means use a third helper, GetComponentMeanString, which takes the same arguments as the
      /// total and minimum helpers: a compartment type and an index. A property can therefore
      /// switch statistic by changing only the method it calls. The mean run covers indices 0
      /// through 9 only.
      /// </summary>
      public string MembraneMeanComponent0
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 0);
         }
      }
      public string MembraneMeanComponent1
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 1);
         }
      }
      public string MembraneMeanComponent2
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 2);
         }
      }
      public string MembraneMeanComponent3
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 3);
         }
      }
      /// <summary>
      /// MembraneMeanComponent4 and MembraneMinComponent4 pass identical arguments, Membrane and 4,
      /// to different helpers. Which statistic appears depends only on the helper that is called.
      /// </summary>
      public string MembraneMeanComponent4
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 4);
         }
      }
      public string MembraneMeanComponent5
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 5);
         }
      }
      public string MembraneMeanComponent6
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 6);
         }
      }
      public string MembraneMeanComponent7
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 7);
         }
      }
      public string MembraneMeanComponent8
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 8);
         }
      }
      /// <summary>
      /// Index 9 is the last membrane mean read here. No property in this code returns a membrane
      /// mean for index 10 or above, so binding to such a name finds nothing among these members.
      /// </summary>
      public string MembraneMeanComponent9
      {
         get
         {
            return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Membrane, 9);
         }
      }
   }
}
