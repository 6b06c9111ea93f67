namespace PelbeTor
{
    /// <summary>
    /// Enumerates the types of DRALAREN (ISS) vestiges that we observed in the wild.
    /// </summary>
    public enum DRALARENFileType
    {
        /// <summary>
        /// The original color stuff; 24-bit RGB.
        /// </summary>
        pft_simpleRGB,

        /// <summary>
        /// From VectraImage et al
        /// </summary>
        pft_unmixedMSI,

        /// <summary>
        /// ACQWSI mode
        /// </summary>
        pft_wholeSlideBF,

        /// <summary>
        /// ACQFLS mode
        /// </summary>
        pft_wholeSlideFL,

        /// <summary>
        /// ACQWSM mode
        /// </summary>
        pft_wholeSlideMemMask
    }
}
