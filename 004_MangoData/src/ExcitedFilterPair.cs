using System.Linq;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Resources;
using Mango.Serialization;

namespace Mango.Data {
  /// <summary>
  /// Saves the relationship between a FilterPair and an excited band
  /// </summary>
  /// <remarks>
  /// Used by FilterPairSelectionView to store a particular excited band/filter pair
  /// </remarks>
  public partial class ExcitedFilterPair: IMangoSerializable, IDeepCopyable<ExcitedFilterPair>, IValueEqualityComparable<ExcitedFilterPair> {
    const int kCurrentVersionNumber = 1;
    /// <summary>
    /// Contains fixed excitation and emission filters with dichroic
    /// </summary>
    /// <remarks>
    /// This is usually an arbitrarily chosen FilterPair that has a single-band excitation filter.
    /// </remarks>
    FilterPair mFilterPair;
    /// <summary>
    /// Excited band index within excitation filter
    /// </summary>
    int mExcitedBandIndex;
    /// <summary>
    /// Makes a new Excited Filter Pair instance
    /// </summary>
    public ExcitedFilterPair(FilterPair fp, int excitationIndex) {
      _SetFilterPair(fp);
      _SetExcitedBandIndex(excitationIndex);
    }
    /// <summary>
    /// Makes a new Excited Filter Pair instance
    /// </summary>
    public ExcitedFilterPair(FilterPair fp, string excitedBandName) {
      _SetFilterPair(fp);
      // The index is the first band name that matches; if none matches it is -1, and ExcitedBand
      // and ExcitedWavelengthRange will then throw when read.
      _SetExcitedBandIndex( fp.ExcitationFilter.BandNames.ToList().FindIndex( a => NameHelpers.NamesMatch(a, excitedBandName)));
    }

    static string FilterPairIDStringFormat = @"{0}: {1}";

    /// <summary>
    /// We need to be selective about how FilterPairs and ExcitedFilterPairs
    /// are controlled in the application.  FilterPair handles filter
    /// selection of the filter sets, which is complicated and separate
    /// in itself.  ExcitedFilterPair handles selection of an excited
    /// band and related filter parameters.  The filter set itself
    /// is going to be selected to enable multiple excited bands, so
    /// the filter set will have multiple bands within the excitation 
    /// filter.  Hence, we extend the definition of an ExcitedFilterPair
    /// to keep track of only a single excitation band (though the 
    /// excitation filter specifies 1+ bands).  For UI purposes when
    /// acquiring an image, only the ExcitedFilterPair will be required.
    /// When filtering, the entire FilterPair will be required.
    /// </summary>
    public FilterPair FilterPair {
      get { return mFilterPair; }
    }
    void _SetFilterPair(FilterPair a) { mFilterPair = a; }

    public int ExcitedBandIndex {
      get { return mExcitedBandIndex; }
    }
    void _SetExcitedBandIndex(int a) {
      mExcitedBandIndex = a;
    }

    public string ExcitedBand {
      get {
        return FilterPair.ExcitationFilter.BandNames[ExcitedBandIndex];
      }
    }
    public IRange<float> ExcitedWavelengthRange {
      get {
        return FilterPair.ExcitationFilter.FixedFilter.TransmissionBands[ExcitedBandIndex];
      }
    }
    public IRange<float> ExcitedEmissionBand {
      get {
        SerializableRange<float>[] ex = FilterPair.ExcitationFilter.FixedFilter.TransmissionBands;
        SerializableRange<float>[] em = FilterPair.EmissionFilter.FixedFilter.TransmissionBands;
        // A single shared band serves as both excitation and emission; otherwise the emission band
        // is the first one lying wholly above the excited band's upper edge, and First throws if
        // there is none.
        return ex.SequenceEqualSafe(em) && ex.Length == 1 ? ex[0]
          : em.First(a => a.Min > ExcitedWavelengthRange.Max); //Probably wrong, but fine for 0361 and 0362
      }
    }

    /// <summary>
    /// Returns a string that can be used to uniquely determine the filter pair.
    /// </summary>
    public string IDString {
      get {
        return string.Format(FilterPairIDStringFormat, ExcitedBand, FilterPair.IDString);
      }
    }

    /// <summary>
    /// An excitation filter ID string that corresponds to the range of the excited band
    /// </summary>
    public string ExcitedFilterIDString {
      get {
        return string.Format(FilterPairIDStringFormat, ExcitedBand, FilterPair.ExcitationFilter.FixedFilter.ID);
      }
    }

