/*
 * Wraps one stain as a library entry that also carries a selection flag, an adaptive flag, an
 * optional marker, a default-library flag and a unit conversion table taken from the stain at
 * construction. Signal requests start from the raw stain signal and go through ConversionToUnits,
 * which picks a scaler from the table. The result can then be split into segments along the
 * stain's spectral bases. Equality compares the flags, the stain and the table by value. Deep
 * copies are made by a serializer round trip, so Serialize and Deserialize must cover every field
 * that should survive a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
  /// <summary>
  /// A <see cref="SpectralLibraryElement"/> encapsulates a <see cref="Stain"/> with additional information.
  /// This includes selection status, adaptive status, marker and the unit conversion table.
  /// </summary>
  [MangoSerialization(SerializeAs = "SpectralLibraryElement")]
  public partial class SpectralLibraryElement : IConvertiblePixelUnits, IValueEqualityComparable<SpectralLibraryElement>, IMangoSerializable, IDeepCopyable<SpectralLibraryElement>
  {
    /// <summary>
    /// The stain must be non-null because its UnitConversionTable is read here to fill
    /// ScalingInfoTable. Adaptive is not a parameter and starts false.
    /// </summary>
    public SpectralLibraryElement(bool selected, AbstractStain stain, bool fromDefaultLibrary, string marker = null)
    {
      Selected = selected;
      SetStain(stain);
      SetScalingInfoTable(stain.UnitConversionTable);
      SetFromDefaultLibrary(fromDefaultLibrary);
      Marker = marker;
    }

    //selected
    bool _selected;
    public bool Selected
    {
      get { return _selected; }
      set { _selected = value; }
    }

    //adaptive
    bool _adaptive;
    public bool Adaptive
    {
      get { return _adaptive; }
      set { _adaptive = value; }
    }

    //staining
    AbstractStain _stain;
    public AbstractStain Stain
    {
      get { return _stain; }
    }

    void SetStain(AbstractStain a)
    {
      _stain = a;
    }

    //marker
    string _marker;
    public string Marker
    {
      get { return _marker; }
      set { _marker = value; }
    }

    //display name
    public string Name
    {
      get
      {
        // Uses the stain's category as the label and falls back to the stain name when the
        // category is null or empty. A non-empty marker is put in front with a space, e.g. marker
        // "M1" and category "Nuclear" give "M1 Nuclear".
        var category = string.IsNullOrEmpty(Stain.Category) ? Stain.Name : Stain.Category;
        if (string.IsNullOrEmpty(Marker))
          return category;
        else
          return $"{Marker} {category}";
      }
    }

    //from the default library
    bool _fromDefaultLibrary;
    public bool FromDefaultLibrary
    {
      get { return _fromDefaultLibrary; }
    }

    void SetFromDefaultLibrary(bool a)
    {
      _fromDefaultLibrary = a;
    }

    #region IConvertiblePixelUnits Implementation

    public EPixelUnitType NativePixelUnits
    {
      get { return Stain.NativePixelUnits; }
    }

    /// <summary>Lookup table of <see cref="ILinearScaleInfo{T}"/> for the accessible unit conversions.</summary>
    UnitConversionTable _scalingInfoTable;
    public UnitConversionTable ScalingInfoTable
    {
      get { return _scalingInfoTable; }
    }

    void SetScalingInfoTable(UnitConversionTable a)
    {
      _scalingInfoTable = a;
    }

    #endregion

    /// <summary>Returns scale information that will transform data in the <see cref="NativePixelUnits"/> to those in the <code>toUnits</code>. Null if not available.</summary>
    public ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toUnits)
    {
      //make sure it's available
      ILinearScaleInfo<double> rt = null;
      // The table is consulted first and may be absent, in which case the lookup is skipped.
      if (ScalingInfoTable != null)
        rt = ScalingInfoTable.ConversionToUnits(toUnits);
      // On a miss, a request for the native units still succeeds with a scaler from NullScalerFor
      // on the stain signal. A miss for any other unit type returns null.
      if (rt == null && toUnits == NativePixelUnits)
        rt = LinearScaleInfoExtensions.NullScalerFor(Stain.Signal);

      return rt;
    }

    public bool IsCompatibleWith(ICubeInfo cubeInfo)
    {
      return IsCompatibleWith(cubeInfo.SpectralSegments);
    }

    public bool IsCompatibleWith<T>(IEnumerable<T> rules) where T : SpectralSegmentRules
    {
      return StainExtensions.IsCompatibleWith(Stain.SpectralBases, rules);
    }

    public List<float[]> WavelengthGroups()
    {
      // Returns null rather than an empty list when the stain or its bases are missing, so callers
      // must check.
      if (this.Stain != null && this.Stain.SpectralBases != null)
        return StainExtensions.WavelengthGroups(this.Stain.SpectralBases).ToList();
      else
        return null;
    }

    public float[] Wavelengths()
    {
      if (this.Stain != null && this.Stain.SpectralBases != null)
        return StainExtensions.Wavelengths(this.Stain.SpectralBases);
      else
        return null;
    }

    /// <summary>
    /// Splits the unit-converted signal into one array per spectral basis, and returns null
    /// whenever Signal(units) is null.
    /// </summary>
    public List<double[]> SignalGroups(EPixelUnitType units)
    {
      var aSignal = Signal(units);
      if (aSignal == null)
        return null;
      else
        return Mango.Data.SpectralHelpers.BreakToSegments(aSignal, Stain.SpectralBases);
    }

    public double[] Signal(EPixelUnitType units)
    {
      var signal = this.Signal();
      if (signal == null)
        return null;

      // Null is returned both when the stain has no signal and when no conversion to the requested
      // units exists, so a null result does not tell which step failed.
      var scale = this.ConversionToUnits(units);
      if (scale == null)
        return null;

      //scale the values to the units
      return scale.Apply(signal);
    }

    public float[] Signal()
    {
      if (this.Stain != null)
        return Stain.Signal;
      else
        return null;
    }

    public override string ToString()
    {
      return base.ToString() + ":" + Name;
    }

    #region IValueEqualityComparable<SpectralLibraryElement> Implementation

    /// <summary>
    /// Value-based equality.  Equality of selected value, adaptive value, stain, default library flag and scaling table.
    /// </summary>
    public bool ValueEquals(SpectralLibraryElement other)
    {
      // Every listed member must match. Marker is not part of the comparison, so elements that
      // differ only by marker compare equal.
      if (other != null && //not null
        other.Selected == this.Selected && //same selection
        other.Adaptive == this.Adaptive && //same adaptive
        other.Stain.ValueEqualsSafe(this.Stain) && //same staining
        other.FromDefaultLibrary == this.FromDefaultLibrary && //same default library
        this.Stain.ValueEqualsSafe(other.Stain) &&
        this.ScalingInfoTable.ValueEqualsSafe(other.ScalingInfoTable))
        return true;

      return false;
    }

    #endregion

    #region IDeepCopyable<SpectralLibraryElement> Implementation

    /// <summary>
    /// Copies by serializing and deserializing this element, so only state written in Serialize
    /// survives. The as-cast yields null if the serializer returns another type.
    /// </summary>
    public SpectralLibraryElement DeepCopy()
    {
      //perform deep copy through serialization
      return Serializer.DeepCopyOf(this) as SpectralLibraryElement;
    }

    #endregion

    #region IMangoSerializable Implementation

    /// <summary>
    /// Always writes the current version and every field under its named key, so the output is read
    /// back through the version 3 branch of Deserialize.
    /// </summary>
    public void Serialize(Serializer ser)
    {
      ser.Serialize(kCurrentVersion, kVersion);
      ser.Serialize(Marker, kMarker);
      ser.Serialize(Adaptive, kAdaptive);
      ser.Serialize(Selected, kSelected);
      ser.Serialize(FromDefaultLibrary, kFromDefaultLibrary);
      ser.Serialize(Stain, kStain);
      ser.Serialize(ScalingInfoTable, kScalingInfoTable);
    }

    public void Deserialize(Serializer ser)
    {
      int theVersion = ser.Deserialize<int>(kVersion);

      // The version cases fall through from newest to oldest with goto case. Version 3 reads
      // Marker and continues, version 2 starts at Adaptive and does not set Marker, and version 1
      // reads only the shared fields and does not set Adaptive. Any other number throws.
      switch (theVersion)
      {
        case kCurrentVersion:
          Marker = ser.Deserialize<string>(kMarker);
          goto case kOldVersion2;

        case kOldVersion2:
          Adaptive = ser.Deserialize<bool>(kAdaptive);
          goto case kOldVersion1;

        case kOldVersion1:
          Selected = ser.Deserialize<bool>(kSelected);
          SetFromDefaultLibrary(ser.Deserialize<bool>(kFromDefaultLibrary));
          SetStain(ser.Deserialize<AbstractStain>(kStain));
          SetScalingInfoTable(ser.Deserialize<UnitConversionTable>(kScalingInfoTable));
          break;
        default:
          throw new ArgumentOutOfRangeException(string.Format("LibraryElement.Deserialize: Obsolete version {0}", theVersion));
      }
    }

    #region Deprecated version 2 names
    const int kOldVersion2 = 2;
    #endregion

    #region Deprecated version 1 names
    const int kOldVersion1 = 1;
    #endregion

    const string kAdaptive = "Adaptive";
    const string kMarker = "Marker";

    const string kVersion = "SpectralLibraryElementVersion";
    /// <summary>
    /// Raising this needs a new case in Deserialize that falls through to the previous one, or data
    /// written at the new version will throw on reading.
    /// </summary>
    const int kCurrentVersion = 3;
    const string kSelected = "Selected";
    const string kStain = "Stain";
    /// <summary>
    /// The stored key text differs from the property name. Changing it would stop previously
    /// written data from being found under this key.
    /// </summary>
    const string kFromDefaultLibrary = "DefaultLibraryInSystemData";
    const string kScalingInfoTable = "ScalingInfoTable";

    #endregion
  }
}
