/*
 * Finds one exposure for each label LED colour, in red, green, blue order, for wide-field imaging
 * of a region through the brightfield filter. The slide is moved once to the region's centre. Each
 * colour then gets a new helper with that light source, no resample binning and the nominal dark
 * level instead of a measured dark frame.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using AcqRes = Scanner.Data.AcqResolution;

namespace Scanner.Hardware.Impl
{
    internal class AutoExposeLabel : AutoExposeFL 
    {
        /// <summary>
        /// At 0.9995, the saturation and sufficiency tests each turn on 0.05% of the image's
        /// pixels.
        /// </summary>
        private const double PopulationMember = 0.9995;
        private const double FracFullScale = 0.8;
        private readonly int m_artifactRegionIndex;
        private IlluminationManager.LightSource[] m_sources;

        /// <summary>
        /// Label exposures are found in wide-field imaging with the brightfield filter, one per
        /// label LED colour.
        /// </summary>
        internal AutoExposeLabel(VectorizedSlideScanner scanner, IlluminationManager illum, ITriggeredImagingSensor sensor, TriggerManager trigger,
                                 System.Drawing.Rectangle sensorRoi, int artifactRegionIndex, float? maxExpMs)
            : base(scanner, illum, sensor, trigger, new ExcitedFilterPair(scanner.ScopeInfo.BrightfieldFilter, 0),
                   new AcqRes(LctfWhitelist.WideFieldOfViewXTruckPositionNm, scanner.ScopeInfo.GetObjectiveByName(LctfWhitelist.WideFieldOfViewXTruckPositionNm).NominalMag, 1),
                   sensorRoi, maxExpMs, PopulationMember, FracFullScale, FLCameraGain.FromCameraSettings)
        {
            m_artifactRegionIndex = artifactRegionIndex;
            m_sources = new[] { IlluminationManager.LightSource.Label_Red, IlluminationManager.LightSource.Label_Green, IlluminationManager.LightSource.Label_Blue };
        }

        internal float[] FindExposures()
        {
            List<float> exposureList = new List<float>();
            // Wide-field imaging and stage position are set once and shared by all three colours.
            m_scanner.SetWideFOVImaging();
            m_scanner.MoveToRegionCenter(m_artifactRegionIndex);
            foreach (IlluminationManager.LightSource source in m_sources)
            {
                // The light source is fixed when a helper is built, so a new helper replaces
                // m_exposeHelper for each colour.
                m_exposeHelper = new AutoExposeHelper(m_scanner, m_illumination, m_trigger, m_sensor, source, PopulationMember, FracFullScale, CameraSettings, 1, NormalizeBinningResults);
                Range<float> limits = new Range<float>(ConfigHelperBase.LabelMinimumExposure, m_maxExposureMs);
                // Passing false skips the dark frame and uses the sensor's nominal dark signal.
                var exposureSetting = m_exposeHelper.FindBestExposure(limits, false);
                exposureList.Add(exposureSetting);
                Log.TraceInformation("Automatic exposure setting = {0:0.00} ms", exposureSetting);
            }
            return exposureList.ToArray();
        }
    }
}
