namespace Scanner.Properties
{
    /// <summary>
    /// Messages of this part.
    /// </summary>
    internal static class Resources
    {
        internal static string PWM_Index_Out_Of_Range => "PWM element index is out of range (0-159).";

        internal static string PWM_Int_Out_of_Range => "PWM intensity is out of range (0-4095).";
    }
}
