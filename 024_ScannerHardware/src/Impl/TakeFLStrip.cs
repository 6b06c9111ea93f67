/*
 * Captures one fluorescence strip across the stage in X and projects each frame through a function
 * from the caller, correcting the shading first. The constructor fixes the exposure, the frame
 * overlap and a shading reference for the excited filter pair. AcquireAndProjectStripFL sets the
 * lamp illumination, then in parallel places the objective and filters, selects fluorescence mode
 * and moves to the strip start. Only after that does it select the LED bands. A capture that fails
 * with a dropped frame or a stall is retried, up to MaxSensorTries attempts, if recovery succeeds.
 * Between attempts the caller's cleanup runs and the stage returns to the start.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using static Dralaren.Acquisition.Impl.TunableFilter;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    internal class TakeFLStrip : TakeImageStrip<VectorizedSlideScanner>
    {
        private readonly ExcitedFilterPair m_excitedFilter;
        private readonly float m_exposureMs;
        private readonly FluorescenceReferenceExtract m_refExtract;

        public TakeFLStrip(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution res, float expMs, ExcitedFilterPair excitedFilter, double overlap)
            : base(scanner, illum, trigger, sensor, res.ObjectiveName, Rectangle.Empty, res.Binning)
        {
            m_excitedFilter = excitedFilter;
            m_exposureMs = expMs;
            FrameOverlapFactor = overlap;
            // Loaded once for each instance, with the fluorescent camera settings from the
            // override below, so every strip from this object uses the same reference.
            m_refExtract = scanner.FluorescenceReferenceStore.GetExtract(scanner.ScopeInfo.GetObjectiveByName(res.ObjectiveName), excitedFilter, this.CameraSettings, this.ImageReadoutExtent, m_resampleBinning, false);
        }

        protected override Mango.Data.CameraSettings CameraSettings => FluorescentCameraSettings;
        protected override double ExposureMs => m_exposureMs;
        protected override double GlowMs => ConfigHelperBase.FluorescencePostPulseTriggerDelay;

        #region public methods

        internal List<T> AcquireAndProjectStripFL<T>(PointD_3D from, double toX, List<Pair<double, double>> xzTable, Func<StripImagePipelineInfo, T> projection, Action failedStripCleanup)
        {
            // For strips the tunable filter sits between the condenser and the stage, whereas the
            // cube path places it between the stage and the CRU.
            TunableFilterPosition lctfPos = TunableFilterPosition.BetweenCondensorAndStage;

            // actual.First is the X where the strip starts. It is the target of the first move and
            // of the move back after each failed attempt.
            var actual = this.GetActualStripLimits(from.XY, toX);

            m_illumination.Source = IlluminationManager.LightSource.FluorescenceLamp;
            m_illumination.ExposureMs = (float)ExposureMs;
            m_illumination.PostPulseDelayMs = (float)GlowMs;
            m_illumination.FlLampEnabled = true;
            // configuration order is significant para. 2 & 4 have to precede bands selection, so bands can be disabled during configuration
            ParallelTaskRunner.RunAsParallelTasks(new Action[]
               {
                   () => m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_excitedFilter.FilterPair, lctfPos),
                   () => m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence),
                   () => Stage.MoveToXYZ(new PointD_3D(actual.First, from.Z))   // move to the scan start (positive acceleration)
               }, true);
            SelectLEDBands(m_excitedFilter);

            // Each pass either returns the projected strip or, if the matching recovery helper
            // reports success, falls through to clean up and try again. A failed recovery rethrows
            // at once, and any other exception type leaves the loop untouched.
            for (int previousSensorTries = 0; previousSensorTries < MaxSensorTries; previousSensorTries++)
            {
                try
                {
                    // Shading is corrected in place before the caller's projection sees each
                    // frame, so projections always work on compensated data.
                    return this.AcquireAndProjectStrip(from.XY, toX, m_exposureMs, xzTable, (a) => { CorrectShading(a); return projection(a); }, MakeStripInfo);
                }
                catch (ImagingSensorDroppedFrameException e)
                {
                    if (!RecoverAfterDroppedFrame(e.DroppedFrameCount))
                        throw e;
                }
                catch (AcquisitionSequenceStalledException e)
                {
                    if (!RecoverFromStalledAcquisitionSequence(e.PendingCameraFrameCount))
                        throw e;
                }

                // Runs only after a recovered failure, letting the caller react to the aborted
                // attempt before the strip restarts from its start position.
                failedStripCleanup?.Invoke();
                Stage.MoveToXYZ(new PointD_3D(actual.First, from.Z));   // try restore position on stage after failed attempt to acquire strip
            }

            // should never get here, since N-1 iteration will throw exception if sensor fails
            throw new ImagingSensorException(StringTable.Get(-524042216));
        }

        #endregion

        /// <summary>
        /// Normalizes the frame in place, using its dark offset together with this instance's
        /// reference array and compensation level.
        /// </summary>
        private void CorrectShading(ImagePipelineInfo info)
        {
            // local shading compensation
            Combine.NormalizeWordInPlaceWithOffset(info.Image, info.ImageSize, info.DarkOffset, this.m_refExtract.Array, (byte)this.m_refExtract.ShadingCompensationLevel);
        }
    }
}
