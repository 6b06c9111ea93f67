/*
 * Builds a spectral library from element collections, from a list of stains, or from a legacy
 * MsiEngine library. It reads and writes its own version number ahead of the base class data.
 * Elements loaded from legacy libraries or from deserialized data pass through
 * ReportBandCountFilterTransform. That transform rebuilds single-segment stains as multi-segment
 * ones by cutting each signal along wavelength groups taken from the first element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
  /// <summary>Collection of <see cref="SpectralLibraryElement"/>s</summary>
  [MangoSerialization(SerializeAs = "SpectralLibrary")]
  public partial class SpectralLibraryFromCSL : AbstractSpectralLibrary
  {
    #region Constructors

    public SpectralLibraryFromCSL(IEnumerable<SpectralLibraryElement> elements)
    {
      // Copies the sequence into a new array once, so later changes to the source collection do
      // not reach the library.
      Elements = elements.ToArray();
    }

    public SpectralLibraryFromCSL(List<AbstractStain> stains)
    {
      ConvertToISpectralLibraryElements(stains);
    }

    #endregion

    #region Static CSL IO

    /// <summary>Splits single-segment signals into segments by wavelength groups</summary>
    static IEnumerable<SpectralLibraryElement> ReportBandCountFilterTransform(IEnumerable<SpectralLibraryElement> elements)
    {
      // An empty sequence, or one whose first item is null, is returned unchanged.
      if (elements.FirstOrDefault() == null)
        return elements;

      // Splitting is skipped when HasPreviouslyRemoveSpectralBasesScaling reports true, when the
      // first element's wavelengths are RGB, or when the first stain already has more than one
      // segment. Only the first element is inspected, so the others are taken to share its layout.
      if (HasPreviouslyRemoveSpectralBasesScaling(elements) || WavelengthsAreRGB(elements.First().Wavelengths()) || elements.First().Stain.SpectralBases.Length > 1)
        return elements;

      // Each group becomes one segment, and its length decides how many consecutive signal values
      // go into it, e.g. groups of 3 and 5 wavelengths take signal indices 0–2 and 3–7.
      List<float[]> wavelengthGroupings = elements.First().Wavelengths().GroupWavelengths().ToList();
      int idx;

      var ret = new List<SpectralLibraryElement>();
      foreach (var spectralLibElement in elements)
      {
        List<SpectralSegment> newBases = new List<SpectralSegment>();
        idx = 0;
        foreach (var grp in wavelengthGroupings)
        {
          float[] subSig = spectralLibElement.Signal().SubArray(idx, grp.Length);
          idx += grp.Length;

          SpectralSegment ElementBasis = SpectralHelpers.SpectralSegmentFromPartialInformation(grp, null, subSig);
          newBases.Add(ElementBasis);
        }
        // The new Stain copies every other property of the original and only swaps in the new
        // bases. The element is then rebuilt with its selection, default-library flag and marker.
        var replica = new Stain(spectralLibElement.Stain.Name, spectralLibElement.Stain.Date, spectralLibElement.Stain.Mode, newBases, spectralLibElement.Stain.UnitConversionTable, spectralLibElement.Stain.NativePixelUnits, spectralLibElement.Stain.Category, spectralLibElement.Stain.Color);
        ret.Add(new SpectralLibraryElement(spectralLibElement.Selected, replica, spectralLibElement.FromDefaultLibrary, spectralLibElement.Marker));
      }
      return ret;
    }

    static bool HasPreviouslyRemoveSpectralBasesScaling(IEnumerable<SpectralLibraryElement> elements)
    {
      // A stain with the default Mode counts as already handled and is not split. Otherwise the
      // answer is whether any element's table holds an optical-density entry.
      if (elements.First().Stain.Mode != default)
        return elements.Any(element => element.ScalingInfoTable.ContainsKey(EPixelUnitType.pu_OpticalDensity));

      return true;
    }

    #endregion

    #region Legacy CSL Support

    public static SpectralLibraryFromCSL FromLegacy(MsiEngine.SpectralLibrary legacyLibrary)
    {
      List<SpectralLibraryElement> theElements = new List<SpectralLibraryElement>();
      // A null legacy library yields no elements and therefore a null result, not an empty
      // library.
      if (null != legacyLibrary)
      {
        foreach (MsiEngine.SpectralLibraryElement elt in legacyLibrary)
        {
          AbstractStain stain = elt.StainFromLegacyElement();
          // Legacy entries are always marked as not coming from the default library.
          theElements.Add(new SpectralLibraryElement(elt.Selected, stain, fromDefaultLibrary: false));
        }
        theElements = ReportBandCountFilterTransform(theElements).ToList();
      }

      // Also returns null when the legacy library had no entries.
      if (theElements.Count > 0)
        return new SpectralLibraryFromCSL(theElements);
      else
        return null;
    }

    #endregion

    #region IMangoSerializable Implementation

    public override void Serialize(Serializer ser)
    {
      ser.Serialize(kCurrentVersion, kVersion);
      base.Serialize(ser);
    }

    public override void Deserialize(Serializer ser)
    {
      int theVersion = ser.Deserialize<int>(kVersion);
      switch (theVersion)
      {
        case kOldVersion1:
          // Version 1 stored the element array directly under SpectralLibKey. Version 2 hands over
          // to the base class, which reads the elements itself.
          Elements = ser.Deserialize<SpectralLibraryElement[]>(SpectralLibKey);
          break;

        case kCurrentVersion:
          base.Deserialize(ser);
          break;

        default:
          throw new ArgumentOutOfRangeException(kVersion, string.Format("SpectralLibrary.Deserialize: Obsolete version {0}", theVersion));
      }

      // Runs after either accepted branch, so libraries read from older single-segment data come
      // back split into wavelength-grouped segments.
      Elements = ReportBandCountFilterTransform(Elements).ToArray();
    }

    #region Deprecated version 1 names

    const int kOldVersion1 = 1;
    #endregion

    //Version
    const string kVersion = "SpectralLibraryVersion";
    /// <summary>
    /// Serialize writes this number before the base data, and Deserialize reads it first to choose
    /// a branch.
    /// </summary>
    const int kCurrentVersion = 2;
    #endregion
  }
}
