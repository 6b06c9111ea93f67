/*
 * Holds the acquisition sequence shared by fluorescence scans along a row or column of sites. The
 * sequence sets up the lamp, converts the sites to stage counts through the subclass, and prepares
 * imaging mode, stage position and filters in parallel. It then retries the triggered capture up
 * to MaxSensorTries times. Subclasses supply three hooks used in this order each time:
 * GetSiteCounts once, FirstSite for every move to the start, and ConfigureTrigger before each try.
 * The trigger is always returned to single-frame mode, whether the capture succeeds, fails, or
 * returns early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Acquisition;

namespace Scanner.Hardware.Impl
{
    internal abstract class TakeFluorescentScanRowColBase : TakeFluorescenceBase
    {
        /// <summary>
        /// Lamp exposure, starting filter and LED band selection are all taken from element 0, even
        /// when several pairs are held.
        /// </summary>
        protected ExposureExcitedFilterPair FirstExposureAndFilter { get { return m_exposuresAndFilters[0]; } }

        protected TakeFluorescentScanRowColBase(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                                AcqResolution resolution, ExcitedFilterPair excitedFilter, float expMs, System.Drawing.Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, new[] { new ExposureExcitedFilterPair(expMs, excitedFilter) }, sensorRoi, applyCompensation)
        {
        }

        /// <summary>One exposure and excited filter per band, each band at its first exposure.</summary>
        protected TakeFluorescentScanRowColBase(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                                AcqResolution resolution, SpectralSegmentBasis[] bands, System.Drawing.Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, bands.Select(b => new ExposureExcitedFilterPair(b.Exposure[0], b.ExcitedFilterPair)), sensorRoi, applyCompensation)
        {
        }

        /// <summary>
        /// Called before every attempt, after LED band selection, with the counts that
        /// GetSiteCounts returned.
        /// </summary>
        protected abstract void ConfigureTrigger(IEnumerable<Pair<int, int>> pzSiteCounts);
        protected abstract IEnumerable<Pair<int, int>> GetSiteCounts(List<Pair<double, double>> sites);
        protected abstract PointD_3D FirstSite(double coord, Pair<double, double> firstSite);

        /// <summary>
        /// The result list holds one projected item per frame, and frames are counted as sites
        /// times exposure/filter pairs. For example, 3 sites and 2 pairs give 6 frames.
        /// </summary>
        protected List<T> AcquireAndProjectImpl<T>(double coord, List<Pair<double, double>> sitesMicrons, ImagePipelineDelegate<T> projection)
        {
            try
            {
                m_illumination.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;
                m_illumination.Source = IlluminationManager.LightSource.FluorescenceLamp;
                m_illumination.FlLampEnabled = true;
                // The lamp exposure is set once, from the first pair only, before any attempt
                // starts.
                m_illumination.ExposureMs = FirstExposureAndFilter.ExposureMs;

                var xzCounts = GetSiteCounts(sitesMicrons);
                // With no sites, or no stage counts, nothing is moved or triggered and an empty
                // list comes back. The finally block still resets the trigger.
                if (sitesMicrons.Count == 0 || xzCounts.Count() == 0)
                    return new List<T>();

                var numTries = 0;
                // Imaging mode setup, the move to the first site and the objective/filter change
                // run at the same time. All three must finish before the loop begins.
                ParallelTaskRunner.RunAsParallelTasks(new System.Action[] 
                {
                    () => m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence),
                    () => m_scanner.MoveToXYZ(FirstSite(coord, sitesMicrons[0])),
                    () => m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, FirstExposureAndFilter.ExcitedFilter.FilterPair, TunableFilterPosition.ExcitationSide),
                }, true);

                while (numTries < MaxSensorTries)
                {
                    // Band selection and trigger setup are repeated on every try, so a recovered
                    // sensor starts from a freshly configured trigger.
                    SelectLEDBands(FirstExposureAndFilter.ExcitedFilter);
                    ConfigureTrigger(xzCounts);

                    try
                    {
                        // Compensation, if it was requested, is applied to each frame before the
                        // caller's projection sees it.
                        Func<ImagePipelineInfo, T> fullProjection = info => { CompensateIfRequested(info); return projection(info); };
                        return AcquirePlanes(sitesMicrons.Count * m_exposuresAndFilters.Length, FirstExposureAndFilter.ExposureMs, fullProjection);
                    }
                    catch (ImagingSensorDroppedFrameException e)
                    {
                        // After a successful recovery the stage goes back to the first site before
                        // the next try. If recovery fails, the exception is rethrown.
                        if (RecoverAfterDroppedFrame(e.DroppedFrameCount))
                        {
                            m_scanner.MoveToXYZ(FirstSite(coord, sitesMicrons[0]));
                            numTries++;
                        }
                        else
                            throw e;
                    }
                    catch (AcquisitionSequenceStalledException e)
                    {
                        if (RecoverFromStalledAcquisitionSequence(e.PendingCameraFrameCount))
                        {
                            numTries++;
                        }
                        else
                            throw e;
                        // Reached only when recovery succeeded, because a failed recovery has
                        // already rethrown. The stage goes back to the start here too.
                        m_scanner.MoveToXYZ(FirstSite(coord, sitesMicrons[0]));
                    }
                }
                // Reached only after MaxSensorTries recovered failures.
                throw new ImagingSensorException(c.cb(-524042216));
            }
            finally
            {
                m_trigger.ConfigureSingleFrame();
            }
        }
    }
}
