/*
 * Captures a Z stack at one XY position under a single excited filter and exposure.
 * Objective/filter setup, imaging mode and the XY move run in parallel. After that come LED band
 * selection, then lamp configuration. A retry loop then moves to the start Z, programs a Z-series
 * trigger from stage counts, and streams imageCount frames through the caller's projection.
 * Recovered sensor failures count against MaxSensorTries. The trigger is put back into
 * single-frame mode however the call ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Acquisition;

namespace Scanner.Hardware.Impl
{
    internal class TakeFluorescentZSeries : TakeFluorescenceBase
    {
        /// <summary>
        /// Passed to the objective/filter/tunable-filter move. It defaults to the excitation side,
        /// and subclasses may change it.
        /// </summary>
        protected TunableFilterPosition m_tunableFilterPosition = TunableFilterPosition.ExcitationSide;

        public TakeFluorescentZSeries(VectorizedSlideScanner scanner,
                                       IlluminationManager illum,
                                       TriggerManager trigger,
                                       ITriggeredImagingSensor sensor,
                                       AcqResolution resolution,
                                       ExcitedFilterPair filterPair,
                                       float expTime,
                                       bool applyCompensation) :
            base(scanner, illum, trigger, sensor, resolution, new ExposureExcitedFilterPair(expTime, filterPair), Rectangle.Empty, applyCompensation)
        {
        }

        /// <summary>
        /// The result list has one item per captured plane. Planes are spaced zStep microns apart,
        /// starting at zStart.
        /// </summary>
        public List<T> AcquireAndProject<T>(PointD xySite,
                                            double zStart,
                                            double zStep,
                                            int imageCount,
                                            Scanner.Acquisition.ImagePipelineDelegate<T> projection)
        {
            try
            {
                ParallelTaskRunner.RunAsParallelTasks(new System.Action[]
                {
                    () => m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, FilterExposureForBandSelection.FilterPair, m_tunableFilterPosition),
                    () => m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence),
                    () => m_scanner.MoveToXY(xySite),
                }, true);

                // Runs after the parallel setup has finished, so the filter move is complete
                // before bands are selected.
                DoBandSelection();

                m_illumination.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;
                m_illumination.Source = IlluminationManager.LightSource.FluorescenceLamp;
                m_illumination.FlLampEnabled = true;
                // The exposure here, and the one passed to AcquirePlanes, both come from the
                // band-selection exposure rather than the expTime constructor argument directly.
                m_illumination.ExposureMs = ExposureForBandSelectionMs;

                var numTries = 0;
                while (numTries < MaxSensorTries)
                {
                    // Each try, including retries, moves back to the full XYZ start, so a stack
                    // always begins at zStart.
                    m_scanner.MoveToXYZ(new PointD_3D(xySite, zStart));

                    // The step is converted to whole stage counts and rounded. For example, 10
                    // counts/µm with a 0.25 µm step gives 2.5, which Math.Round makes 2. The real
                    // spacing can therefore differ from zStep.
                    var planeCounts = (int)Math.Round(m_scanner.ZCountsPerMicron * zStep);
                    var startCounts = Stage.GetZCounts(zStart);

                    m_trigger.ConfigureZSeriesTrigger(imageCount, startCounts, planeCounts);

                    try
                    {
                        return AcquirePlanes(imageCount, ExposureForBandSelectionMs, info =>
                        {
                            CompensateIfRequested(info);
                            return projection(info);
                        });
                    }
                    catch (ImagingSensorDroppedFrameException e)
                    {
                        // Neither recovery branch moves the stage, because the start of the loop
                        // already repeats the move to zStart.
                        if (RecoverAfterDroppedFrame(e.DroppedFrameCount))
                        {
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

        /// <summary>
        /// Virtual so that a subclass can choose LED bands differently. It is called once per
        /// acquisition, not per retry.
        /// </summary>
        protected virtual void DoBandSelection()
        {
            SelectLEDBands(FilterExposureForBandSelection);
        }
    }
}
