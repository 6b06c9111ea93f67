/*
 * Finds the exposure that brings a high-percentile pixel population to a target fraction of full
 * scale. It first measures a dark frame or takes the sensor's nominal dark signal. It then
 * acquires test images along a geometric ladder of exposures until enough pixels clear an
 * intensity threshold, and extrapolates linearly from that image. Settings are fixed at
 * construction, so UseHalfStepsForShortExposures must be set before FindBestExposure is called.
 * Binned resampling either sums or averages pixels, and the nominal dark level is scaled to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Cyvirel.ImageMath;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;


namespace Scanner.Hardware.Impl
{
    public class AutoExposeHelper
    {
        private IlluminationManager m_illumination;
        private TriggerManager m_trigger;
        private ITriggeredImagingSensor m_camera;
        private IVectorizedSlideScanner m_scanner;
        private IlluminationManager.LightSource m_source;
        private CameraSettings m_cameraSettings;
        private double m_populationMember;
        private double m_fracFullScale;
        private int m_resampleBinning;
        private bool m_normalizeBinning;

        public AutoExposeHelper(
            IVectorizedSlideScanner scanner, 
            IlluminationManager illum, 
            TriggerManager trigger, 
            ITriggeredImagingSensor sensor, 
            IlluminationManager.LightSource source, 
            double populationMember, 
            double fracFullScale, 
            CameraSettings camSettingsUnityBinning, 
            int resampleBinning, 
            bool normalizeBinning)
        {
            m_scanner = scanner;
            m_illumination = illum;
            m_trigger = trigger;
            m_camera = sensor;
            m_source = source;
            m_cameraSettings = camSettingsUnityBinning;
            m_populationMember = populationMember;
            m_fracFullScale = fracFullScale;
            m_resampleBinning = resampleBinning;
            m_normalizeBinning = normalizeBinning;
        }

        /// <summary>
        /// Returns the maximum value in the camera's 16-bit pixel representation.
        /// </summary>
        /// <value>The max intensity.</value>
        ushort MaxIntensity
        {
            get { return (ushort)m_cameraSettings.MaxSignalLevel; }
        }

        /// <summary>
        /// If set, causes the sequence to proceed in half steps for shorter exposures, instead of whole steps
        /// </summary>
        public bool UseHalfStepsForShortExposures { get; set; }

        /// <summary>
        /// Finds the best exposure in the given range that gives the desired result.
        /// </summary>
        /// <param name="exposureRangeMs">The range to search, in milliseconds.</param>
        /// <param name="measureDark">Jf set, directs that the dark image be measured, otherwise the nominal dark signal is used from the camera characteristics.</param>
        /// <returns>The desired exposure time, in milliseconds.</returns>
        public float FindBestExposure(Range<float> exposureRangeMs, bool measureDark = true)
        {
            // The lower bound is raised to the sensor minimum, while the upper bound is taken as
            // requested.
            float tMax = exposureRangeMs.Max;
            Range<float> cameraRange = m_camera.ExposureTimeRange;
            float tMin = Math.Max(cameraRange.Min, exposureRangeMs.Min);

            ushort[,] image = null;
            ushort darkLevel = 0;
            if (measureDark)
            {
                // The dark frame is taken with no light source at the shortest exposure, and its
                // mean pixel value becomes the dark level.
                m_illumination.Source = IlluminationManager.LightSource.None;
                m_illumination.ExposureMs = tMin;
                m_trigger.ConfigureSingleFrame();
                Log.TraceDebug("Measuring dark frame");
                AcquireImage(ref image, tMin);
                ushort[] minMeanMax = null;
                Inspect.MinMeanMax(ref minMeanMax, image);
                darkLevel = minMeanMax[1];
                Log.TraceDebug("Dark level is {0}", darkLevel);
            }
            else
            {
                // When binned pixels are summed rather than averaged, the dark offset adds up too.
                // Example: binning 2 and a nominal dark of 100 give 400.
                darkLevel = (ushort)m_camera.NominalDarkSignal((byte)m_cameraSettings.Binning, (byte)m_cameraSettings.Gain, (byte)m_cameraSettings.Bits);
                if (m_resampleBinning != 1 && !m_normalizeBinning)
                    darkLevel = (ushort)(darkLevel * Math.Pow(m_resampleBinning, 2.0));
                Log.TraceDebug("Dark level is set to camera nominal of: {0}", darkLevel);
            }

            m_illumination.Source = m_source;
            m_illumination.ExposureMs = tMin;
            m_trigger.ConfigureSingleFrame();
            var tSeq = new Range<float>(tMin, tMax);
            // Ladder example for 1 to 200 ms: ln(200) is about 5.30, which rounds to 5 steps, so
            // mult is about 2.885 and the multipliers are 1, 2.885, 8.33, 24.0 and 69.3. The top
            // value tMax itself is never tested. A range narrower than a factor of about 1.65
            // gives a single step at tMin.
            double LogTb = Math.Log(tSeq.Max) - Math.Log(tSeq.Min);
            int numExpTimes = Math.Max(1, (int)Math.Round(LogTb)); 
            double LogTbi = LogTb / numExpTimes;
            double mult = Math.Exp(LogTbi);
            var mults = Enumerable.Range(0, numExpTimes).Select(i => Math.Pow(mult, i)).ToList();

            if (UseHalfStepsForShortExposures)
            {
                // Half steps are the whole multipliers times sqrt(mult), kept while they stay
                // below 25 and below the last whole multiplier. With mult 2.885 that gives 1.70,
                // 4.90 and 14.1, which are then sorted in among the whole steps.
                var multHalf = Math.Pow(mult, 0.5);
                var halfMults = mults.Select(z => z*multHalf).TakeWhile(d => d < 25 && d < mults.Last()).ToArray();
                mults.AddRange(halfMults);
                mults.Sort();
            }
            foreach (var testMult in mults)
            {
                //Acquire test image
                float testExposure = (float)(tSeq.Min * testMult);
                m_illumination.ExposureMs = testExposure;
                AcquireImage(ref image, testExposure);

                //Return an error if the image population is saturated
                if (PopulationIsSaturated(image))
                    throw new InstrumentException(Instrument.ErrorCode.FocusSaturatedAtMinimalExposure, m_scanner);

                //A success criteria is also defined
                if (PopulationHasHighEnoughIntensity(image, darkLevel))
                {
                    float desiredExp = GetDesiredExposure(testExposure, image, darkLevel, exposureRangeMs);
                    // Short test exposures get one refinement pass at the geometric mean of the
                    // test and predicted times. Example: a test of 2 ms and a prediction of 8 ms
                    // give a frac of 4, so the new test is at 4 ms.
                    if (testExposure < 25 * exposureRangeMs.Min)
                    {
                        float frac = desiredExp/testExposure;
                        testExposure *= (float)Math.Sqrt(frac);
                        m_illumination.ExposureMs = testExposure;
                        AcquireImage(ref image, testExposure);
                        desiredExp = GetDesiredExposure(testExposure, image, darkLevel, exposureRangeMs);
                    }
                    return desiredExp;
                }
            }

            // No step on the ladder produced enough bright pixels.
            throw new InstrumentException(Instrument.ErrorCode.FocusFailed, m_scanner);
        }

        /// <summary>
        /// A population is considered "saturated" if more than m_populationMember fraction of the pixels are
        /// at true saturation.
        /// </summary>
        /// <param name="img">The image being tested.</param>
        /// <returns>True if the image is saturated.</returns>
        private bool PopulationIsSaturated(ushort[,] img)
        {
            // Example: a 1000 x 1000 image with a population member of 0.9995 allows up to 500
            // pixels above MaxIntensity - 1.
            double maxPixelsPerCriterion = DrawingUtil.Area(ArrayUtil.Size(img))*(1 - m_populationMember);
            ushort maxIntensity = (ushort) (MaxIntensity - 1);
            int pixelsSaturated = Inspect.PixelsAboveThresh(img, maxIntensity);
            Log.TraceDebug("Saturation - {0} pixels found above {1}. A limit of {2} was set.", pixelsSaturated, maxIntensity,maxPixelsPerCriterion);
            return pixelsSaturated > maxPixelsPerCriterion;
        }

        private bool PopulationHasHighEnoughIntensity(ushort[,] img, ushort darkLevel)
        {
            // Example: a dark level of 100, a fraction of 0.8 and a maximum of 65535 give a
            // threshold of 100 + 13107 - 1 = 13206. At least (1 - populationMember) of all pixels
            // must exceed it.
            ushort intensity = (ushort)((darkLevel + m_fracFullScale * MaxIntensity / 4) - 1);
            int numberOfPixelsRequiredToPass = (int)(DrawingUtil.Area(ArrayUtil.Size(img)) * (1 - m_populationMember));
            int pixelsIntenseEnough = Inspect.PixelsAboveThresh(img, intensity);
            Log.TraceDebug("Intensity - {0} pixels found above {1}. A limit of {2} was set.", numberOfPixelsRequiredToPass, intensity, pixelsIntenseEnough);
            return pixelsIntenseEnough >= numberOfPixelsRequiredToPass;
        }

        private float GetDesiredExposure(float testExposure, ushort[,] image, ushort darkLevel, Range<float> exposureRangeMs)
        {
            ushort[] limits = null;
            // limits[1] is the intensity at the populationMember percentile, which is used as the
            // population's maximum.
            Inspect.PopulationLimits(ref limits, image, 0, (float)m_populationMember);
            int testPopMaxIntensity = limits[1];
            int signal = (testPopMaxIntensity - darkLevel);
            double gtp = ((m_fracFullScale*MaxIntensity) - darkLevel);
            
            Log.TraceDebug("At minimal exposure {0}, the population's max value is {1}", testExposure, signal);
            Log.TraceDebug("The target for the population's max value is {0}", gtp);

            // Linear extrapolation. Example: a 5 ms test, a percentile of 20100 and a dark level
            // of 100 give a signal of 20000. The target is 0.8 x 65535 - 100 = 52328, so t = 5 x
            // 52328 / 20000 = 13.08 ms. The floor of 1 keeps a zero or negative signal from
            // dividing.
            float t = (float)((testExposure * gtp) / Math.Max(1, signal));

            // Only the upper bound is enforced, so a prediction below the range minimum is
            // returned as is.
            if (t > exposureRangeMs.Max)
                throw new InstrumentException(Instrument.ErrorCode.FocusFailed, this);
            
            return t;
        }

        private void AcquireImage(ref ushort[,] img, float t)
        {
            m_camera.Acquire(t, m_cameraSettings, ref img);
            if (m_resampleBinning != 1)
            {
                var ResampleType = m_normalizeBinning ? RESAMPLETYPES.MEAN : RESAMPLETYPES.SUM;
                // The image is resampled in place, so every criterion and the dark frame see the
                // binned pixels.
                Extent.ReSample(ref img, img, m_resampleBinning, ResampleType);
            }
        }
    }
}
