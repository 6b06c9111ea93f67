namespace Lego.Hardware
{
    /// <summary>
    /// provides information about the nominal stage position, to facilaitate calculations
    /// about starting depths and thicknesses so that a tissue section's measured thickness
    /// may be related back to the nominal-focus measurement taken with a non-specific tissue.
    ///
    /// Note: that many of the quantities measured in this object are relative to an arbitrary zero
    /// (different for each stage)
    /// </summary>
    public interface IZStageNominalInfo
    {
        /// <summary>
        /// Difference in mm between this stage's nominal focus and the ideal one; the Z stage
        /// derives its value from 9.2 mm.
        /// </summary>
        double ZOffsetMmFromIdealNominal
        {
            get;
        }

	}
}
