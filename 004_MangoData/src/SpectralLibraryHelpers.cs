/*
 * Static helpers for spectral library elements and whole libraries. ComputePureSpectrum removes a
 * scaled estimate of one known component from a mixed signal in normalized counts and returns the
 * non-negative residual as a new selected stain, split along the mixed element's spectral bases.
 * The comparison helpers build on ElementsMatch, which tests name, spectral values and color
 * according to MatchType flags. FindMatchingElement returns the first match in a library, and the
 * presence checks run in both directions to decide whether two libraries agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data
{
  /// <summary>Helper functions to work with Spectral Libraries.</summary>
  public class SpectralLibraryHelpers
  {
    /// <summary>
    /// Attempts to calculate a pure spectrum from a mixed spectrum and the first component of a spectrum library.
    /// The residual of the mixed signal after removing the scaled pure component is returned as a new element.
    /// </summary>
    public static SpectralLibraryElement ComputePureSpectrum(SpectralLibraryElement mixed, SpectralLibraryElement pure, double scale, string name, Color color)
    {
      // The mixed element must be compatible with the pure element's bases so that the two signals
      // can be combined index by index.
      if (!mixed.IsCompatibleWith(pure.Stain.SpectralBases))
        throw new InvalidOperationException("MsiEngine.ComputePureSpectrum: Calling SpectralLibraryElement must be compatible with the SpectralBasis of the Linux spectral library element.");

      //pixel unit mangement
      double[] mixedModSignal = mixed.Signal(EPixelUnitType.pu_NormalizedCounts);
      double[] pureModSignal = pure.Signal(EPixelUnitType.pu_NormalizedCounts);
      // Both signals are taken in normalized counts. A null for either means no conversion was
      // available, and this throws.
      if (mixedModSignal == null || pureModSignal == null)
        throw new InvalidOperationException("MsiEngine.ComputePureSpectrum: Unable to acquire th signal of the mixed or pure element in at least one unit type.");

      var componentSignatures = new List<double[]>();
      componentSignatures.Add(pureModSignal);

      // Siphon out the pure spectrum
      Pair<double[], double[]> results = Cyvirel.ImageMath.ComputePureSpectrum.Compute(mixedModSignal, componentSignatures, false, 100);
      // Only the second result array is used, indexed alongside the mixed signal, so it holds one
      // value per channel. The next step multiplies it by scale in place.
      var componentABVs = results.Second;

      //apply the scaling
      ArrayUtil.Transform<double>(componentABVs, componentABV => (componentABV * scale));

      // compute the residual
      double[] thePs = mixedModSignal.Select((m, i) => Math.Max(0, m - componentABVs[i])).ToArray();
      // Each residual value is the mixed value minus the scaled component, clamped at zero. For
      // example, mixed 0.8 with component 0.4 and scale 1.5 gives max(0, 0.8 − 0.6) = 0.2, while
      // scale 2.5 gives 0. Unwind of the mixed element's native-to-normalized-counts conversion
      // then maps the residual out of normalized counts.
      thePs = mixed.ConversionToUnits(EPixelUnitType.pu_NormalizedCounts).Unwind(thePs);
      float[] finalps = thePs.Select(a => (float)a).ToArray();

      // The flat residual is cut back into segments sized by each basis's Exposure length. For
      // example, lengths 4 and 6 give slices from index 0 to 4 and from 4 to 10.
      int idx = 0;
      var newBases = new List<SpectralSegment>();
      foreach (SpectralSegmentBasis basis in mixed.Stain.SpectralBases)
      {
        int levelBreak = basis.Exposure.Length;
        var segment = finalps.Slice(idx, idx + levelBreak);
        idx += levelBreak;

        var newBasis = new SpectralSegment(basis, segment);
        newBases.Add(newBasis);
      }

      // The new stain takes its name and color from the arguments and the current time as its
      // date. Its mode, unit table, native units and category come from the mixed element. It is
      // returned selected and not from the default library.
      var result = new Stain(name, DateTime.Now, mixed.Stain.Mode, newBases, mixed.Stain.UnitConversionTable, mixed.Stain.NativePixelUnits, mixed.Stain.Category, color);
      return new SpectralLibraryElement(true, result, false);
    }

    #region Value Comparison

    /// <summary>
    /// Flags to control matching for library comparison
    /// </summary>
    [Flags]
    public enum MatchType
    {
      ByName = 1,
      ByValue = 2,
      ByColor = 4,
      /// <summary>
      /// Combines the three flags 1, 2 and 4.
      /// </summary>
      ByEveryting = 7
    }

    public static bool EntriesMatch(AbstractSpectralLibrary lib1, AbstractSpectralLibrary lib2, MatchType matchType)
    {
      // Checking both directions requires every entry on each side to find some match. Duplicates
      // are not counted, so a library with two equal entries matches one with a single such entry.
      return AllEntriesPresent(lib1, lib2, matchType) && AllEntriesPresent(lib2, lib1, matchType);
    }

    public static bool AllEntriesPresent(AbstractSpectralLibrary sub, AbstractSpectralLibrary super, MatchType matchType)
    {
      foreach (var entry in sub)
        if (FindMatchingElement(entry, super, matchType) == null)
          return false;

      return true;
    }

    public static bool SelectionsMatch(AbstractSpectralLibrary lib1, AbstractSpectralLibrary lib2, MatchType matchType)
    {
      return AllSelectionsPresent(lib1, lib2, matchType) && AllSelectionsPresent(lib2, lib1, matchType);
    }

    public static bool AllSelectionsPresent(AbstractSpectralLibrary lib1, AbstractSpectralLibrary lib2, MatchType matchType)
    {
      foreach (var elt in lib1)
      {
        if (!elt.Selected)
          continue;

        // Only the first matching element in lib2 is considered. If that one is unselected the
        // check fails, even when a later match is selected.
        SpectralLibraryElement match = FindMatchingElement(elt, lib2, matchType);
        if (match == null || !match.Selected)
          return false;
      }

      return true;
    }

    protected static SpectralLibraryElement FindMatchingElement(SpectralLibraryElement elt, AbstractSpectralLibrary lib, MatchType matchType)
    {
      // Returns the first element in library order that matches, or null when none does.
      foreach (var comparee in lib)
      {
        if (!ElementsMatch(comparee, elt, matchType))
          continue;

        return comparee;
      }

      return null;
    }

    public static bool ElementsMatch(SpectralLibraryElement elt1, SpectralLibraryElement elt2, MatchType matchType)
    {
      // A zero mask requests no checks and matches anything, while a mask with none of the known
      // bits set never matches.
      if (matchType == 0)
        return true;

      if ((matchType & MatchType.ByEveryting) == 0)
        return false;

      // Names are compared without regard to case, through ToLowerInvariant.
      if ((matchType & MatchType.ByName) != 0 && (elt1.Stain.Name.ToLowerInvariant() != elt2.Stain.Name.ToLowerInvariant()))
        return false;

      if ((matchType & MatchType.ByValue) != 0)
      {
        // Value matching needs equal basis definitions, compared with the value-equality comparer,
        // and identical signal values.
        if (!elt1.Stain.SpectralBases.SequenceEqualSafe(elt2.Stain.SpectralBases, new ValueEqualityComparer<SpectralSegmentBasis>()) ||
            !elt1.Stain.Signal.SequenceEqualSafe(elt2.Stain.Signal))
          return false;
      }

      if ((matchType & MatchType.ByColor) != 0)
      {
        if (!elt1.Stain.Color.Equals(elt2.Stain.Color))
          return false;
      }

      return true;
    }

    #endregion
  }
}
