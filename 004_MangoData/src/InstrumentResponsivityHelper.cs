using System;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Helper class to retrieve Nuance FX instrument responsivity
    /// </summary>
    public static partial class InstrumentResponsivityHelper
    {
        public static Pair<double, double>[] NuanceFxNominal => NominalResponsivityE550(NOMINAL_LAMP_INTENSITY());

        private static Pair<double, double>[] NominalResponsivityE550(double[] lampIntensity)
        {
            double[] normRadiance = null;
            // Each step is an element-wise product, so the lamp intensity, the responsivity table
            // and the interpolated wavelengths must all have the same length.
            Algebra.ElementProduct(ref normRadiance, lampIntensity, RadianceE550(InterpolatedWavelengths()));
            double[] osa = null;
            Algebra.ElementProduct(ref osa, DEFAULT_OSCAR_RESPONSIVITY(), NormalizedSpectralCoordinate(InterpolatedWavelengths()));
            double[] ret = null;
            Algebra.ElementProduct(ref ret, normRadiance, osa);
            Pair<double, double>[] pairs = new Pair<double, double>[InterpolatedWavelengths().Length];
            for (int i = 0; i < InterpolatedWavelengths().Length; i++)
            {
                pairs[i] = new Pair<double, double>(InterpolatedWavelengths()[i], ret[i]);
            }

            return pairs;
        }

        // I've assumed a spectrally flat reflectivity so I can treat
        // it as though I were using any arbitrary normalized wavelength
        // distribution, including radiance at either 550nm or any arbitrary wavelength.
        // This is the radiance vector calculated in a Mathematica program that I
        // then used to produce source code for use in Mango.
        private static double[] RadianceE550(double[] w)
        {
            // Radiance grows with the square of wavelength relative to 550 nm, scaled by 17; at
            // 1100 nm this gives 4 times 17, which is 68.
            return w.Select(c => Math.Pow(c / 550, 2) * 17).ToArray();
        }

        private static double[] NormalizedSpectralCoordinate(double[] w)
        {
            // Wavelength relative to 550 nm, so 550 maps to 1 and 275 to 0.5.
            return w.Select(c => c / 550).ToArray();
        }
    }
}
