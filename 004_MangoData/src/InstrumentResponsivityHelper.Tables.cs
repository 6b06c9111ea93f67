using System.Linq;

namespace Mango.Data
{
    // The nominal lamp and camera curves of this instrument are both taken as spectrally flat
    // over the interpolated wavelengths.
    public static partial class InstrumentResponsivityHelper
    {
        /// <summary>420 to 720 nm in 10 nm steps.</summary>
        private static double[] InterpolatedWavelengths() => Enumerable.Range(0, 31).Select(i => 420.0 + 10 * i).ToArray();

        private static double[] NOMINAL_LAMP_INTENSITY() => InterpolatedWavelengths().Select(w => 1.0).ToArray();

        private static double[] DEFAULT_OSCAR_RESPONSIVITY() => InterpolatedWavelengths().Select(w => 1.0).ToArray();
    }
}
