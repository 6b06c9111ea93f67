/*
 * Applies and reverses per-element linear scalings and builds tables that convert raw pixel values
 * into other units. Apply computes (value + offset) * factor[i], and Unwind inverts that. Every
 * MakeUnitConversionTable overload fills raw, dark-subtracted and, when all exposures are
 * positive, normalized-count scalings from camera binning, gain, bit depth, exposure times and the
 * instrument's well depth. The overloads that take segments also add multiband counts relative to
 * the shortest exposure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data {
    public static class LinearScaleInfoExtensions {

        public static double[] Apply<T>(this ILinearScaleInfo<double> scaler, T[] data) where T : IConvertible {
            var retVal = data.Select(x => Convert.ToDouble(x)).ToArray();
            for (var i = 0; i < retVal.Length; i++) {
                // ScaleFactors must be at least as long as data, because each element uses the
                // factor at its own index.
                retVal[i] = (retVal[i] + scaler.Offset) * scaler.ScaleFactors[i];
            }
            return retVal;
        }

        public static double[] Unwind<T>(this ILinearScaleInfo<double> scaler, T[] data) where T : IConvertible {
            var retVal = data.Select(x => Convert.ToDouble(x)).ToArray();
            for (var i = 0; i < retVal.Length; i++) {
                // A zero factor gives 0 instead of dividing by zero.
                if (scaler.ScaleFactors[i] == 0)
                    retVal[i] = 0;
                else
                    retVal[i] = (retVal[i] / scaler.ScaleFactors[i]) - scaler.Offset;
            }
            return retVal;
        }

        public static LinearScaleInfo<double> NullScalerFor<T>(this T[] array) {
            var scaleFactors = ArrayUtil.CreateSameSizeInitializedArray<T, double>(array, 1);
            // An offset of 0 with all factors at 1 leaves values unchanged.
            return new LinearScaleInfo<double>(0.0, scaleFactors);
        }

        public static UnitConversionTable MakeUnitConversionTable(this CameraSettings camSettings, float[] expTimes, double darkMean, InstrumentConfiguration instrument) {
            return calculateUnitConversionTable(camSettings, expTimes, darkMean, instrument);
        }

        public static UnitConversionTable MakeUnitConversionTable(this CameraSettings camSettings, IEnumerable<SpectralSegmentBasis> segments, double darkMean, InstrumentConfiguration instrument) {
            var expTimes = segments.ExposureTimes();

            var retVal = calculateUnitConversionTable(camSettings, expTimes, darkMean, instrument);
            calculateMultibandConversionFactor(retVal, expTimes, darkMean);
            return retVal;
        }

        public static UnitConversionTable MakeUnitConversionTable(this CameraSettings camSettings, float[] expTimes, double darkMean, int imageBitDepth, double[] bandScaleFactors, InstrumentConfiguration instrument) {
            return calculateUnitConversionTable(camSettings, expTimes, darkMean, instrument, imageBitDepth, bandScaleFactors);
        }

        public static UnitConversionTable MakeUnitConversionTable(this CameraSettings camSettings, IEnumerable<SpectralSegmentBasis> segments, double darkMean, int imageBitDepth, double[] bandScaleFactors, InstrumentConfiguration instrument) {
            var expTimes = segments.ExposureTimes();
            var retVal = calculateUnitConversionTable(camSettings, expTimes, darkMean, instrument, imageBitDepth, bandScaleFactors);
            calculateMultibandConversionFactor(retVal, expTimes, darkMean);
            return retVal;
        }

        private static UnitConversionTable calculateUnitConversionTable(CameraSettings camSettings, float[] expTimes, double darkMean, InstrumentConfiguration instrument, int? imageBitDepth = null, double[] bandScaleFactors = null) {
            if (expTimes == null) throw new ArgumentNullException("expTimes");
            // Binning 2 combines 2 × 2 = 4 sensor pixels.
            var numExp = Math.Pow(camSettings.Binning, 2);
            var retVal = new UnitConversionTable();

            var scaleFactors = ArrayUtil.CreateSameSizeInitializedArray<float, double>(expTimes, 1.0);

            retVal[EPixelUnitType.pu_Raw] = new SerializableLinearScaleInfo<double>(0, scaleFactors);
            retVal[EPixelUnitType.pu_DarkMeanSubtract] = new SerializableLinearScaleInfo<double>(-darkMean, scaleFactors);
            // Normalized counts are added only when every exposure is positive, which avoids
            // dividing by zero. An empty exposure array makes Min throw.
            if (expTimes.Min() > 0) {
                // An explicit image bit depth overrides the camera's bit setting.
                var denom = imageBitDepth.HasValue ? 1 << imageBitDepth.Value : 1 << camSettings.Bits;
                denom = denom - 1;
                // Example: binning 2 (4), gain 1 and 12 bits (4095) give 1 / 16380.
                var multFactor = 1 / (numExp * camSettings.Gain * denom);
                var valueFactor = getSensorWellDepthFactor(instrument, (byte)camSettings.Gain);
                // Exposure times are in milliseconds, and 0.001 turns them into seconds. With a
                // well-depth factor of 1 and a 100 ms exposure, the factor is (1 / 16380) / 0.1,
                // about 0.00061. With band factors, Zip stops at the shorter of the two arrays.
                var counts = bandScaleFactors == null ?
                    expTimes.Select(expTime => valueFactor * multFactor / (expTime * .001)) :
                    expTimes.Zip(bandScaleFactors, (expTime, bandScale) => valueFactor * multFactor / (expTime * .001 * bandScale));
                retVal[EPixelUnitType.pu_NormalizedCounts] = new SerializableLinearScaleInfo<double>(-darkMean, counts.ToArray());
            }
            return retVal;
        }

        private static double getSensorWellDepthFactor(InstrumentConfiguration instrument, byte gain) {
            // Without an instrument the well-depth factor is 1.
            if (instrument == null)
                return 1;
            return SensorUtilities.SensorWellDepthFactor(instrument.CameraSensorType, gain);
        }

        private static void calculateMultibandConversionFactor(UnitConversionTable retVal, float[] expTimes, double darkMean) {
            // Exposures of 50, 100 and 200 ms give factors of 1, 0.5 and 0.25, which bring each
            // band to the shortest exposure.
            double coeff = expTimes.Min();
            var counts = expTimes.Select(expTime => coeff / expTime);
            retVal[EPixelUnitType.pu_MultiBandCounts] = new SerializableLinearScaleInfo<double>(-darkMean, counts.ToArray());
        }
    }
}
