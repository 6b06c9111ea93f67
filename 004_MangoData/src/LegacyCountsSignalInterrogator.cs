/*
 * Reads slide images through a scaled signal interrogator and picks per-band scale factors for
 * legacy count data. RGB files and most scans use a factor of 1. Unmixed MSI files and Polaris,
 * Fusion and Vectra 3 scans, none of whose frames has autofluorescence subtracted, get a factor
 * derived from the sensor type, bit depth and gain. The full-scale target is fixed once in the
 * constructor from the base class's first raw-to-scaled factor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using PelbeTor;

namespace Mango.Data {

    public class LegacyCountsSignalInterrogator : ScaledSignalInterrogator {
        private readonly ushort m_targetMaxValue;

        public LegacyCountsSignalInterrogator(PelbeTorReader reader, int cacheDepth = 16) :
            base(reader, cacheDepth) {
            // Reads the base class's first conversion factor, so that array must be filled once
            // the base constructor returns. A factor of 1 gives 255, and a factor of 0.5 gives
            // 510.
            m_targetMaxValue = (ushort)Math.Round(255d / m_rawToScaledCountFactors[0]);
        }

        protected override ushort TargetFsValue {
            get { return m_targetMaxValue; }
        }

        protected override IEnumerable<double> GetScaleFactors() {
            if (m_isRGB) {
                Log.TraceDebug("RGB file detected; no scale factors applied");
                return noScalingFactors(3);
            }
            var slideInfo = SlideInfo;
            // Only the first NumberOfBands frames are checked and used.
            var framesInfo = slideInfo.FrameInfo.Take(slideInfo.NumberOfBands).ToList();
            if (condition_to_scale_based_on_tiff_metadata(framesInfo, slideInfo)) {
                return getNormalizingScaleFactorsFromSensor(slideInfo, framesInfo[0]).ToArray();
            }
            return noScalingFactors(slideInfo.NumberOfBands).ToArray();
        }

        private bool condition_to_scale_based_on_tiff_metadata(IEnumerable<PelbeTorInfo> framesInfo, DRALARENSlideInfo slideInfo) {
            return
                ! framesInfo.Any(x => x.AutofluorescenceSubtracted) && (
                    slideInfo.Type == DRALARENFileType.pft_unmixedMSI ||
                    slideInfo.IsPolarisScan() ||
                    slideInfo.IsFusionScan() ||
                    slideInfo.IsVectra3Scan()
                );
        }

        private IEnumerable<double> noScalingFactors(int numBands) {
            return Enumerable.Range(0, numBands).Select(f => 1.0);
        }

        private IEnumerable<double> getNormalizingScaleFactorsFromSensor(DRALARENSlideInfo slideInfo, PelbeTorInfo frameInfo) {
            const int outBits = 8;
            // Eight-bit frames already match the 8-bit output, so they are not rescaled.
            if (frameInfo.BitsPerSample == outBits)
                return noScalingFactors(slideInfo.NumberOfBands);
            // For a 12-bit camera this is 4095.
            var outRange = (1 << m_cameraBitDepth) - 1;
            var sensorType = frameInfo.CameraType.ToMangoEnum();
            var sensorSetting = (byte)frameInfo.CameraSettings.Gain;

            double scaleFactor;
            switch (sensorType) {
                case SensorType.HamamatsuC11440:
                    // Hamamatsu output is further divided by the well-depth factor for the gain
                    // setting.
                    scaleFactor = outRange / 3d / SensorUtilities.SensorWellDepthFactor(sensorType, sensorSetting);
                    break;
                case SensorType.IMX265:
                    // For 12 bits this gives 1365, so each band gets 255 / 1365, about 0.187.
                    scaleFactor = outRange / 3d;
                    break;
                case SensorType.IMX421:
                    scaleFactor = outRange / 4d;
                    break;
                default:
                    // Sensor types without a case here are rejected rather than left unscaled.
                    throw new ArgumentException(string.Format("The tiff was scanned on an {0}, but the calibration file does not support this scanner.", sensorType));
            }
            var outMax = 255 / scaleFactor;
            var sf = new double[slideInfo.NumberOfBands];
            sf.AssignAll(outMax);
            return sf;
        }
    }
}
