namespace Dralaren.Acquisition
{
    /// <summary>
    /// Objective names shared by the acquisition parts (the names the scanner's objective
    /// catalogue and ExposureRules use).
    /// </summary>
    public static class Constants
    {
        /// <summary>The wide-field-of-view objective of the overview camera.</summary>
        public const string OBJECTIVE_NAME_WF = "WideFOV";

        /// <summary>The low-power scanning objective (the high-power one is 20x).</summary>
        public const string OBJECTIVE_NAME_LP = "10x";
    }
}
