namespace Lego.Widgets.Wizard.state
{
    /// <summary>
    /// Step titles and instructions of the microscope-alignment wizards (objective offsets,
    /// magnifications, optical resolution).
    /// </summary>
    public static class AlignmentWizardState
    {
        public const string Objective = "Objective";
        public const string Introduction = "This wizard steps through the objectives one at a time. Place the alignment slide on the stage and press the button below to begin.";
        public const string Warning = "Warning";
        public const string Sep = "\n";

        public const string AlignObjectiveDescription = "Center the alignment target in the live view and focus on it, then press the button to continue with the {0} objective.";
        public const string Align4xStatus = "4x";
        public const string Align10xStatus = "10x";
        public const string Align20xStatus = "20x";
        public const string Align4xLWDStatus = "4x (LWD origin)";
        public const string Align20xLWDStatus = "20x LWD";
        public const string AlignDone = "All objective offsets are measured. Save them to finish.";
        public const string StatusBar10xMag = "10x";
        public const string Objective20xAndLwd20xArentInstalled = "These objectives are not installed:";

        public const string ConfirmMagnificationDescription = "Check the measured magnification, then press the button to continue with the {0} objective.";
        public const string Objective4xStatus = "4x";
        public const string Objective10xStatus = "10x";
        public const string Objective20xStatus = "20x";
        public const string Objective20xLwdStatus = "20x LWD";
        public const string ObjectiveMagDone = "All objective magnifications are confirmed.";

        public const string Obj4x = "4x";
        public const string Obj10x = "10x";
        public const string Obj20x = "20x";
        public const string FourX4Checkin = "Focus on the resolution target with the 4x objective and check that its finest lines are resolved.";
        public const string TenX10Checkin = "Focus on the resolution target with the 10x objective and check that its finest lines are resolved.";
        public const string TwentyX20Checkin = "Focus on the resolution target with the 20x objective and check that its finest lines are resolved.";
        public const string VerriticalCheckPositionStatus = "Vertical Check Position";
    }
}
