using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Captures information about the Emission Filter used for a given exposure.
    /// 
    /// Contains immutable information about a single Fixed Filter, and mutable information about the
    /// one or more Bands available for that Filter.
    /// 
    /// It may be used to represent the emissions filter used for an exposure.
    /// </summary>
    public partial class EmissionFilter : IMangoSerializable, IValueEqualityComparable<EmissionFilter>
    {
        /// <summary>
        /// Version 1 adds the ability to mutate the band list.
        /// </summary>
        public const int BandsMutatableVersion = 1;

        /// <summary>
        /// Latest Version, a change to the version number implies a change to the serialized data layout.
        /// </summary>
        public const int CurrentVersion = 1;

        #region public construction

        public EmissionFilter(FixedFilter fixedFilter, IEnumerable<Band> bands)
        {
            if (fixedFilter == null) throw new ArgumentNullException("fixedFilter");
            FixedFilter = fixedFilter;
            // The sequence is copied into a new list, so later changes to the caller's collection
            // do not reach Bands; null becomes an empty list.
            Bands = (bands == null) ? new List<Band>() :  bands.ToList();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Provides information about the Bands which have been added to the Emission Filter dynamically. 
        /// It is independent of the FixedFilter which has an immutable number of Bands, as well.
        /// </summary>
        public List<Band> Bands { get; private set; }

        /// <summary>
        /// Returns information about the Fixed Filter component of this filter.
        /// </summary>
        public FixedFilter FixedFilter { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a deep copy of the EmissionFilter.
        /// </summary>
        /// <returns></returns>
        public EmissionFilter DeepCopy()
        {
            // Relies on Serialize and Deserialize round-tripping every field; a field left out of
            // them is lost in the copy.
            return (EmissionFilter)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Returns the index in Bands of bandToFindOrAdd, not counting the FixedFilter bands. So 
        /// the result should directly index into the cart.Cube bands.
        /// </summary>
        /// <param name="bandToFindOrAdd"></param>
        /// <returns></returns>
        public int GetBandIndex(Band bandToFindOrAdd)
        {
            if (bandToFindOrAdd != null)
            {
                // Lookup and insertion both use the renamed band, so "2000ms" is found or stored
                // as "2000e" and the names never coexist.
                var bandToAdd = BandNameHack(bandToFindOrAdd);
                // Matching is by ValueEquals, not Equals, so a band that differs only in ways
                // ValueEquals ignores is reused rather than added.
                if (!Bands.Any(b => b.ValueEquals(bandToAdd)))
                {
                    AddBand(bandToAdd);
                }
                return Bands.FindIndex(b => b.ValueEquals(bandToAdd));
            }
            // A null band yields index 0, the same as the first band, so callers cannot tell null
            // from a real match.
            return 0;
        }

        private static Band BandNameHack(Band band)
        {
            var goofyNames = new List<string> { "2000ms", "1000ms", "500ms" };
            //HACK BUG 7032: Default names for bright field swing fondues reflect xpath of fixed filter in NF slider
            // this can conflict with self-named bright band filter names so we'll change the name
            if (goofyNames.Contains(band.Name))
            {
                // For example "500ms" becomes "500e"; only the three listed names are rewritten
                // and the other fields are carried over unchanged.
                var newBandName = band.Name.Replace("ms", "e");
                return new Band(band.HomeWavelength, band.WavelengthGroup, band.AutoExposeType, newBandName, band.FactoryDefined);
            }
            return band;
        }

        /// <summary>
        /// Add bandToAdd to Bands. Throws an ArgumentException if the band is in Bands already.
        /// </summary>
        /// <param name="bandToAdd"></param>
        /// <exception cref="ArgumentException"></exception>
        /// <remarks>This method is specifically designed for dynalic filter wheels, in which filters 
        /// are not allocated ahead of time.</remarks>
        public void AddBand(Band bandToAdd)
        {
            // Duplicate check uses Equals while GetBandIndex uses ValueEquals; a band can pass
            // this check yet match an existing band by value.
            if (Bands.Any(b => b.Equals(bandToAdd)))
            {
                throw new ArgumentException("Band with same properties already in the Band list.");
            }
            Bands.Add(bandToAdd);
        }

        /// <summary>
        /// Removes bandToRemove from the Bands.
        /// Note that this set of Bands is separate from the FixedFilter bands collection; so it's not defined that a band missing here
        /// is actually missing from the Cube's bands. CubeStuff.TruncateBands should be used for that.
        /// </summary>
        /// <param name="bandToRemove"></param>
        /// <exception cref="ArgumentException"></exception>
        public void RemoveBand(Band bandToRemove)
        {
            // Uses List.Remove, so it removes the first band equal by Equals and throws if none is
            // found.
            if (!Bands.Remove(bandToRemove))
            {
                throw new ArgumentException("Cannot remove band because it isn't in the Emission Filter's band list.");
            }
        }

        /// <summary>
        /// A very non-standard equality check: ignores all string names. Treats two Emission Filters as
        /// equal if they have the same number of bands and the bands have the same wavelength, wavelength group,
        /// and autoexposure type.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool ValueEquals(EmissionFilter obj)
        {
            // FixedFilter is never null after construction, so only obj needs a null check; band
            // order matters in the sequence comparison.
            return obj != null && FixedFilter.ValueEquals(obj.FixedFilter) &&
                   Bands.SequenceEqual(obj.Bands, new ValueEqualityComparer<Band>());
        }

        #endregion

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            // The field order here must match Deserialize exactly.
            ser.Serialize(CurrentVersion, "EmissionFilter version");
            ser.Serialize(FixedFilter, "Fixed Filter information for this filter");
            ser.Serialize(Bands, "Individual list of ambient bands");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("EmissionFilter version");

            // Only version 1 is readable; a version bump needs a new branch here or older data
            // stops loading.
            if (version == BandsMutatableVersion)
            {
                FixedFilter = ser.Deserialize<FixedFilter>("Fixed Filter information for this filter");
                Bands = ser.Deserialize<List<Band>>("Individual list of ambient bands");
            }
            else
            {
                throw new ArgumentOutOfRangeException("version", string.Format("Got unknown version value ({0}).", version));
            }
            
        }
        #endregion
    }
}
