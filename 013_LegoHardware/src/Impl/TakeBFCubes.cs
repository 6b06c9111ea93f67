/*
 * Acquires brightfield multispectral cubes at a list of stage sites. Acquire checks the sites,
 * runs the hardware setup steps in parallel, and then returns a lazy sequence. Each site's stage
 * move and cube capture happen only when the caller enumerates that element. Each captured image
 * can be shading-corrected against the scanner's brightfield reference store. Output pixels are
 * float when optical-density conversion is requested and ushort otherwise.
 */
namespace Lego.Hardware.Impl
{
    #region Using Directives

    using FenteRia;
    using Lego.Data;
    using Mango.Data;
    using Scanner.Data;
    using Scanner.Hardware;
    using Scanner.Hardware.Impl;
    using Dralaren.Acquisition;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    #endregion

    internal class TakeBFCubes
        : TakeMsiBase<LegoSlideScanner>
    {
        /// <summary>
        /// Chosen at construction; it decides which generic AcquireCube variant AcquireImpl uses.
        /// </summary>
        private readonly bool m_performODConversion;
        protected readonly SpectralSegmentBasis m_spectralBasis;

        #region Constructors

        /// <summary>
        /// Takes images using the brightfield illuminator
        /// </summary>
        public TakeBFCubes(
            LegoSlideScanner scanner,
            IlluminationManager illum,
            TriggerManager trigger,
            ITriggeredImagingSensor sensor,
            AcqResolution resolution,
            VectorizedTunableFilter tunableFilter,
            SpectralSegmentBasis basis,
            bool applyCompensation,
            bool performODConversion,
            Rectangle sensorRoi)
            : base(
                  scanner,
                  illum,
                  trigger,
                  sensor,
                  resolution,
                  tunableFilter,
                  basis,
                  EImagingMode.im_Brightfield,
                  basis.Exposure[0],
                  applyCompensation,
                  sensorRoi)
        {
            m_performODConversion = performODConversion;
            // The basis is kept for shading correction. The base already received
            // basis.Exposure[0] as the sensor exposure, so a null basis or an empty Exposure fails
            // before this body runs.
            m_spectralBasis = basis;
        }

        #endregion

        // always true,
        protected override bool NormalizeBinningResults => true;

        protected override CameraSettings CameraSettings => BrightfieldCameraSettings;

        /// <summary>
        /// Virtual so subclasses can replace the steps. The lamp pulse length uses the base's
        /// m_sensorExposureMs, not a value stored here.
        /// </summary>
        protected virtual Action[] SetupActions =>
            new Action[]
            {
                () =>
                {
                    m_scanner.SetObjectiveFilterAndLctfTruck(
                        m_objective.Name,
                        m_scanner.ScopeInfo.BrightfieldFilter,
                        TunableFilterPosition.Clear);
                },
                () => m_scanner.SetupForImagingMode(EImagingMode.im_Brightfield),
                () => m_illumination.Source = IlluminationManager.LightSource.BrightFieldLamp,
                () => m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs,
                () => m_illumination.ExposureMs = m_sensorExposureMs
            };

        public IEnumerable<ICube> Acquire(List<PointD_3D> sites)
        {
            if (sites == null)
                throw new ArgumentNullException(Properties.Resources.ERROR_ACQ_SITES);

            // Setup runs eagerly here, before any site is enumerated, and the stage moves happen
            // later.
            SetupForAcquisition();
            return AcquireImpl(sites, setStageLocation: true);
        }

        public virtual void SetupForAcquisition()
        {
            ParallelTaskRunner.RunAsParallelTasks(SetupActions, true);
        }

        /// <summary>
        /// Select is deferred, so enumerating the result twice moves the stage and acquires every
        /// cube again. Passing setStageLocation false captures each cube wherever the stage already
        /// is.
        /// </summary>
        protected IEnumerable<ICube> AcquireImpl(List<PointD_3D> sites, bool setStageLocation)
        {
            // The AcquireCube variant is picked once per call. With OD conversion, ushort sensor
            // data produces float cubes; without it, ushort is kept.
            var acquireCube = m_performODConversion ?
                new Func<PointD_3D, bool, Func<ImagePipelineInfo, nint>, ICube>(AcquireCube<ushort, float>) :
                new Func<PointD_3D, bool, Func<ImagePipelineInfo, nint>, ICube>(AcquireCube<ushort, ushort>);

            return sites.Select(
                p =>
                {
                    if(setStageLocation)
                        m_scanner.MoveToXYZ(p);

                    return acquireCube(
                        p,
                        false,
                        info =>
                        {
                            // Per-image callback: the optional correction runs before the image
                            // pointer is handed back for the cube.
                            ApplyCompensationIfRequested(info);

                            return info.Image;
                        });
                });
        }

        /// <summary>
        /// Does nothing unless compensation was requested. The correction is keyed by objective
        /// name, the spectral basis, and the camera settings with resample binning.
        /// </summary>
        private void ApplyCompensationIfRequested(ImagePipelineInfo info)
        {
            if (m_applyCompensation)
                m_scanner.BrightfieldReferenceStore.CorrectCubeShading(
                    info,
                    m_objective.Name,
                    m_spectralBasis,
                    CameraSettingsWithResampleBinning);
        }
    }
}
