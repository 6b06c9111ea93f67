/*
 * Holds spectral library elements and checks them whenever a library is built or read from disk.
 * ValidateWellFormed first checks each element's stain on its own. It then descends through
 * spectral segments, filter pairs, excitation and emission filters, fixed filters and bands,
 * checking counts, ordering and value ranges. Finally every element's spectral bases are compared
 * with those of the first element. Every check goes through Validate, so the first failure throws
 * an ArgumentException carrying its message and stops the rest. Serialization writes a version tag
 * before the base class data, under the same name as the SerializeAs attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Serialization;
using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// All the information needed to create pixel data and to describe 
    /// how to use that data is kept in the following structure.
    /// </summary>
    [MangoSerialization(SerializeAs = "SpectralLibraryWithBands")]
    public partial class SpectralLibrary : AbstractSpectralLibrary
    {
        #region Constructors
        /// <summary></summary>
        public SpectralLibrary(List<AbstractStain> stains)
        {
            // Validation runs after conversion, so an ill-formed set of stains makes the
            // constructor throw instead of yielding a library.
            ConvertToISpectralLibraryElements(stains);
            ValidateWellFormed();
        }

        /// <summary>
        /// Construct a SpectralLibrary from already converted stains.
        /// </summary>
        public SpectralLibrary(IEnumerable<SpectralLibraryElement> elements)
        {
            // ToArray fixes the sequence before checking. An empty sequence fails later at
            // Elements[0] in ValidateCompatibility.
            Elements = elements.ToArray();
            ValidateWellFormed();
        }
        #endregion
        /// <summary>
        /// Serialize to disk.
        /// </summary>
        /// <param name="path">Path to file.</param>
        public void SerializeToFile(string path)
        {
            Serializer.SerializeToFile(path, this, "SpectralLibraryWithBands");
        }

        /// <summary>
        /// Deserialize from disk.
        /// </summary>
        /// <param name="path">Path to file.</param>
        public static SpectralLibrary DeserializeFromFile(string path)
        {
            var ret =  Serializer.DeserializeFromFile<SpectralLibrary>(path, "SpectralLibraryWithBands");
            // A file that loads but breaks any rule throws here instead of being returned.
            ret.ValidateWellFormed();
            return ret;
        }

        /// <summary>
        /// Tests whether this SpectralLibrary is valid.
        /// Throws an exception if it is not.
        /// </summary>
        public override void ValidateWellFormed()
        {
            // Per-element shape checks come before the cross-element compatibility check.
            foreach(var element in this.Elements)
                ValidateWellFormed(element);
            ValidateCompatibility();
        }

        static void ValidateWellFormed(SpectralLibraryElement element)
        {
            ValidateWellFormed(element.Stain);
        }

        public static void ValidateWellFormed(AbstractStain stain)
        {
            // Brightfield stains must reach optical density and fluorescence stains normalized
            // counts, either as their native unit or through the conversion table. An unknown mode
            // already fails the first check.
            Validate(stain.Mode != EImagingMode.im_Unknown,
                     "Unknown imaging mode");
            switch(stain.Mode)
            {
            case(EImagingMode.im_Brightfield):
                Validate(stain.NativePixelUnits == EPixelUnitType.pu_OpticalDensity ||
                         stain.UnitConversionTable.ContainsKey(EPixelUnitType.pu_OpticalDensity),
                         "No transform for the imaging unit");
                break;
            case(EImagingMode.im_Fluorescence):
                Validate(stain.NativePixelUnits == EPixelUnitType.pu_NormalizedCounts ||
                         stain.UnitConversionTable.ContainsKey(EPixelUnitType.pu_NormalizedCounts),
                         "No transform for the imaging unit");
                break;
            default:
                Validate(false, "Unknown imaging mode encountered in switch");
                break;
            }

            float[] natSig = stain.Signal;
            Validate(natSig != null, "missing signal");
            // Every unit the table yields a non-null entry for must have one scale factor per
            // native signal value. For example, a 16-value signal needs 16 factors.
            if (stain.UnitConversionTable != null)
                foreach (var pixelType in Enum.GetValues(typeof(EPixelUnitType)).Cast<EPixelUnitType>())
                {
                    var table = stain.UnitConversionTable[pixelType];
                    if (table != null)
                        Validate(table.ScaleFactors.Length == natSig.Length, "incorrect scaling factors");
                }
            // Stain segments are checked directly. Any other stain is cast to MultiSignalStain and
            // its segment lists are flattened, so a stain of another type fails the cast with an
            // InvalidCastException.
            if (stain is Stain asCrassStain)
                foreach (var segment in asCrassStain.SpectralSegments) ValidateWellFormed(segment);
            else
                foreach (var segment in ((MultiSignalStain)stain).SpectralSegmentsList.SelectMany(i => i)) ValidateWellFormed(segment);
        }

        static void ValidateWellFormed(SpectralSegment segment)
        {
            FilterPair filterPair = segment.FilterPair;
            Validate(filterPair != null, "spectral elements missing filter pair");
            ValidateWellFormed(filterPair);

            Validate(segment.Signal != null, "spectral elements missing signal");
            Validate(segment.Exposure != null, "spectral elements missing exposure times");
            // After this, signal and exposure counts match, and the following branch ties both to
            // the wavelength count.
            Validate(segment.Signal.Length == segment.Exposure.Length,
                     "spectral elements have a different number of signals and exposure times");

            // With the tunable filter engaged, the expected wavelengths come from the emission
            // filter band selected by TuningInfo.BandIndex. Otherwise the segment's own
            // Wavelengths are used.
            if (segment.TunableFilterEngaged)
            {
                var wavelengths = 
                    filterPair.EmissionFilter.Bands[
                        segment.TuningInfo.BandIndex].WavelengthGroup.Wavelengths;
                Validate(wavelengths != null, "a tunable filter is missing wavelengths");
                Validate(wavelengths.Length == segment.Exposure.Length, 
                         "spectral elements have a different number of signals and wavelengths");
            }
            else
            {
                Validate(segment.Wavelengths.Length == segment.Exposure.Length,
                         "spectral elements have a different number of signals and wavelengths");
            }
        }

        static void ValidateWellFormed(FilterPair filter)
        {
            Validate(!String.IsNullOrEmpty(filter.DisplayName), "messed up excitation filter");
            Validate(!String.IsNullOrEmpty(filter.IDString), "missing or messed up ID");
            Validate(filter.ExcitationFilter != null, "messed up excitation filter");
            Validate(filter.EmissionFilter != null, "messed up emission filter");

            ValidateWellFormed(filter.ExcitationFilter);
            ValidateWellFormed(filter.EmissionFilter);
        }

        static void ValidateWellFormed(ExcitationFilter filter)
        {
            ValidateWellFormed(filter.FixedFilter);
        }

        static void ValidateWellFormed(EmissionFilter filter)
        {
            ValidateWellFormed(filter.FixedFilter);
            foreach (var band in filter.Bands)
                ValidateWellFormed(band, filter.FixedFilter.TransmissionBands);
        }

        static void ValidateWellFormed(FixedFilter filter)
        {
            Validate(!String.IsNullOrEmpty(filter.ID), "fixed filter has a missing ID");
            Validate(!String.IsNullOrEmpty(filter.Manufacturer), "fixed filter has a missing manufacturer");
            Validate(!String.IsNullOrEmpty(filter.Name), "fixed filter has a missing name");
            Validate(!String.IsNullOrEmpty(filter.PartNumber), "fixed filter has a missing part number");

            // Min must be strictly below Max, so a zero-width band such as 500 to 500 fails.
            foreach (var range in filter.TransmissionBands)
            {
                Validate(range.Min < range.Max, "an empty transmissin band has been included");
            }
        }

        static void ValidateWellFormed(Band band, SerializableRange<float>[] transmissionBands)
        {
            // Checked before band.Name is read, so a missing band gives this message rather than a
            // null reference error.
            Validate(band != null, "missing band on a filter that expected one");
            Validate(!String.IsNullOrEmpty(band.Name), "missing band name");

            var wls = band.WavelengthGroup.Wavelengths;
            // Wavelengths must rise strictly and be exact multiples of 10. For example, 500, 510,
            // 520 passes, 500, 505 fails the multiple rule, and 510, 500 fails the ordering rule.
            for (int i = 0; i < wls.Length; ++i)
            {
                float wl = wls[i];
                if (i > 0) Validate(wl > wls[i - 1], "invalid wavelength list");
                Validate(wl % 10 == 0, "image wavelengths must be multiples of 10");
            }

            Validate(band.HomeWavelength % 10 == 0,
                     "image wavelengths must be multiples of 10");

            // A state may omit retardances. When present, there may be at most two, each within
            // the range -0.75 to 1.25.
            foreach (var tfs in band.WavelengthGroup.TunableFilterStates)
            {
                if (tfs.Retardances != null)
                {
                    Validate(tfs.Retardances.Length <= 2,
                             "only 2 retardances are supported");
                    Range<float> wlRangeAllowed =
                        new Range<float>(-0.75f,
                                         1.25f);
                    foreach (var retardance in tfs.Retardances)
                       Validate(wlRangeAllowed.Contains(retardance),
                                "a tunable filter retardance value is out of range");
                }
            }
        }

        void ValidateCompatibility()
        {
            // The first element is the reference, and the reason returned by IsCompatibleWith
            // becomes the exception message. A one-element library skips the loop.
            SpectralSegmentBasis[] firstBases = Elements[0].Stain.SpectralBases;

            foreach (var element in Elements.Skip(1))
            {
                string reason;
                bool compatible = firstBases.IsCompatibleWith(element.Stain.SpectralBases, out reason);
                Validate(compatible, reason);
            }
        }

        static void Validate(bool cond, string msg)
        {
            if (!cond) throw new ArgumentException(msg);
        }

        #region Serialization

        /// <summary>
        /// Serialization.
        /// </summary>
        override public void Serialize(Serializer ser)
        {
            // Deserialize reads this version tag before handing the rest of the stream to the base
            // class.
            ser.Serialize(1, "SpectralLibraryWithBands_Version");
            base.Serialize(ser);
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        override public void Deserialize(Serializer ser)
        {
            int SpectralLibraryWithBands_Version =
                ser.Deserialize<int>("SpectralLibraryWithBands_Version");
            base.Deserialize(ser);
        }

        #endregion
    }
}
