namespace Lego.Properties
{
    /// <summary>
    /// Step titles and instructions of the camera-rotation and condenser-alignment wizards
    /// (the resource file is not in the repo).
    /// </summary>
    public static class Resources
    {
        public static string AdjustCameraOrientation => "Adjust camera orientation";
        public static string WizardStepCamRotateFocus => "Focus on the alignment target with the 20x objective, then press Next.";
        public static string WizardStepCamRotateRotate => "Rotate the camera until the measured rotation is within tolerance, then press Next.";
        public static string WizardStepCamRotateDone => "The camera orientation is adjusted.";
        public static string WizardStepEnd => "Done";

        public static string AlignObjectiveCondenser => "Align the condenser";
        public static string CondenserCenteringAndHeightIrisDescription => "Close the field iris, then center the condenser and set its height until the iris edge is sharp and centered.";
        public static string CondenserFieldAdjustmentAperture => "Adjust the field aperture";
        public static string DescriptionCondenserFieldAdjustment => "Open the field iris until its edge just leaves the field of view.";
        public static string CondenserWizardEndDescription => "The condenser is aligned.";
    }
}
