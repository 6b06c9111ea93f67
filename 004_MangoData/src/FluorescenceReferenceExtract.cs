using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Drawing;

namespace Mango.Data
{
    /// <summary>
    /// Data from a FluorescenceReference that is in memory, for processing.
    /// </summary>
    public class FluorescenceReferenceExtract : FenteRia.IValueEqualityComparable<FluorescenceReferenceExtract>
    {
        /// <inheritdoc cref="FluorescenceReference.AcquiredTime"/>
        public DateTime AcquiredTime { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.Array"/>
        public byte[,] Array { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.CentralSignalLevel"/>
        public float CentralSignalLevel { get; private set; }
        /// <inheritdoc
        /// cref="FluorescenceReference.ShadingCompensationLevel"/>
        public float ShadingCompensationLevel { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.Description"/>
        public string Description { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.ExposureMs"/>
        public float ExposureMs { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.CameraSettings"/>
        public CameraSettings CameraSettings { get; private set; }
        /// <inheritdoc cref="FluorescenceReference.TunableFilterEngaged"/>
        public bool TunableFilterEngaged { get; private set; }

        /// <summary>
        /// Reference response, in signal counts per ms per gain correction
        /// factor.
        /// </summary>
        public double NormalizedResponse =>
            CalculateNormalizedResponse(CameraSettings,
                CentralSignalLevel, ExposureMs
                );

        /// <summary>
        /// Create an extract from a stored reference.
        /// </summary>
        /// <param name="reference">Reference to extract from.</param>
        /// <param name="filterPair">Excitation-emission filter pair that the
        ///     reference was collected with.</param>
        /// <param name="captureSettings">Camera settings to use during
        ///     collection, which must be compatible with the settings used
        ///     to collect the reference. If compatible, then the values are
        ///     scaled or rescaled to the capture settings.</param>
        /// <param name="roi">ROI to use for access to the reference.
        ///     ROI is relative to the camera settings ROI of the current
        ///     state. If this ROI is empty, the camera settings ROI is used.
        ///     Must lie within the camera settings ROI. In any case, must be
        ///     contained within reference's camera settings ROI.</param>
        /// <param name="binning">Binning factor for outcome of
        ///     reference live calibration.</param>
        internal static FluorescenceReferenceExtract CreateExtract(
            FluorescenceReferenceStore.FluorescenceReference reference,
            ExcitedFilterPair filterPair,
            CameraSettings captureSettings, Rectangle roi, 
            byte binning
            )
        {
            // Compatibility is checked before any array work, so an incompatible reference fails
            // with no extract built.
            if (!reference.CompatibleWith(captureSettings))
                throw new ArgumentOutOfRangeException("reference", "Must be compatible with camera settings.");
            return new FluorescenceReferenceExtract
            {
                AcquiredTime = reference.AcquiredTime,
                Array = ExtractRegionAsBinned(reference,
                    captureSettings, roi, binning),
                // Copy these from reference:
                CameraSettings = reference.CameraSettings,
                CentralSignalLevel = reference.CentralSignalLevel,
                Description = reference.Description,
                ExposureMs = reference.ExposureMs,
                TunableFilterEngaged = reference.TunableFilterEngaged,
                ShadingCompensationLevel =
                    FluorescenceReferenceStore.FluorescenceReference.FindCentralSignal(reference.Array)
            };
        }

        private static byte[,] ExtractRegionAsBinned(
            FluorescenceReferenceStore.FluorescenceReference reference,
            CameraSettings settings, Rectangle roi, byte binning)
        {
            byte[,] result;
            Rectangle region;
            byte[,] source;

            if (null == settings)
                throw new ArgumentNullException("settings");
            // The requested ROI is taken relative to the camera ROI origin, so it is tested
            // against a rectangle at (0,0) with the camera ROI size. An empty ROI passes this
            // test.
            if (!new Rectangle(Point.Empty, settings.ROI.Size).Contains(roi))
                throw new ArgumentException("Region of interest lies mostly outside the camera's region of interest.");
            // An empty ROI means the whole camera ROI. Otherwise it is shifted into absolute
            // sensor coordinates, e.g. camera ROI at (100,50) plus ROI at (10,20) gives (110,70).
            var settingsRoi = roi == Rectangle.Empty
                ? settings.ROI
                : new Rectangle(settings.ROI.Location + roi.Location.ToSize(), roi.Size);
            if (!reference.CameraSettings.ROI.Contains(settingsRoi))
                throw new InvalidOperationException(string.Format(
                    "This region of interest {0} must be contained within the reference {1}.", settings.ROI,
                    reference.CameraSettings.ROI));
            // Converts the absolute region into the reference array's own coordinates by
            // subtracting the reference ROI origin, e.g. (110,70) minus (100,40) gives (10,30).
            region = new Rectangle(
                settingsRoi.Location - reference.CameraSettings.ROI.Location.ToSize(),
                settingsRoi.Size
                );
            result = null;
            source = reference.Array;
            Extent.ExtractRegion(ref result, source, region, BORDER.Zero);
            // If the combined binning of the camera settings and the
            // requested factor is not unity, rebin now:
            var reBinning = settings.Binning * binning;
            if (1 != reBinning)
                Extent.ReSample(ref result, result,
                reBinning, RESAMPLETYPES.DownBin);
            return result;
        }

        public bool ValueEquals(FluorescenceReferenceExtract other)
        {
            // Camera settings, shading level and filter state are not compared. Description is
            // compared through NamesMatch, not exact string equality, and a null other throws.
            if (AcquiredTime.Equals(other.AcquiredTime))
                if (CentralSignalLevel == other.CentralSignalLevel)
                    if (NameHelpers.NamesMatch(Description, other.Description))
                        if (ExposureMs == other.ExposureMs)
                            if (Array.ElementsEqual(other.Array))
                                return true;
            return false;
        }

        /// <summary>
        /// Calculate normalized reference response given signal counts and
        /// exposure.
        /// </summary>
        /// <param name="settings">Camera settings relevant to signal.</param>
        /// <param name="exposureMs">Exposure in ms.</param>
        /// <param name="signalCounts">Signal counts for central region of the
        ///     field.</param>
        /// <returns>Reference response, normalized to unit gain.</returns>
        public static double CalculateNormalizedResponse(CameraSettings settings,
            double signalCounts, double exposureMs)
        {
            // Counts per second divided by gain, the binned pixel area and 255. For example, 510
            // counts in 100 ms with gain 2 and binning 1 gives 5100 / 510 = 10. Zero exposure or
            // zero gain divides by zero.
            return signalCounts / (exposureMs * 0.001) /
                (settings.Gain * Math.Pow(settings.Binning, 2) * 255);
        }

        /// <summary>
        /// Calculate signal counts from a normalized response.
        /// </summary>
        /// <param name="settings">Camera settings relevant to signal.</param>
        /// <param name="exposureMs">Exposure in ms.</param>
        /// <param name="normalizedResponse">Reference response, normalized to
        ///     unit gain.</param>
        /// <returns>Signal counts concentrated in central field region.
        /// </returns>
        public static double CalculateCentralSignal(CameraSettings settings,
            double normalizedResponse, double exposureMs)
        {
            // This is the exact inverse of CalculateNormalizedResponse, so the factors in both
            // methods must be changed together. With response 10, gain 2, binning 1 and 100 ms, it
            // gives 510 counts.
            return normalizedResponse * settings.Gain *
                Math.Pow(settings.Binning, 2) * 255 *
                exposureMs * 0.001;
        }
    }
}