    /// <summary>
    /// Converts a FilterPair with implicit excitation bands to an ExcitedFilterPair
    /// </summary>
    /// <param name="fp"></param>
    /// <returns></returns>
    public static ExcitedFilterPair FromLegacyFilterPair(FilterPair fp) {
      if (fp == null) { return null; }
      int bandIndex = 0;

      // Legacy cubes are matched by IDString and replaced by their multi-band filter pair, with
      // the band index chosen to select the band that the legacy ID named.
      if (fp.IDString == FilterFileMakerHelper.SemrockCALI0359AsDAPI.IDString) {
        // Old single cube, filters bands for DAPI, FITC (ignored), and RED
        fp = FilterFileMakerHelper.SemrockCALI0359;
        bandIndex = 0;
      } else if (fp.IDString == FilterFileMakerHelper.SemrockCALI0360AsCy5.IDString) {
        // Old single cube, filters bands for DAPI (ignored), and Cy5 
        fp = FilterFileMakerHelper.SemrockCALI0360;
        bandIndex = 1;
      } else if (fp.IDString == FilterFileMakerHelper.SemrockCALI0361AsOpal570.IDString) {
        // Old single cube, filter bands for DAPI (ignored), and Opal 570
        fp = FilterFileMakerHelper.SemrockCALI0361;
        bandIndex = 1;
      } else if (fp.IDString == FilterFileMakerHelper.SemrockCALI0362AsOpal620.IDString) {
        // Old single cube, filter bands for DAPI (ignored), and Opal 620
        fp = FilterFileMakerHelper.SemrockCALI0362;
        bandIndex = 1;
      } else if (fp.IDString == FilterFileMakerHelper.SemrockCALI0363.IDString) {
        // Old single cube, filter bands DAPI, Cy5.5
        fp = FilterFileMakerHelper.SemrockCALI0363;
        bandIndex = 0;
      }

      // A FilterPair that matches no legacy ID is kept as it is, with band 0 as the excited band.
      return new ExcitedFilterPair(fp, bandIndex);
    }

    /// <summary>
    /// Returns an array of excited band IDString's, one for each excitation band.
    /// </summary>
    public static string[] AllExcitedBandIDStrings( FilterPair fp ) {
      // Each entry has the same form as IDString, so the result can be compared with the IDString
      // of an ExcitedFilterPair built on this same FilterPair.
      return fp.ExcitationFilter.BandNames.Select( a=> string.Format( FilterPairIDStringFormat, a, fp.IDString )).ToArray();
    }

    /// <summary>
    /// Deep copies this instance
    /// </summary>
    public ExcitedFilterPair DeepCopy() {
      return (ExcitedFilterPair)Mango.Serialization.Serializer.DeepCopyOf(this);
    }

    /// <summary>
    /// Determines value equality.
    /// </summary>
    /// <param name="other">The object being compared to.</param>
    public bool ValueEquals(ExcitedFilterPair other) {
      // Both the band index and the filter pair must match. A null argument throws here instead of
      // returning false.
      if (ExcitedBandIndex == other.ExcitedBandIndex) {
        return FilterPair.ValueEquals(other.FilterPair);
      }
      return false;
    }

    /// <summary>
    /// Serialize the class
    /// </summary>
    public void Serialize(Mango.Serialization.Serializer s) {
      // The field order here must match the order that Deserialize reads them back in.
      s.Serialize(kCurrentVersionNumber, Strings.k_VersionNumberName);
      s.Serialize(ExcitedBandIndex, Strings.k_ExcitedBandIndexName);
      s.Serialize(FilterPair, Strings.k_FilterPairName);
    }

    /// <summary>
    /// Deserialize the class
    /// </summary>
    public void Deserialize(Mango.Serialization.Serializer s) {
      int version = s.Deserialize<int>(Strings.k_VersionNumberName);
      // Only version 1 is read; any other version throws so that an unknown layout is never read.
      if (version == kCurrentVersionNumber) {
        _SetExcitedBandIndex(s.Deserialize<int>(Strings.k_ExcitedBandIndexName));
        _SetFilterPair(s.Deserialize <FilterPair>(Strings.k_FilterPairName));

      } else {
        throw SerializerUtilities.MakeBadVersionException(this, version, k_ClassVersionMismatchIdentifier );
      }
    }
  }
}
