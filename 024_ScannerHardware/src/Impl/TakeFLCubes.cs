/*
 * Captures one fluorescence multispectral cube at each requested site, on top of TakeMsiBase with
 * the fluorescence mode fixed. Acquire first sets up the lamp, exposure and post-pulse delay,
 * places the objective, filter pair and tunable filter, and selects the LED bands. When
 * compensation was requested, it also loads one shading reference for the rules' excited filter
 * pair. The setup runs at once, but the cubes come from a deferred LINQ Select. Each cube is
 * captured only when it is enumerated, by moving the stage to its site and then normalizing each
 * plane in place if compensation is on. Enumerating the result twice captures everything again.
 */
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
    /// <summary>
    /// Capture a stack of images at each site.
    /// </summary>
    internal class TakeFLCubes<T> : TakeMsiBase<T> where T : VectorizedSlideScanner
    {
        /// <summary>
        /// Set only inside Acquire and only when compensation is on. ApplyCompensationIfRequested
        /// reads it under the same flag, so it is never used while unset.
        /// </summary>
        private Mango.Data.FluorescenceReferenceExtract m_referenceExtract;

        public TakeFLCubes(T scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution resolution,
                           VectorizedTunableFilter tunableFilter, SpectralSegmentRules rules, float exposureMs, Rectangle sensorRoi, bool applyImageCompensation)
            : base(scanner, illum, trigger, sensor, resolution, tunableFilter, rules, EImagingMode.im_Fluorescence, exposureMs, applyImageCompensation, sensorRoi)
        {
        }

        protected override Mango.Data.CameraSettings CameraSettings => FluorescentCameraSettings;

        /// <summary>
        /// Capture the planes of the cube and visit each site.
        /// </summary>
        public IEnumerable<ICube> Acquire(List<PointD_3D> sites)
        {
            #region Common config

            m_illumination.Source = IlluminationManager.LightSource.FluorescenceLamp;
            m_illumination.FlLampEnabled = true;
            m_illumination.ExposureMs = m_sensorExposureMs;
            m_illumination.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;

            // choose objective and filter cube for this imaging mode
            m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, m_rules.FilterPair, TunableFilterPosition.BetweenStageAndCRU);
            // Bands are selected after the objective, filter and truck are positioned.
            SelectLEDBands(m_rules.ExcitedFilterPair);

            if (m_applyCompensation)
            {
                // Fetched once for each call to Acquire, and this single extract is used for every
                // plane of every cube that the call produces.
                m_referenceExtract = m_scanner.FluorescenceReferenceStore.GetExtract(m_objective, m_rules.ExcitedFilterPair, CameraSettings, ImageReadoutExtent, m_resampleBinning, true);
            }

            #endregion

            // make a cube at each site
            return sites.Select(s =>
            {
                // move to the first plane focus point
                m_scanner.MoveToXYZ(s);
                // Each plane's pipeline callback compensates the image in place and then returns
                // its raw buffer directly as the plane data.
                return AcquireCube<ushort>(s, false, (imageInfo) =>
                {
                    ApplyCompensationIfRequested(imageInfo);
                    return imageInfo.Image;             // skip the reassembler task
                });
            });
        }

        private void ApplyCompensationIfRequested(ImagePipelineInfo info)
        {
            if (m_applyCompensation)
            {
                // local shading compensation
                Combine.NormalizeWordInPlaceWithOffset(info.Image, info.ImageSize, info.DarkOffset, m_referenceExtract.Array, (byte)m_referenceExtract.ShadingCompensationLevel);
            }
        }
    }
}
