using Cyvirel;

namespace Prinera.Fluidics
{
    /// <summary>
    /// A bottle whose liquid density is stored for use by other code.
    /// </summary>
    public class ReagentBottle : Bottle
    {

        /// <summary>
        /// Defaults to 0 until a subclass sets it.
        /// </summary>
        private double _internalDensityInGramsPerCm3;

        public double DensityInGramsPerCm3 { get { return _internalDensityInGramsPerCm3; } internal set { _internalDensityInGramsPerCm3 = value; } }
    }
}
