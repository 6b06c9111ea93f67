/*
 * Finds a fluorescence exposure time by driving an AutoExposeHelper with a copy of the base camera
 * settings whose gain may be changed. The constructor settles the maximum exposure against the
 * sensor's range, picks the gain, sets the fluorescence post-pulse trigger delay and builds the
 * helper. FindExposure then puts the LCTF truck at Clear, selects the LED bands and searches from
 * the configured fluorescence minimum up to that maximum, with half steps enabled.
 */
using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    internal class AutoExposeFL : AutoExposeBase
    {
        protected AutoExposeHelper m_exposeHelper;
        protected readonly float m_maxExposureMs;
        CameraSettings m_cameraSettingsWithGainRange;

        internal AutoExposeFL(
            VectorizedSlideScanner scanner, 
            IlluminationManager illum, 
            ITriggeredImagingSensor sensor, 
            TriggerManager trigger,
            ExcitedFilterPair filterPair, 
            AcqResolution resolution, 
            Rectangle sensorRoi, 
            float? maxExposureMs, 
            double populationMember, 
            double fracFullScale,
			FLCameraGain gainRange) 
            : base(scanner, illum, trigger, sensor, resolution, new ExposureExcitedFilterPair(0, filterPair), sensorRoi,  false)
        {
            // A caller maximum above the camera maximum is capped at the camera maximum; only
            // values below the camera minimum are rejected.
            if (maxExposureMs != null)
            {
                // Worked example: with a sensor range of 0.1 to 2000 ms, a caller maximum of 5000
                // becomes 2000, while 0.05 throws.
                var e = maxExposureMs.Value;
                var r = m_sensor.ExposureTimeRange;
                if (e < r.Min) throw new ArgumentOutOfRangeException(String.Format("Maximum exposure time {0} is less than the camera minimum exposure {1}", maxExposureMs.Value, r.Min));
                if (e > r.Max) e = r.Max;
                m_maxExposureMs = e;
            }
            else
            {
                // With no caller maximum, the search may run up to the sensor's own longest
                // exposure.
                var expTimeRange = m_sensor.ExposureTimeRange;
                m_maxExposureMs = expTimeRange.Max;
            }
		
			// FL-247. In a normal case the exposure algorithm uses the gain specified
			// in application settings. But in some cases we do the opposite, which is
			// to use whatever the predetermined gain could be for any camera available.
			byte gain = gainRange == FLCameraGain.FromCameraSettings
                ? (byte)base.CameraSettings.Gain
				: scanner.TriggeredImagingSensor.AvailableGains.Min();
				
			// Copies every base setting except gain. It reads base.CameraSettings explicitly
			// because the overridden property returns this field, which is still unassigned at
			// this point.
			m_cameraSettingsWithGainRange = new CameraSettings(gain, base.CameraSettings.Offset, base.CameraSettings.Bits,
			                                                   base.CameraSettings.Speed, base.CameraSettings.Binning,
			                                                   base.CameraSettings.ROI, base.CameraSettings.FrameAverageCount);

            m_illumination.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;
            // Built after the settings copy, so the CameraSettings passed here is the
            // gain-adjusted copy returned by the override.
            m_exposeHelper = new AutoExposeHelper(m_scanner, m_illumination, m_trigger, m_sensor, IlluminationManager.LightSource.FluorescenceLamp, populationMember, fracFullScale, CameraSettings, m_resampleBinning, NormalizeBinningResults);
        }

        /// <summary>
        /// Every read of CameraSettings through this class or its subclasses sees the gain-adjusted
        /// copy instead of the base settings.
        /// </summary>
        protected override CameraSettings CameraSettings
        {
            get { return m_cameraSettingsWithGainRange; }
        }

        internal virtual float FindExposure()
        {
            // Plain fluorescence exposure is measured with the tunable filter out of the path, at
            // the Clear truck position.
            m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_exposuresAndFilters[0].ExcitedFilter.FilterPair, TunableFilterPosition.Clear);
            SelectLEDBands(InitialFilterPair);
            Range<float> limits = new Range<float>(ConfigHelperBase.FluorescenceMinimumExposure, m_maxExposureMs);
            // Adds intermediate exposure steps at the short end of the search ladder, giving finer
            // coverage where a test image is most likely to pass first.
            m_exposeHelper.UseHalfStepsForShortExposures = true;
            float t = m_exposeHelper.FindBestExposure(limits);
            Log.TraceInformation("Automatic exposure setting = {0:0.00} ms", t);
            return t;
        }
    }
}
