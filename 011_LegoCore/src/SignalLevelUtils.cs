namespace Lego.Core
{
    public static class SignalLevelUtils
    {
        // This is just a simple max value, used to allow saturation geometry ROIs
        // to be drawn up to this value.  This is based on using fluorescence saturation
        // as the index.
        /// <summary>
        /// The full scale value (2 ^ 14 - 1)
        /// </summary>
        public const ushort FluorescentSignalFullScaleCounts = 0x3FFF;

        /// <summary>
        /// Used for human-friendly scale factors of acquisition channels.
        /// Numbers &lt; 1 are fine because when people read the channel settings,
        /// we don't need them to have human-intuitive numbers at every step,
        /// but end-users should see easier numbers.
        /// </summary>
        public const double PhenopticsFullScaleFactor = 0.25;
        /// <summary>
        /// Codex channels use half of full scale, where Phenoptics uses a quarter.
        /// </summary>
        public const double CodexFullScaleFactor = 0.5;

        /// <summary>
        /// The signal target for acquired fluorescence signal.
        /// </summary>
        /// This value is a point that of "OK" signal level.  Information are we "seeing"
        /// meaningful photos in the images. It is very unlikely that
        /// we'll set the exposure to be below this level.
        public const ushort CodexScanSignalLevelTarget = 8191; 
        
        /// <summary>
        /// 4095 is 2^12 - 1, half of the Codex target 8191 (2^13 - 1).
        /// </summary>
        public const ushort PhenopticsScanSignalLevelTarget = 4095;
    }
}
