namespace Mango.Views
{
    #region nucleus intensity min and mean

    /// <summary>
    /// Abstract class containing the contents for the Cell table
    /// </summary>
    internal abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        /// nucleus intensity value min for component 4
        /// </summary>
        public string NucleusMinComponent4
        {
            // Every nucleus column in this file passes CompartmentType.Nucleus,
            // with only the component index changing from getter to getter. Changing that argument
            // in one getter alone would make that column read a different compartment from its
            // neighbours, including from the mean column for the same component.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 4); }
        }

        /// <summary>
        /// nucleus intensity value min for component 5
        /// </summary>
        public string NucleusMinComponent5
        {
            // The argument must equal the number in the property name. If a property is copied and
            // renamed without changing the argument, one component's value appears under another
            // component's name, and nothing here detects it.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 5); }
        }

        /// <summary>
        /// nucleus intensity value min for component 6
        /// </summary>
        public string NucleusMinComponent6
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 6); }
        }

        /// <summary>
        /// nucleus intensity value min for component 7
        /// </summary>
        public string NucleusMinComponent7
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 7); }
        }

        /// <summary>
        /// nucleus intensity value min for component 8
        /// </summary>
        public string NucleusMinComponent8
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 8); }
        }

        /// <summary>
        /// nucleus intensity value min for component 9
        /// </summary>
        public string NucleusMinComponent9
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 9); }
        }

        /// <summary>
        /// nucleus intensity value min for component 10
        /// </summary>
        public string NucleusMinComponent10
        {
            // From index 10 on, the property names carry two digits. The name still states the
            // plain index, with no zero padding, so NucleusMinComponent10 passes 10.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 10); }
        }

        /// <summary>
        /// nucleus intensity value min for component 11
        /// </summary>
        public string NucleusMinComponent11
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 11); }
        }

        /// <summary>
        /// nucleus intensity value min for component 12
        /// </summary>
        public string NucleusMinComponent12
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 12); }
        }

        /// <summary>
        /// nucleus intensity value min for component 13
        /// </summary>
        public string NucleusMinComponent13
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 13); }
        }

        /// <summary>
        /// nucleus intensity value min for component 14
        /// </summary>
        public string NucleusMinComponent14
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 14); }
        }

        /// <summary>
        /// nucleus intensity value min for component 15
        /// </summary>
        public string NucleusMinComponent15
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 15); }
        }

        /// <summary>
        /// nucleus intensity value min for component 16
        /// </summary>
        public string NucleusMinComponent16
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 16); }
        }

        /// <summary>
        /// nucleus intensity value min for component 17
        /// </summary>
        public string NucleusMinComponent17
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 17); }
        }

        /// <summary>
        /// nucleus intensity value min for component 18
        /// </summary>
        public string NucleusMinComponent18
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 18); }
        }

        /// <summary>
        /// nucleus intensity value min for component 19
        /// </summary>
        public string NucleusMinComponent19
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 19); }
        }

        /// <summary>
        /// nucleus intensity value min for component 20
        /// </summary>
        public string NucleusMinComponent20
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 20); }
        }

        /// <summary>
        /// nucleus intensity value min for component 21
        /// </summary>
        public string NucleusMinComponent21
        {
            // The pattern holds through the whole block: one read-only property per component, no
            // setter and no stored field. Adding a component means adding a matching property with
            // the next index.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 21); }
        }

        /// <summary>
        /// nucleus intensity value min for component 22
        /// </summary>
        public string NucleusMinComponent22
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 22); }
        }

        /// <summary>
        /// nucleus intensity value min for component 23
        /// </summary>
        public string NucleusMinComponent23
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 23); }
        }

        /// <summary>
        /// nucleus intensity value min for component 24
        /// </summary>
        public string NucleusMinComponent24
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 24); }
        }

        /// <summary>
        /// nucleus intensity value min for component 25
        /// </summary>
        public string NucleusMinComponent25
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 25); }
        }

        /// <summary>
        /// nucleus intensity value min for component 26
        /// </summary>
        public string NucleusMinComponent26
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 26); }
        }

        /// <summary>
        /// nucleus intensity value min for component 27
        /// </summary>
        public string NucleusMinComponent27
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 27); }
        }

        /// <summary>
        /// nucleus intensity value min for component 28
        /// </summary>
        public string NucleusMinComponent28
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 28); }
        }

        /// <summary>
        /// nucleus intensity value min for component 29
        /// </summary>
        public string NucleusMinComponent29
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 29); }
        }

        /// <summary>
        /// nucleus intensity value min for component 30
        /// </summary>
        public string NucleusMinComponent30
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 30); }
        }

        /// <summary>
        /// nucleus intensity value min for component 31
        /// </summary>
        public string NucleusMinComponent31
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 31); }
        }

        /// <summary>
        /// nucleus intensity value min for component 32
        /// </summary>
        public string NucleusMinComponent32
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 32); }
        }

        /// <summary>
        /// nucleus intensity value min for component 33
        /// </summary>
        public string NucleusMinComponent33
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 33); }
        }

        /// <summary>
        /// nucleus intensity value min for component 34
        /// </summary>
        public string NucleusMinComponent34
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 34); }
        }

        /// <summary>
        /// nucleus intensity value min for component 35
        /// </summary>
        public string NucleusMinComponent35
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 35); }
        }

        /// <summary>
        /// nucleus intensity value min for component 36
        /// </summary>
        public string NucleusMinComponent36
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 36); }
        }

        /// <summary>
        /// nucleus intensity value min for component 37
        /// </summary>
        public string NucleusMinComponent37
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 37); }
        }

        /// <summary>
        /// nucleus intensity value min for component 38
        /// </summary>
        public string NucleusMinComponent38
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 38); }
        }

        /// <summary>
        /// nucleus intensity value min for component 39
        /// </summary>
        public string NucleusMinComponent39
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 39); }
        }

        /// <summary>
        /// nucleus intensity value min for component 40
        /// </summary>
        public string NucleusMinComponent40
        {
            // The getter returns display text from the helper rather than a number. Callers that
            // sort or compare cells by this column see strings, and "40" and "5" order as text
            // unless the caller parses them.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 40); }
        }

        /// <summary>
        /// nucleus intensity value min for component 41
        /// </summary>
        public string NucleusMinComponent41
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 41); }
        }

        /// <summary>
        /// nucleus intensity value min for component 42
        /// </summary>
        public string NucleusMinComponent42
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 42); }
        }

        /// <summary>
        /// nucleus intensity value min for component 43
        /// </summary>
        public string NucleusMinComponent43
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 43); }
        }

        /// <summary>
        /// nucleus intensity value min for component 44
        /// </summary>
        public string NucleusMinComponent44
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 44); }
        }

        /// <summary>
        /// nucleus intensity value min for component 45
        /// </summary>
        public string NucleusMinComponent45
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 45); }
        }

        /// <summary>
        /// nucleus intensity value min for component 46
        /// </summary>
        public string NucleusMinComponent46
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 46); }
        }

        /// <summary>
        /// nucleus intensity value min for component 47
        /// </summary>
        public string NucleusMinComponent47
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 47); }
        }

        /// <summary>
        /// nucleus intensity value min for component 48
        /// </summary>
        public string NucleusMinComponent48
        {
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 48); }
        }

        /// <summary>
        /// nucleus intensity value min for component 49
        /// </summary>
        public string NucleusMinComponent49
        {
            // As with the means, 49 is the last index, so the min properties in this file cover
            // components 4 through 49, which is forty-six properties.
            get { return GetComponentMinString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 49); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 0
        /// </summary>
        public string NucleusMeanComponent0
        {
            // The means start at component 0, while the mins in this file start at 4. The number
            // in each property name is the zero-based index passed to the helper, so
            // NucleusMeanComponent0 is the first component, not the fourth.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 0); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 1
        /// </summary>
        public string NucleusMeanComponent1
        {
            // Nothing is cached in this class. Each read of the property calls
            // GetComponentMeanString again, so any cost of computing or formatting is paid on
            // every read, once per cell per read.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 1); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 2
        /// </summary>
        public string NucleusMeanComponent2
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 2); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 3
        /// </summary>
        public string NucleusMeanComponent3
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 3); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 4
        /// </summary>
        public string NucleusMeanComponent4
        {
            // This pairs with NucleusMinComponent4 above. Both pass index 4 and the same
            // compartment type, so their values describe one component of one compartment. Keep
            // the pair in step if either argument changes.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 4); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 5
        /// </summary>
        public string NucleusMeanComponent5
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 5); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 6
        /// </summary>
        public string NucleusMeanComponent6
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 6); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 7
        /// </summary>
        public string NucleusMeanComponent7
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 7); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 8
        /// </summary>
        public string NucleusMeanComponent8
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 8); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 9
        /// </summary>
        public string NucleusMeanComponent9
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 9); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 10
        /// </summary>
        public string NucleusMeanComponent10
        {
            // The mean getters use the same two-digit naming from index 10. The argument is the
            // integer 10, not text, so no leading zero is involved.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 10); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 11
        /// </summary>
        public string NucleusMeanComponent11
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 11); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 12
        /// </summary>
        public string NucleusMeanComponent12
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 12); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 13
        /// </summary>
        public string NucleusMeanComponent13
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 13); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 14
        /// </summary>
        public string NucleusMeanComponent14
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 14); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 15
        /// </summary>
        public string NucleusMeanComponent15
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 15); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 16
        /// </summary>
        public string NucleusMeanComponent16
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 16); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 17
        /// </summary>
        public string NucleusMeanComponent17
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 17); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 18
        /// </summary>
        public string NucleusMeanComponent18
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 18); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 19
        /// </summary>
        public string NucleusMeanComponent19
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 19); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 20
        /// </summary>
        public string NucleusMeanComponent20
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 20); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 21
        /// </summary>
        public string NucleusMeanComponent21
        {
            // Mean properties are likewise read-only and keep no state. A value that changes in
            // the underlying cell data shows up on the next read of the property without any
            // notification from this class.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 21); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 22
        /// </summary>
        public string NucleusMeanComponent22
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 22); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 23
        /// </summary>
        public string NucleusMeanComponent23
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 23); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 24
        /// </summary>
        public string NucleusMeanComponent24
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 24); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 25
        /// </summary>
        public string NucleusMeanComponent25
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 25); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 26
        /// </summary>
        public string NucleusMeanComponent26
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 26); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 27
        /// </summary>
        public string NucleusMeanComponent27
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 27); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 28
        /// </summary>
        public string NucleusMeanComponent28
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 28); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 29
        /// </summary>
        public string NucleusMeanComponent29
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 29); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 30
        /// </summary>
        public string NucleusMeanComponent30
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 30); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 31
        /// </summary>
        public string NucleusMeanComponent31
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 31); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 32
        /// </summary>
        public string NucleusMeanComponent32
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 32); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 33
        /// </summary>
        public string NucleusMeanComponent33
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 33); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 34
        /// </summary>
        public string NucleusMeanComponent34
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 34); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 35
        /// </summary>
        public string NucleusMeanComponent35
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 35); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 36
        /// </summary>
        public string NucleusMeanComponent36
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 36); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 37
        /// </summary>
        public string NucleusMeanComponent37
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 37); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 38
        /// </summary>
        public string NucleusMeanComponent38
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 38); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 39
        /// </summary>
        public string NucleusMeanComponent39
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 39); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 40
        /// </summary>
        public string NucleusMeanComponent40
        {
            // This returns display text like the other mean getters. Numeric comparison of cells
            // needs parsing by the caller, because string order differs from numeric order once
            // indexes or values differ in digit count.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 40); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 41
        /// </summary>
        public string NucleusMeanComponent41
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 41); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 42
        /// </summary>
        public string NucleusMeanComponent42
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 42); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 43
        /// </summary>
        public string NucleusMeanComponent43
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 43); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 44
        /// </summary>
        public string NucleusMeanComponent44
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 44); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 45
        /// </summary>
        public string NucleusMeanComponent45
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 45); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 46
        /// </summary>
        public string NucleusMeanComponent46
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 46); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 47
        /// </summary>
        public string NucleusMeanComponent47
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 47); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 48
        /// </summary>
        public string NucleusMeanComponent48
        {
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 48); }
        }

        /// <summary>
        /// nucleus intensity value mean for component 49
        /// </summary>
        public string NucleusMeanComponent49
        {
            // 49 is the highest index in this file, which gives fifty components numbered 0 to 49.
            // A component at index 50 or above has no nucleus mean property here.
            get { return GetComponentMeanString(Mango.Data.CellCompartment.CompartmentType.Nucleus, 49); }
        }
    }
    #endregion
}
