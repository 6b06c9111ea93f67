/*
 * Acquires one fluorescence reference row: a set of X/Z sites at a fixed Y, each imaged under one
 * excited filter, with the camera gain overridden at construction. The constructor builds its
 * settings from the base class's camera settings and keeps everything except the gain. Acquire
 * hands the shared row/column routine a projection that tags each raw frame with its stage site.
 * The three overrides give that routine row-specific behaviour: X/Z stage counts, an X/Z trigger
 * series, and a start point with Y taken from the row coordinate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Acquisition;

namespace Scanner.Hardware.Impl
{
	internal class TakeFluorescentReferenceRow : TakeFluorescentScanRowColBase
    {
        /// <summary>
        /// Copy of the base camera settings with only the gain replaced; the CameraSettings
        /// override returns it, so every acquisition of this instance uses it.
        /// </summary>
        private CameraSettings m_cameraSettingsWithGainOverride;

        public TakeFluorescentReferenceRow(VectorizedSlideScanner scanner,
                                           IlluminationManager illum,
                                           TriggerManager trigger,
                                           ITriggeredImagingSensor sensor,
                                           string objectiveName,
                                           ExcitedFilterPair excitedFilter,
                                           float expMs,
                                           FLCameraGain gainRange) :
            base(scanner, illum, trigger, sensor, new AcqResolution(objectiveName, scanner.ScopeInfo.GetObjectiveByName(objectiveName).NominalMag * 2, 1), excitedFilter, expMs, Rectangle.Empty, false)
        {
            byte gain;
            // High keeps the gain already in the base settings, cast to a byte. NearUnity takes
            // the smallest gain the scanner's triggered sensor reports. Any other value throws
            // before the override is built.
            switch (gainRange)
            {
                case FLCameraGain.High:
                    gain = (byte) base.CameraSettings.Gain;
                    break;
                case FLCameraGain.NearUnity:
                    gain = scanner.TriggeredImagingSensor.AvailableGains.Min();
                    break;
                default:
                    throw FenteRia.EnumUtils.UnrecognizedException(gainRange, c.cb(-524040296));
            }
            m_cameraSettingsWithGainOverride = new CameraSettings(gain, base.CameraSettings.Offset, base.CameraSettings.Bits, base.CameraSettings.Speed,
                                                                          base.CameraSettings.Binning, base.CameraSettings.ROI, base.CameraSettings.FrameAverageCount);
        }

        protected override CameraSettings CameraSettings
        {
            get { return m_cameraSettingsWithGainOverride; }
        }

        public List<Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>> Acquire(double y, List<Pair<double, double>> xzSites)
        {
            return AcquireAndProjectImpl(y, xzSites, pipelineInfo =>
            {
                // Frames arrive grouped by site, one frame per exposure/filter pair. With 2 pairs,
                // image index 5 maps to site 5 / 2 = 2.
                var xzIndex = pipelineInfo.ImageIndex / m_exposuresAndFilters.Count();
                var xz = xzSites[xzIndex];
                // The site's first value is X, the row coordinate is Y, and its second value is Z.
                var info = MakeFilteredImageInfo(pipelineInfo, new PointD_3D(xz.First, y, xz.Second));
                return new Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>(pipelineInfo.Image, info);
            });
        }

        protected override void ConfigureTrigger(IEnumerable<Pair<int, int>> xzCounts)
        {
            // The constructor shown passes a single exposure/filter pair to the base, so the plain
            // X/Z series is the branch normally taken; the multi-band series is used only when
            // more than one pair is held.
            if (m_exposuresAndFilters.Length > 1)
                m_trigger.ConfigureXZMultiBandSeries(xzCounts, MakeMultiBandSettings(m_exposuresAndFilters));
            else
                m_trigger.ConfigureXZSeries(xzCounts);
        }

        protected override IEnumerable<Pair<int, int>> GetSiteCounts(List<Pair<double, double>> sites)
        {
            return m_scanner.GetXZCounts(sites);
        }

        protected override PointD_3D FirstSite(double coord, Pair<double, double> firstSite)
        {
            return new PointD_3D(firstSite.First, coord, firstSite.Second);
        }
	}
}
