using System.Linq;
using Mango.Serialization;

namespace MsiEngine
{
    // Legacy (.csl) spectral library elements: these hold what the import
    // (SpectralLibraryFromCSL.FromLegacy) reads.

    /// <summary>A scaling from a spectrum's native units: value * Scales[i] + Offset.</summary>
    public class SpectrumScalingInfo : IMangoSerializable
    {
        private SpectrumScalingInfo() { }

        public SpectrumScalingInfo(float offset, float[] scales)
        {
            Offset = offset;
            Scales = scales.ToArray();
        }

        public float Offset { get; private set; }
        public float[] Scales { get; private set; }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Offset, "Offset");
            ser.Serialize(Scales, "Scales");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(SpectrumScalingInfo));
            Offset = ser.Deserialize<float>("Offset");
            Scales = ser.Deserialize<float[]>("Scales");
        }
    }

    /// <summary>A sampled spectrum: one value per wavelength.</summary>
    public class Spectrum : IMangoSerializable
    {
        private Spectrum() { }

        public Spectrum(float[] wavelengths, float[] values)
        {
            Wavelengths = wavelengths.ToArray();
            Values = values.ToArray();
        }

        public float[] Wavelengths { get; private set; }
        public float[] Values { get; private set; }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Wavelengths, "Wavelengths");
            ser.Serialize(Values, "Values");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(Spectrum));
            Wavelengths = ser.Deserialize<float[]>("Wavelengths");
            Values = ser.Deserialize<float[]>("Values");
        }
    }

    /// <summary>One named spectrum of a legacy library, with its display colour and unit scalings.</summary>
    public class SpectralLibraryElement : IMangoSerializable
    {
        private SpectralLibraryElement() { }

        public SpectralLibraryElement(string name, bool selected, Spectrum spectrum, Color color, Mango.Data.EPixelUnitType units, ConvertSpectrumScaleInfo scaleInfo)
        {
            Name = name;
            Selected = selected;
            Spectrum = spectrum;
            Color = color;
            Units = units;
            ScaleInfo = scaleInfo;
        }

        public string Name { get; private set; }
        public bool Selected { get; private set; }
        public Spectrum Spectrum { get; private set; }
        public Color Color { get; private set; }
        /// <summary>Units of the spectrum's values.</summary>
        public Mango.Data.EPixelUnitType Units { get; private set; }
        /// <summary>Scalings from those units to others.</summary>
        public ConvertSpectrumScaleInfo ScaleInfo { get; private set; }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Name, "Name");
            ser.Serialize(Selected, "Selected");
            ser.Serialize(Spectrum, "Spectrum");
            ser.Serialize(Color, "Color");
            ser.Serialize(Units, "Units");
            ser.Serialize(ScaleInfo, "ScaleInfo");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(SpectralLibraryElement));
            Name = ser.Deserialize<string>("Name");
            Selected = ser.Deserialize<bool>("Selected");
            Spectrum = ser.Deserialize<Spectrum>("Spectrum");
            Color = ser.Deserialize<Color>("Color");
            Units = ser.Deserialize<Mango.Data.EPixelUnitType>("Units");
            ScaleInfo = ser.Deserialize<ConvertSpectrumScaleInfo>("ScaleInfo");
        }
    }
}

namespace Mango.Data
{
    using System;
    using System.Linq;
    using Cyvirel.ImageMath;

    public static class LegacySpectralLibraryElementExtensions
    {
        /// <summary>
        /// A single-segment stain from a legacy element: its spectrum (no exposure times), its
        /// unit scalings, and its colour. Optical density spectra are brightfield stains, others
        /// fluorescence.
        /// </summary>
        public static AbstractStain StainFromLegacyElement(this MsiEngine.SpectralLibraryElement elt)
        {
            var segment = SpectralHelpers.SpectralSegmentFromPartialInformation(elt.Spectrum.Wavelengths, null, elt.Spectrum.Values);
            var table = new UnitConversionTable();
            table[elt.Units] = new LinearScaleInfo<double>(0, elt.Spectrum.Wavelengths.Select(w => 1d).ToArray());
            if (elt.ScaleInfo != null)
                foreach (var (unit, info) in elt.ScaleInfo)
                    table[unit] = new LinearScaleInfo<double>(info.Offset, info.Scales.Select(s => (double)s).ToArray());
            var mode = elt.Units.BaseUnitType() == EPixelUnitType.pu_OpticalDensity ? EImagingMode.im_Brightfield : EImagingMode.im_Fluorescence;
            var color = System.Drawing.Color.FromArgb(elt.Color.Red, elt.Color.Green, elt.Color.Blue);
            return new Stain(elt.Name, DateTime.MinValue, mode, new[] { segment }, table, elt.Units, string.Empty, string.Empty, color);
        }
    }
}
