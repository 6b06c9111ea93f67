/*
 * Builds a matrix of RGB weights for the wavelengths of a set of spectral segments, in one of two
 * ways. For optical-density data it uses the QFAWILL table, revises it for closely spaced
 * wavelengths, and scales it to a white point derived from the weights themselves. Otherwise it
 * uses the QFA table, revises it the same way, and adjusts it for the instrument response, or for
 * D65 when no responsivity is set. Serialization writes a version number ahead of the base class
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath;
using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization(SerializeAs = "HumanEyeRgbRules")]
    public partial class HumanEyeRgbRules : CubeWeightingBase
    {
        const int majorVersion = 2;

        public override double[,] GetWeights<T>(IEnumerable<T> segments, EImagingMode mode, EImageFormat format, bool isOD)
        {
            // Wavelengths are rounded to whole numbers, e.g. 549.6 becomes 550; Math.Round's
            // default midpoint rule sends 550.5 to 550.
            int[] wavelengths = segments.Wavelengths().Select(x => (int)Math.Round(x)).ToArray();
            if (isOD)
            {
                double[,] weights = CalculateQFAWill(wavelengths);

                ReviseQfaWeightsForDenseWavelengths(weights, wavelengths);

                double[] rgbWhitePoint = GetRgbWhitePoint(weights);
                return AdjustWeightsForRgbWhitePoint(weights, rgbWhitePoint);
            }
            else
            {
                // QFA
                double[,] qfaWeights = CalculateQfaWeights(wavelengths);
                ReviseQfaWeightsForDenseWavelengths(qfaWeights, wavelengths);
            
                // These steps have to be reversed because of changing to vector for element multiplication
                // Similar to the old "adjust for response" function
                bool noResponse = ResponsivityAtCieWavelengths == null;

                // Qcbs = Q(lambda)
                double[] instrumentResponseAtCieWavelengths = noResponse ?
                    FenteRia.ArrayUtil.CreateSameSizeInitializedArray(wavelengths, 1.0) :
                    CubeWeightingBase.ResponseAtWavelengths(ResponsivityAtCieWavelengths, wavelengths);

                // With no responsivity, the response vector is all ones, so the product below is
                // just D65 sampled at the segment wavelengths.
                if (noResponse)
                {
                    // element multiply to create a revised white point (comparable to ResponsivityAtCieWavelengths != null)
                    // Tcbs * Qcbs
                    double[] cbsWhitePoint2 = CubeWeightingBase.ResponseAtWavelengths(ColorimetryHelper.D65, wavelengths);
                    double[] revisedWhitePoint = null;
                    Algebra.ElementProduct(ref revisedWhitePoint, cbsWhitePoint2, instrumentResponseAtCieWavelengths);
                    return AdjustWhitePointForIlluminant(qfaWeights, revisedWhitePoint);
                }
                else
                {
                    return AdjustForInstrumentResponse(qfaWeights, instrumentResponseAtCieWavelengths);
                }
            }
        }

        private double[,] CalculateQfaWeights(int[] wavelengths)
        {
            return CalculateQfaTable(wavelengths, ColorimetryHelper.QFA);
        }

        private double[,] CalculateQFAWill(int[] wavelengths)
        {
            return CalculateQfaTable(wavelengths, ColorimetryHelper.QFAWILL);
        }

        public override void Serialize(Serializer ser)
        {
            // The version is written before the base data because Deserialize reads it first to
            // decide whether base data follows.
            ser.Serialize(majorVersion, "MajorVersion");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>("MajorVersion");

            // Version 1 data has no base-class section, so base.Deserialize runs only for later
            // versions.
            if (ver > 1)
            {
                base.Deserialize(ser);
            }

            switch (ver)
            {
                case 1:
                case 2:
                    break;
                default:
                    // The version is checked only after the base data has been read, so a version
                    // above 2 reads that section and then throws.
                    throw new ArgumentOutOfRangeException(String.Format("Version {0} > 2.", ver));
            }
        }
    }
}
