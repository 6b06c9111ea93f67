using Mango.Data;

namespace Lego.Data
{
    public partial class BFCompensation
    {
        // Names of the fields in the saved compensation store.
        private const string VersionSN = "Version";
        private const string SpectralShadingStoreSN = "SpectralShadingStore";
        private const string LabelShadingSN = "LabelShading";
        private const string ByBandwidthCubeSN = "ByBandwidthCube";

        /// <summary>
        /// Colour correction (3 x 3, rows give output red, green, blue from the three input planes)
        /// applied when rendering a three-band tunable-filter cube. The instrument's calibrated
        /// cross-talk coefficients are not in the repository: each plane maps to its own colour.
        /// </summary>
        private static readonly double[,] LctfCorrectionMatrix3Band =
        {
            { 1.0, 0.0, 0.0 },
            { 0.0, 1.0, 0.0 },
            { 0.0, 0.0, 1.0 },
        };

        /// <summary>
        /// Colour correction applied when rendering a label image lit by the label LEDs; as above,
        /// the calibrated coefficients are not in the repository.
        /// </summary>
        private static readonly double[,] LabelLedCorrectionMatrix =
        {
            { 1.0, 0.0, 0.0 },
            { 0.0, 1.0, 0.0 },
            { 0.0, 0.0, 1.0 },
        };

        /// <summary>Tunable-filter bandwidth settings that SaveSpectralReference checks.</summary>
        private static class TunableFilterConfig
        {
            /// <summary>
            /// The fly-through setting below the 6 nm references need. TunableFilterBandwidth has
            /// no member for it, so it is the bandwidth no known setting gives.
            /// </summary>
            public const TunableFilterBandwidth FlyThrough_Narrowband_6nm = TunableFilterBandwidth.Unknown;
        }
    }
}
