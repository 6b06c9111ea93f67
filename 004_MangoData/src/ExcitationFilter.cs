namespace Mango.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FenteRia;
    using Mango.Serialization;

    /// <summary>
    /// Captures information about the Excitation Filter for a given exposure.
    /// </summary>
    public partial class ExcitationFilter : IMangoSerializable, IValueEqualityComparable<ExcitationFilter>
    {
        #region public constants

        /// <summary>
        /// Version zero was the first version, which wrote out a single dimensional array.
        /// When this occurs, we should roll out to a two dimensional array for aggregation.
        /// </summary>
        public const int VersionZero = 1;

        /// <summary>
        /// Version one added a bandName array of 2 or more elements, one for each transmission
        /// band in the contained FixedFilter.
        /// </summary>
        public const int VersionOne = 2;

        /// <summary>
        /// When recording the version, a change to the version number implies a change to the layout
        /// of the serialized data, in any place FixedFilter is used as a sub-component.
        /// </summary>
        public const int CurrentVersion = 2;

        #endregion

        #region private data

        /// <summary>
        /// equal size to the Transmission Bands in FixedFilter, and indicating the band
        /// names of each of those transmission bands.
        /// </summary>
        private string[] bandNames;

        #endregion

        #region public construction

        /// <summary>
        /// Constructs an excitation filter, taking ownership of the argument Fixed Filter.
        /// </summary>
        /// <param name="fixedFilter"></param>
        public ExcitationFilter(FixedFilter fixedFilter)
        {
            if (fixedFilter == null)
            {
                throw new ArgumentNullException("fixedFilter");
            }

            FixedFilter = fixedFilter;
            // A single default band name matches a one-band filter; multi-band filters need the
            // other constructor to keep sizes equal.
            this.bandNames = new[] { fixedFilter.Name };
        }

        /// <summary>
        /// Constructs an excitation filter, taking ownership of the argument Fixed Filter.
        /// 
        /// Additionally, provides a specific band name for each transmission band in the fixedFilter.
        /// </summary>
        /// <param name="fixedFilter"></param>
        /// <param name="bandNames"></param>
        public ExcitationFilter(FixedFilter fixedFilter, IEnumerable<string> bandNames)
            : this(fixedFilter)
        {
            if (bandNames == null)
            {
                throw new ArgumentNullException("bandNames");
            }
            // Keeps the invariant that there is one name per transmission band.
            if (bandNames.Count() != this.FixedFilter.TransmissionBands.Length)
            {
                throw new ArgumentException("FixedFilter.TransmissionBands and BandNames much have the same size.");
            }
            if (bandNames.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException("BandNames cannot contain empty or null strings.");
            }
            this.bandNames = bandNames.ToArray();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Returns the Fixed Filter information for this excitation source.
        /// </summary>
        public FixedFilter FixedFilter { get; private set; }

        /// <summary>
        /// Arbitrary band names which are convenient for band-based rules scanning.
        /// </summary>
        public IReadOnlyList<string> BandNames
        {
            get
            {
                // Returns a new list each call, so callers cannot change the stored names.
                return bandNames.ToList();
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a new ExcitationFilter equal to this. Not a reference copy.
        /// </summary>
        /// <returns></returns>
        public ExcitationFilter DeepCopy()
        {
            return (ExcitationFilter)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// A very non-standard equality check: compares the fixed filters by value, along with the band names.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool ValueEquals(ExcitationFilter obj)
        {
            return obj != null &&
                   CollectionExtensions.ValueEqualsSafe(FixedFilter, obj.FixedFilter) &&
                   bandNames.SequenceEqualSafe(obj.bandNames);
        }

        #endregion

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            ser.Serialize(CurrentVersion, "ExcitationFilter version");
            // Names are written before the filter; Deserialize reads in this same order.
            ser.Serialize(this.bandNames, "Band Names");
            ser.Serialize(FixedFilter, "Fixed Filter information for this filter");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("ExcitationFilter version");

            switch (version)
            {
                //Deserialize v0 or v1
                case VersionZero:
                case VersionOne:
                    // Version-zero data has no names, so only the filter is read and names are
                    // generated below.
                    if (version == VersionOne)
                    {
                        this.bandNames = ser.Deserialize<string[]>("Band Names");
                    }

                    FixedFilter = ser.Deserialize<FixedFilter>("Fixed Filter information for this filter");
                    break;

                //unknown version, bail out
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "a known ExcitationFilter version");
            }

            // Generated names come from the deserialized FixedFilter, so the filter must be read
            // first.
            if (this.bandNames == null || version == VersionZero)
            {
                this.generateBandNames();
                return;
            }
            
            //Hack to fix names on transition from FilmStripScanner to PhenOptics
            if (NameHelpers.NamesMatch(this.FixedFilter.Name, NameHelpers.OldBrightName) &&
                NameHelpers.NamesMatch(this.bandNames[0], NameHelpers.OldBrightName))
            {
                this.bandNames = new[] { NameHelpers.NewBrightName };
            }
        }

        /// <summary>
        /// Creates non-conflicting band names using the convention
        /// FilterName (BandNumber) on behalf of deserialization of pre-version-one
        /// excitation filters.
        /// </summary>
        private void generateBandNames()
        {
            int numBands = this.FixedFilter.TransmissionBands.Length;
            this.bandNames = new string[numBands];
            if (numBands == 1)
            {
                this.bandNames[0] = NameHelpers.NamesMatch(this.FixedFilter.Name, NameHelpers.OldBrightName) ? NameHelpers.NewBrightName : this.FixedFilter.Name;
                return;
            }

            for (int i = 0; i < numBands; i++)
            {
                // Multi-band names are numbered from 1, for example "Name (1)" and "Name (2)", so
                // they never collide.
                this.bandNames[i] = string.Format("{0} ({1})", this.FixedFilter.Name, i + 1);
            }
        }
        #endregion
    }
}
