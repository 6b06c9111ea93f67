namespace Prinera.Fluidics
{
    /// <summary>
    /// Constants shared by the instrument code.
    /// </summary>
    public static class GlobalVariables
    {
        /// <summary>
        /// Robot positions are in microns.
        /// </summary>
        public const int MillimeterToMicron = 1000;

        /// <summary>
        /// Syringe speed code used when zeroing the pump (CavroPump.ZeroPump takes it as its speed,
        /// valid 0 to 40); 17 is the speed the pump initialization sets.
        /// </summary>
        public const int FrictionConstantUlPerMicron = 17;
    }
}
