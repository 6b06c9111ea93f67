/*
 * Holds scan signal-level targets, each derived as a fixed fraction of one full-scale count.
 */
namespace Lego.Data
{
    public static class SignalLevelUtils
    {
        public const ushort FluorescentSignalFullScaleCounts = 16383;
        public const double PhenopticsFullScaleFactor = 0.25;
        public const double CodexFullScaleFactor = 0.5;
        /// <summary>
        /// The cast truncates: 16383 × 0.5 = 8191.5 becomes 8191, and 16383 × 0.25 = 4095.75
        /// becomes 4095.
        /// </summary>
        public const ushort CodexScanSignalLevelTarget = (ushort)(FluorescentSignalFullScaleCounts * CodexFullScaleFactor);
        public const ushort PhenopticsScanSignalLevelTarget = (ushort)(FluorescentSignalFullScaleCounts * PhenopticsFullScaleFactor);
    }
}
