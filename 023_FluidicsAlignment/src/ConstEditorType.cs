namespace Fluidics.Alignment
{
    /// <summary>
    /// Fixed strings of the editors.
    /// </summary>
    public static class ConstEditorType
    {
        /// <summary>Title of the fluidics calibration editor.</summary>
        public const string FluidicsCalibrationEditorSaveLocationString = "Fluidics Calibration";
    }
}
