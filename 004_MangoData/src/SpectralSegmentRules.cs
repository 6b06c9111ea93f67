using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Instructions for generic spectral segments
    /// </summary>
    [MangoSerialization(SerializeAs = "SpectralSegmentRules")]
    public partial class SpectralSegmentRules : IMangoSerializable, IValueEqualityComparable<SpectralSegmentRules>
    {
        #region Members

        private int m_emissionBand;
        private ExcitedFilterPair m_excitedFilter;
        private WavelengthGroup m_group;
        private bool m_tunableFilterEngaged;

        #endregion // Members

        public SpectralSegmentRules (ExcitedFilterPair excitedFilter, int msiBandIndex,
                                     bool tunableFilterEngaged = true)
        {
            SortOut (excitedFilter, msiBandIndex, tunableFilterEngaged);
        }

        public SpectralSegmentRules (ExcitedFilterPair excitedFilter, WavelengthGroup group)
        {
            SortOut (excitedFilter, group);
        }

        public SpectralSegmentRules (SpectralSegmentRules r)
        {
            // A well-formed source is copied by band index; otherwise only its wavelength group is
            // carried over. IsWellFormed reads TuningInfo, so a source with a null filter pair and
            // the tunable filter disengaged throws.
            if (IsWellFormed (r))
            {
                SortOut (r.ExcitedFilterPair, r.m_emissionBand, r.TunableFilterEngaged);
            }
            else
            {
                // When the copied rules have no filter pair this keeps only the group and leaves
                // the band index at 0.
                SortOut (r.ExcitedFilterPair, r.TuningInfo.WavelengthGroup);
            }
        }

        /// <summary>
        /// Creates a WELL-FORMED protocol segment based on the given wavelength group.
        /// This will be a guess based on the current combo state. It must be
        /// corrected later.
        /// A correct way to ensure E&E bands falling within a given wavelength
        /// group is to call FilterPairUtils.FindComboForWavelengthGroup().
        /// </summary>
        /// <param name="group"></param>
        public SpectralSegmentRules (WavelengthGroup group)
        {
            m_group = group;
            m_excitedFilter = null;
            m_emissionBand = 0;
            SetTunableFilterEngaged (true);
        }

        public SpectralSegmentRules (SpectralSegmentRules rules, float newHome)
        {
            // This constructor always engages the tunable filter, whatever the source rules had.
            SetTunableFilterEngaged (true);

            // Clone the emission bands, but change the home of the current one.
            var newBands = new List<Band>();
            var emFilter = rules.FilterPair.EmissionFilter;
            var currentEmBands = emFilter.Bands;
            // Every emission band is rebuilt so the new filter pair does not share bands with the
            // source. Only the band at the tuning index gets the new home.
            for (int i = 0; i < currentEmBands.Count; ++i)
            {
                // Adjust the home if it's the correct one.
                float home = (i == rules.TuningInfo.BandIndex) ? newHome : currentEmBands [i].HomeWavelength;
                newBands.Add (new Band (home, currentEmBands [i].WavelengthGroup, currentEmBands [i].AutoExposeType, currentEmBands [i].Name, currentEmBands [i].FactoryDefined));
            }

            // The excitation filter is deep copied and the excited band index is kept, so only the
            // emission home differs from the source.
            m_excitedFilter = new ExcitedFilterPair (new FilterPair (rules.FilterPair.ExcitationFilter.DeepCopy(), new EmissionFilter (emFilter.FixedFilter, newBands), rules.FilterPair.FactoryDefined),
                                                            rules.ExcitedFilterPair.ExcitedBandIndex);
            // The band index copies over unchanged, so TuningInfo points at the band whose home
            // was replaced.
            m_emissionBand = rules.m_emissionBand;
        }

        #region Properties

        /// <summary>
        /// The range for which light passes through the excitation, dichroic, and emission
        /// filters which the extended Band mark is in.
        /// </summary>
        public IRange<float> ExcitedEmissionBand { get { return m_excitedFilter.ExcitedEmissionBand; } }

        public ExcitedFilterPair ExcitedFilterPair { get { return m_excitedFilter; } }

        /// <summary>
        /// What filter pair will be used.
        /// </summary>
        public FilterPair FilterPair { get { return m_excitedFilter == null ? null : m_excitedFilter.FilterPair; } }

        /// <summary>
        /// If on, the tunable filter parameters should be read from the segment.
        /// Else, use the parameters from a preexisting state.
        /// </summary>
        public bool TunableFilterEngaged { get { return m_tunableFilterEngaged; } }

        private void SetTunableFilterEngaged (bool engaged)
        {
            m_tunableFilterEngaged = engaged;
        }

        /// <summary>
        /// If the spectral segment is in a tuning state, what band will be used.
        /// If this is an octane protocol, return an empty string
        /// </summary>
        public string PublicName
        {
            get
            {
                if (!TunableFilterEngaged)
                    return m_excitedFilter.ExcitedBand;
                // A segment with no filter pair has no band, so its name is empty.
                if (TuningInfo.Band == null)
                {
                    return string.Empty;
                }
                return TuningInfo.Band.Name;
            }
        }

        /// <summary>
        /// The center wavelength of the measurement. Return the center of
        /// the excited block when the tunable filter is disengaged.
        /// </summary>
        public float HomeWavelength
        {
            get
            {
                if (!TunableFilterEngaged)
                {
                    // When disengaged, the single wavelength comes from the excited block.
                    return Wavelengths[0];
                }
                // When engaged this needs a band; a segment without a filter pair has a null Band,
                // and this throws.
                return TuningInfo.Band.HomeWavelength;
            }
        }

        /// <summary>
        /// The set of narrow, octane-visible wavelengths with which this object
        /// should interact.  Null if no protocol chosen.
        /// </summary>
        public float[] Wavelengths
        {
            get
            {
                if (TunableFilterEngaged)
                {
                    if (TuningInfo.States == null)
                        return null;
                    return (from i in TuningInfo.States select i.Wavelength).ToArray ();
                }
                else
                {
                    // The wavelength is the block minimum plus half the span, capped at 20. For a
                    // block from 500 to 560 that gives 520; for a block from 500 to 530 it gives
                    // 515.
                    float wavelengthSpan = this.ExcitedEmissionBand.Max - this.ExcitedEmissionBand.Min;
                    return new float[] {
                        this.ExcitedEmissionBand.Min +
                        Math.Min(wavelengthSpan/2, 20f)
                        };
                }
            }
        }

        /// <summary>
        /// Returns the object indicating how this object is being used to tune the
        /// MSI in a particular way.
        /// </summary>
        public TunableFilterUsage TuningInfo
        {
            get
            {
                // Tuning data exists only when engaged, so callers must check TunableFilterEngaged
                // first.
                if (!TunableFilterEngaged)
                {
                    throw new InvalidOperationException ("No tunable filter settings given for this spectral segment");
                }
                FilterPair filter = this.FilterPair;
                // If there is no filter pair or no matching band, only the wavelength group is known.
                if (filter == null || m_emissionBand < 0)
                {
                    // With no filter pair or no matching band only the stored group is known; both
                    // the band and its index are empty or zero.
                    return new TunableFilterUsage (m_group, null, 0);
                }
                else
                {
                    // The band index is known to be non-negative here.
                    Band hilightedBand = filter.EmissionFilter.Bands[m_emissionBand];

                    // Create a new convenience object that should contain all the information we need.
                    return new TunableFilterUsage (hilightedBand.WavelengthGroup, hilightedBand, m_emissionBand);
                }
            }
        } // TuningInfo

        #endregion

        #region Constructors
        /// <summary>
        /// This is here just to avoid unnecessary exceptions in the safe case.
        /// </summary>
        protected static ExcitedFilterPair SafeExcitedFilterPair (FilterPair fp, int excIndex)
        {
            return fp == null ? null : new ExcitedFilterPair (fp, excIndex);
        }

        /// <summary>
        ///  Create a spectral segment
        /// </summary>
        /// <param name="excitedFilter">
        /// </param>
        /// <param name="msiBandIndex">Which emission band is used for tuning (what is the hilighted emission
        /// band in the filter pair that will determine the center wavelength of the outcome)</param>
        /// <param name="tunableFilterEngaged"></param>
        private void SortOut (ExcitedFilterPair excitedFilter, int msiBandIndex, bool tunableFilterEngaged)
        {
            SetTunableFilterEngaged (tunableFilterEngaged);
            // The range check depends on the operator precedence of && over ||. A negative index
            // always throws, while a too-large index throws only when the tunable filter is
            // engaged. The excitedFilter argument must not be null.
            if (msiBandIndex < 0 || msiBandIndex >= excitedFilter.FilterPair.EmissionFilter.Bands.Count && tunableFilterEngaged)
            {
                throw new ArgumentException ("Emission band must be a valid index into the band list.");
            }
            m_emissionBand = msiBandIndex;
            m_excitedFilter = excitedFilter;
        }

        /// <summary>
        /// Create a spectral segment specifying which emission band to use by its wavelength group.
        /// </summary>
        /// <param name="excitedFilter">
        /// </param>
        /// <param name="group"></param>
        private void SortOut (ExcitedFilterPair excitedFilter, WavelengthGroup group)
        {
            // Choosing a band by wavelength group always implies tuning.
            SetTunableFilterEngaged (true);
            m_excitedFilter = excitedFilter;

            if (m_excitedFilter == null)
            {
                m_emissionBand = 0;
                // Combo band doesn't matter, since we are hilighting by color.
                m_group = group;
                return;
            }

            // The band is picked by group. If no band matches, FindIndex stores -1 and only the
            // group is kept.
            m_emissionBand = m_excitedFilter.FilterPair.EmissionFilter.Bands.FindIndex(
                band => group.ValueEquals (band.WavelengthGroup));
            if (m_emissionBand < 0)
                m_group = group;
        }

        #endregion

        #region Well-formedness

        /// <summary>
        /// True if this segment has a filter pair and, when tuning, a named band.
        /// </summary>
        public bool WellFormed ()
        {
            return IsWellFormed (this);
        }

        /// <summary>
        /// True if the given rules have a filter pair and, when tuning, a named band.
        /// </summary>
        public static bool IsWellFormed (SpectralSegmentRules r)
        {
            // TuningInfo is only read when engaged, because otherwise it throws.
            TunableFilterUsage usage = r.TunableFilterEngaged ? r.TuningInfo : null;
            // Well-formed means there is a filter pair and, when tuning, a band that has a
            // non-empty name.
            return r.ExcitedFilterPair != null &&
                (usage == null || (usage.Band != null && !string.IsNullOrEmpty (usage.Band.Name)));
        }

        /// <summary>
        /// True if this segment uses the same filters as the other one and, when tuning,
        /// contains every tunable filter state that the other one uses.
        /// </summary>
        public bool SpansRules (SpectralSegmentRules other)
        {
            // The filters are compared only when both sides have a filter pair. If either side
            // lacks one, only the tuning states decide.
            if (FilterPair != null && other.FilterPair != null)
            {
                // The excitation filter, the excited band index and the fixed emission filter must
                // all match; the tunable emission bands may differ.
                if (!CollectionExtensions.ValueEqualsSafe<ExcitationFilter> (FilterPair.ExcitationFilter, other.FilterPair.ExcitationFilter) ||
                    ExcitedFilterPair.ExcitedBandIndex != other.ExcitedFilterPair.ExcitedBandIndex ||
                    (FilterPair.EmissionFilter != null && other.FilterPair.EmissionFilter != null &&
                     !CollectionExtensions.ValueEqualsSafe<FixedFilter> (FilterPair.EmissionFilter.FixedFilter, other.FilterPair.EmissionFilter.FixedFilter)))
                {
                    return false;
                }
            }
            // A disengaged segment spans any other segment that passes the filter check.
            if (TunableFilterEngaged)
            {
                if (!other.TunableFilterEngaged)
                {
                    return false;
                }
                TunableFilterUsage usage = TuningInfo;
                foreach (TunableFilterState state in other.TuningInfo.States)
                {
                    // Every state of the other segment must appear in this one by value equality;
                    // the order does not matter.
                    if (!usage.States.Contains (state, new ValueEqualityComparer<TunableFilterState> ()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Equality and Cloning

        /// <summary>
        /// A copy of this object with the same ValueEquals() property to it.
        /// </summary>
        public SpectralSegmentRules DeepCopy ()
        {
            return (SpectralSegmentRules) Serializer.DeepCopyOf (this);
        }

#region IValueEqualityComparable implementation

        /// <summary>
        /// Judge whether two SpectralSegments are equivalent, e.g. capable of determining
        /// the same measurement.
        /// </summary>
        /// <returns>
        /// True if they are equal, false otherwise.
        /// </returns>
        public bool ValueEquals (SpectralSegmentRules obj)
        {
            // The tuning info is compared only when both segments are engaged, since reading it
            // otherwise would throw.
            return obj != null &&
                CollectionExtensions.ValueEqualsSafe (m_excitedFilter, obj.ExcitedFilterPair) &&
                TunableFilterEngaged == obj.TunableFilterEngaged &&
                (!TunableFilterEngaged || CollectionExtensions.ValueEqualsSafe (TuningInfo, obj.TuningInfo));
        }

#endregion



        /// <summary>
        /// True if the emission filter's ID strings are similar enough to use,
        /// and read-only.  May return false if the objects do not have emission filters.
        /// </summary>
        public bool ExcitedBandIDStringsMatch (SpectralSegmentRules other)
        {
            return NameHelpers.NamesMatch (ExcitedFilterPair.IDString, other.ExcitedFilterPair.IDString);
        }

        /// <summary>
        /// True if both the excitation and emission filter's ID strings are similar
        /// enough to use, and read-only.
        /// </summary>
        public bool FilterIDStringsMatch (SpectralSegmentRules other)
        {
            return NameHelpers.NamesMatch (FilterPair.IDString, other.FilterPair.IDString);
        }

        #endregion

        /// <summary>
        /// Human-readable form of the segment names.
        /// </summary>
        public override string ToString ()
        {
            // The excited band is appended only when the filter pair has more than one excitation
            // band, so that names stay distinct.
            if (TunableFilterEngaged && (FilterPairUtils.ExcitationBandCount (FilterPair) > 1))
                return string.Format("{0} [{1}]", PublicName, ExcitedFilterPair.ExcitedBand);
            return PublicName;
        }

        // The xmlserializable approach puts a lot of text in the file and seems to require the public api
        // setters.  We use faster, file-size-efficient IMangoSerializable instead.
        // From http://en.wikipedia.org/wiki/Object_serialization :
        //        Advantages: Good configurability Transmit data in a serial format that is easily readable by both machines and humans
        //        Disadvantages: XML still requires translation from object to byte streams, and does not solve security issues
        #region IMangoSerializable implementation

        /// <summary>
        /// Serialize the SpectralSegmentRules.
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            // Version 3: stores whether the tunable filter is engaged.
            // Version 2: switching to excited pair allows multiple excitation bands.
            ser.Serialize(3, "Current Version");
            // The write order must match the read order in Deserialize.
            ser.Serialize(TunableFilterEngaged, "TunableFilterEngaged");
            ser.Serialize(m_emissionBand, "EmissionBand");
            ser.Serialize(ExcitedFilterPair, "ExcitedBand");
            // The group is written even when a filter pair is present. It is only used when the
            // pair is null or no band matched it.
            ser.Serialize(m_group, "WavelengthGroup");
        }
        /// <summary>
        /// Deserialize the SpectralSegmentRules.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Current Version");
            if (version == 1 || version == 2 || version == 3)
            {
                // Files written before version 3 have no engaged flag stored.
                if (version < 3)
                {
                    // Before version 3 the tunable filter was always engaged.
                    SetTunableFilterEngaged (true);
                }
                else
                {
                    SetTunableFilterEngaged (ser.Deserialize<bool>("TunableFilterEngaged"));
                }
                // This index refers to the stored pair. For version 1 it is remapped below.
                m_emissionBand = ser.Deserialize<int>("EmissionBand");
                if (version < 2)
                {
                    var filter = ser.Deserialize<FilterPair>("ExcitedBand");
                    if (filter != null)
                    {
                        // A version 1 file holds a plain filter pair; it is converted, and the
                        // band index is translated into the converted pair's band list.
                        m_excitedFilter = ExcitedFilterPair.FromLegacyFilterPair (filter);
                        m_emissionBand = m_excitedFilter.FilterPair.EmissionFilter.GetBandIndex (filter.EmissionFilter.Bands[m_emissionBand]);
                    }
                    else
                        m_excitedFilter = null;
                }
                else
                    m_excitedFilter = ser.Deserialize<ExcitedFilterPair>("ExcitedBand");
                // The group is read for every version, matching the order in Serialize.
                m_group = ser.Deserialize<WavelengthGroup>("WavelengthGroup");
            }
            else
            {
                throw new ArgumentOutOfRangeException("version", string.Format("Data corruption or invalid version number.  SpectralSegmentRules has version number {0}, but this is not recognized.", version));
            }
        }
#endregion // IMangoSerializable implementation
    }
}
