/*
 * Acquires images from a slide scanner by coordinating a triggered sensor, the illumination, the
 * trigger and a tunable filter, producing either multi-state spectral cubes or single-plane
 * fluorescence and reflective images. TakeMsiBase prepares an MsiHelper palette when it is
 * constructed. AcquireCube then arms the trigger for the state count, enables filter triggering,
 * collects one plane per state through AcquirePlanes and wraps the planes in a cube with metadata,
 * retrying after a dropped frame or a stalled sequence up to MaxSensorTries. Single-plane takers
 * configure the objective, filter, illumination and trigger in their setup methods before
 * capturing one plane per call or per site.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using System.Drawing;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Base for multi-state takers: the constructor readies the palette, and AcquireCube or its
    /// single-type overload produces the cube for one site.
    /// </summary>
    abstract class TakeMsiBase<ScannerType> : TakeImagesBase<ScannerType> where ScannerType : VectorizedSlideScanner
    {
        protected const double MotionPrecision = 0.1;                 // Position grid (um)

        // Tell MSI imager which states to use and the acquisition exposure time
        protected readonly SpectralSegmentRules m_rules;
        /// <summary>
        /// The same exposure drives plane acquisition, the per-state exposure metadata in
        /// fluorescence mode and the exposure applied to the spectral basis.
        /// </summary>
        protected readonly float m_sensorExposureMs;
        protected readonly EImagingMode m_mode;
        protected readonly MsiHelper m_msiHelper;
        protected readonly bool m_applyCompensation;
        /// <summary>
        /// Built on the first optical-density conversion and reused afterwards, so it reflects the
        /// shading white point read at that moment.
        /// </summary>
        private float[] m_odConversionLut = null; // Used to convert counts to O.D., length 2^12

        #region Construction

        /** <summary>Constructs a MSI taker with the given hardware</summary> */
        protected TakeMsiBase( ScannerType scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
            AcqResolution resolution, VectorizedTunableFilter tunableFilter, SpectralSegmentRules rules, EImagingMode mode, float exposureMs, 
            bool applyCompensation, Rectangle sensorRoi )
            : base(scanner, illum, trigger, sensor, resolution.ObjectiveName, sensorRoi, resolution.Binning )
        {
            m_rules = rules;
            m_sensorExposureMs = exposureMs;
            m_mode = mode;
            m_msiHelper = new MsiHelper(tunableFilter, rules, mode);
            m_applyCompensation = applyCompensation;
            // With no states the constructor leaves the filter and palette untouched, and
            // AcquireCube later returns null instead of acquiring.
            if (m_msiHelper.StateCount == 0)
            {
                return;
            }

            // The filter is exercised and the imaging mode set before the palette is prepared and
            // its first entry selected.
            m_scanner.ExerciseFilterIfNeeded();
            m_scanner.SetupForImagingMode(mode);

            // Palette position is position with respect to other states (LEDs, set objective/filter)
            // Scanner position is position within absolute Z for the current objective, etc.

            // Prepare the palette and reset the starting position
            m_msiHelper.PrepareLctfPalette();
            // Selecting entry 0 makes the first triggered frame start at the first state of the
            // palette.
            m_msiHelper.SelectPaletteEntry(0);
        }

        #endregion

        #region Acquisistion

        /** <summary> Take a multi-state image at the current scanner position.  This is the default method
         * of acquiring an image, using no conversion method from 16 to 8 bits.</summary> */
        protected Mango.Data.ICube AcquireCube<T>(PointD_3D siteLocation, bool triggerMoveAfterwards, Func<ImagePipelineInfo, IntPtr> projection)
        {
            // Input and output types match, so a byte or ushort cube keeps its raw counts and no
            // optical-density conversion happens.
            return AcquireCube<T, T>(siteLocation, triggerMoveAfterwards, projection);
        }

        /** <summary> Take a multi-state image at the current scanner position.  This method of acquiring an image 
         * allows the setting of a 16 to 8 method in the ImageConversionType.</summary> */
        protected Mango.Data.ICube AcquireCube<TIn, TOut>(PointD_3D siteLocation, bool triggerMoveAfterwards, Func<ImagePipelineInfo, IntPtr> projection)
        {
            if (m_msiHelper.StateCount == 0)
            {
                return null;
            }

            int retryCount = 0;
            // The site is corrected by this objective's offset from nominal, and the image origin
            // is computed once so every retry stamps the same origin.
            var offset = Scanner.Data.DataUtilitiesBase.ObjectiveOffsetFromNominal(m_objective.Name);
            var modified = siteLocation - offset;
            PointD_3D myImageOrigin = ImageOrigin(modified);
            // A failure whose recovery succeeds counts as one retry and the loop re-arms the
            // trigger; a failed recovery rethrows; a successful acquisition returns from inside
            // the loop.
            while (retryCount < MaxSensorTries)
            {
                // Translated as StateCount + 1, where the count specifies 'iterations' of the palette
                m_trigger.ConfigureLCTFTrigger(m_msiHelper.StateCount, triggerMoveAfterwards, m_msiHelper.LctfSettleMsCurrentPalette);
                m_msiHelper.EnableTunableFilterTrigger(true);
                try
                {
                    // Acquire the images.  As this is a tunable filter operation, superpose the state groups in sequence
                    List<IntPtr> planes = AcquirePlanes<IntPtr>(m_msiHelper.StateCount, m_sensorExposureMs, projection);
                    // Filter triggering is switched off once all planes are in, before the cube is
                    // assembled.
                    m_msiHelper.EnableTunableFilterTrigger(false);
                    return MakeCubeFromPlanes<TIn, TOut>(planes, myImageOrigin);
                }
                catch (Scanner.Data.ImagingSensorDroppedFrameException e)
                {
                    if (RecoverAfterDroppedFrame(e.DroppedFrameCount))
                    {
                        ++retryCount;
                    }
                    else
                    {
                        throw e;
                    }
                }
                catch (Scanner.Data.AcquisitionSequenceStalledException e)
                {
                    if (RecoverFromStalledAcquisitionSequence(e.PendingCameraFrameCount))
                    {
                        ++retryCount;
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
            // Reached only after MaxSensorTries attempts each ended in an exception that was
            // recovered from.
            throw new Dralaren.Acquisition.ImagingSensorException("Failed to acquire an image after tries: " + MaxSensorTries);
        }

        /** <summary> Returns a cube correctly constructed for the planes, converting to optical density if requested</summary> */
        protected Mango.Data.ICube MakeCubeFromPlanes<TIn, TOut>(List<IntPtr> planes, PointD_3D nominalLocation)
        {
            // Cube width and height come from the readout extent reduced by the resample binning,
            // matching the size of the projected planes.
            Rectangle resampledExtent = DrawingUtil.DivideBy(ImageReadoutExtent, m_resampleBinning);
            System.Array cubeData = null;
            var sourceType = System.Type.GetTypeCode(typeof(TIn));
            Type destType = typeof(TOut);
            var destTypeCode = System.Type.GetTypeCode(destType);

            // Stays at the enum's default value unless the optical-density branch below sets it.
            EPixelUnitType resultUnits = new EPixelUnitType();
            bool convertODFlag = false;
            switch (sourceType)
            {
                // An 8-bit source accepts only an 8-bit destination; any other destination type
                // throws.
                case TypeCode.Byte:
                    {   // From 8 bit, assume source can not be converted to 16 bit
                        if (destTypeCode != sourceType)
                        {
                            throw EnumUtils.UnrecognizedException(destTypeCode, "destTypeCode");
                        }
                        byte[,,] data8 = null;
                        General.CubeFromPlanes(ref data8, planes.ToArray(), resampledExtent.Size);
                        cubeData = data8;
                        break;
                    }
                case TypeCode.UInt16:
                    {   // From 16 bit 
                        ushort[,,] data16 = null;
                        // A 16-bit source accepts a ushort destination (raw counts) or a float
                        // destination, which selects optical-density conversion below.
                        if ((destTypeCode == sourceType) || (destTypeCode == TypeCode.Single))
                        {
                            General.CubeFromPlanes(ref data16, planes.ToArray(), resampledExtent.Size);
                            cubeData = data16;
                        }
                        else
                        {
                            throw EnumUtils.UnrecognizedException(destTypeCode, "destTypeCode");
                        }

                        if (destTypeCode == TypeCode.Single)
                        {
                            // Convert to optical density through the lookup table
                            if (m_odConversionLut == null) { m_odConversionLut = MakeODConversionLut(); };
                            float[,,] data16AsOd = null;
                            // Each raw count indexes the lookup table, replacing the raw ushort
                            // cube with a float cube in optical-density units.
                            PixelMath.ApplyLut(ref data16AsOd, data16, m_odConversionLut, 0, true);
                            cubeData = data16AsOd;
                            resultUnits = EPixelUnitType.pu_OpticalDensity;
                            convertODFlag = true;
                        }
                        break;
                    }
                default: {
                        throw EnumUtils.UnrecognizedException(sourceType, "sourceType");
                    }
            }

            // Entries stay zero unless imaging is fluorescence, where every state gets the sensor
            // exposure.
            float[] expTimePerState = new float[m_msiHelper.StateCount];
            if (m_mode == EImagingMode.im_Fluorescence)
            {   // Not sure if should use illum exposure or sensor, answer the same for today's in all states...
                ArrayUtil.AssignAll(expTimePerState, this.m_sensorExposureMs);
            }
            var noRescale = ResampleSettings.Unity;
            var camInfo = this.CameraSettings;
            var createdSettings = new CameraSettings(camInfo.Gain, camInfo.Offset, camInfo.Bits, camInfo.Speed, camInfo.Binning,
                                                     SensorExtentWithRoi, camInfo.FrameAverageCount);
            // Scaling metadata is derived from the per-state exposures, so non-fluorescence cubes
            // pass all-zero times.
            UnitConversionTable scaleInfo = RawScalingInfo(expTimePerState);
            // A single basis built from the rules with the sensor exposure applied describes the
            // whole cube.
            SpectralSegmentBasis[] unityWavelengthBasis = new SpectralSegmentBasis[] {
                m_rules.ApplyExposureTime(m_sensorExposureMs) };
            // Depth is the number of planes acquired, and each cube gets the current time and a
            // fresh Guid.
            var cubeInfo = new CubeInfo(resampledExtent.Size, (uint)planes.Count, noRescale, String.Empty, String.Empty,
                convertODFlag, false, EImageFormat.cft_Cube, m_mode, destType, resultUnits, scaleInfo, unityWavelengthBasis,
                createdSettings, InstrumentConfiguration, DateTime.Now, Guid.NewGuid(),
                nominalLocation);
            return new Mango.Data.Cube(cubeData, cubeInfo);
        }

        /** <summary> Make a lookup table for converting the data (1-4096) into Optical Density (0-4) </summary> 
            <remarks> Uses the scanner shading parameters </remarks> **/
        private float[] MakeODConversionLut()
        {
            double whitePoint = m_scanner.ShadingWhitePoint;
            float[] LUT = new float[4096];
            for (int i = 0; i < 4096; i++)
            {   // Saturate
                // Counts at or below the dark offset saturate to 4.0, which also avoids a log of
                // zero or of a negative value.
                if (i <= DarkOffset) { LUT[i] = 4.0f; continue; }
                // OD is log10 of the white point over the dark-subtracted count; for example, with
                // white point 4000 and dark offset 100, count 500 gives log10(4000 / 400) = 1.0,
                // and counts above white point plus offset give negative values.
                LUT[i] = (float)(Math.Log10(whitePoint / (i - DarkOffset)));
            }
            return LUT;
        }

        #endregion
    }

    /** <summary> Take a single plane image using FL optics at the Z and XY scanner position, 10 micron resolution</summary> */
    class TakeSinglePlaneFLImage : TakeSinglePlaneImageBase<VectorizedSlideScanner, ushort[,]>, ILiveViewTaker<ushort[,]>
    {
        /// <summary>
        /// Sets where the tunable filter sits in the filter truck move; AfterBulb here, while the
        /// MSI subclass switches it to BeforeBulb.
        /// </summary>
        protected TunableFilterPosition m_tunableFilterPosition;

        #region Construction

        public TakeSinglePlaneFLImage(VectorizedSlideScanner scanner, IlluminationManager illum,
            TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution resolution,
            ExposureExcitedFilterPair exposureAndFilter, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, exposureAndFilter, Rectangle.Empty, applyCompensation)
        {
            this.m_tunableFilterPosition = TunableFilterPosition.AfterBulb;
        }

        #endregion

        #region Acquisition

        /// <summary> Does the prep work to configure for acquisition</summary>
        public virtual void SetupForAcquisition()
        {
            // Moving the objective, filter pair and truck and setting fluorescence mode are issued
            // as parallel tasks before the illumination is configured.
            ParallelTaskRunner.RunAsParallelTasks(new Action[] {
                // Uses filter truck filter changer...
                () => m_scanner.SetObjectiveFilterAndLctfTruck(m_objective.Name, ExposureFilterSettings.FilterPair, m_tunableFilterPosition),
                () => m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence)
            }, true);

            // Illumination is configured only after the hardware setup tasks above have been run.
            m_illumination.PostPulseDelayMs = Scanner.Data.ConfigHelperBase.FluorescencePostPulseTriggerDelay;

            // Setup the illumination for the acquisition
            m_illumination.Source = IlluminationManager.LightSource.FluorescenceLamp;
            m_illumination.FlLampEnabled = true;
            m_illumination.ExposureMs = ExposureMs;

            // Setup the LEDs and trigger
            SelectLEDBands(ExposureFilterSettings);
            // Single-frame triggering matches AcquireAtCurrentLocation, which captures exactly one
            // plane.
            m_trigger.ConfigureSingleFrame();
        }

        /** <summary> Called to take an image at the current scanner position</summary> */
        public ushort[,] AcquireAtCurrentLocation()
        {
            // One plane is requested, so First returns the only image, already compensated if
            // requested and copied to a managed array.
            return AcquirePlanes<ushort[,]>(1, ExposureMs, (imageInfo) => ProcAndReturn(imageInfo)).First();
        }

        // See TakeImagesBase
        public bool RecoverAfterDroppedFrame(Scanner.Data.ImagingSensorDroppedFrameException e)
        {
            // Adapts the exception form expected by the live-view interface to the base recovery,
            // which needs only the dropped frame count.
            return base.RecoverAfterDroppedFrame(e.DroppedFrameCount);
        }

        private ushort[,] ProcAndReturn(ImagePipelineInfo imageInfo)
        {
            // Compensation runs on the pipeline image before it is copied out, so the returned
            // array holds compensated data.
            CompensateIfRequested(imageInfo);
            return Scanner.Data.ImageProcessingUtils.GetManagedImage(imageInfo);
        }

        #endregion
    }

    /// <summary>
    /// Fluorescence single-plane taker that places the tunable filter before the bulb and keeps its
    /// palette ready at the first state.
    /// </summary>
    class TakeSinglePlaneFLMsi : TakeSinglePlaneFLImage
    {
        private readonly MsiHelper m_msiHelper;
        public TakeSinglePlaneFLMsi( VectorizedSlideScanner scanner, IlluminationManager illum,
                TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution resolution, 
                VectorizedTunableFilter tunableFilter, SpectralSegmentRules rules, float expTime, 
                bool applyCompensation)
            : base (scanner, illum, trigger, sensor, resolution, 
                            new ExposureExcitedFilterPair(expTime, rules.ExcitedFilterPair), applyCompensation)
        {
            this.m_tunableFilterPosition = TunableFilterPosition.BeforeBulb;
            // Runs after the base constructor, replacing the reference table with one holding only
            // the extract for this rules' filter pair.
            if (m_applyCompensation)
            {
                m_refExtractTable = new Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract>();
                m_refExtractTable[rules.ExcitedFilterPair] = scanner.FluorescenceReferenceStore.GetExtract(
                    scanner.ScopeInfo.GetObjectiveByName(resolution.ObjectiveName), rules.ExcitedFilterPair, CameraSettings, ImageReadoutExtent, m_resampleBinning, true);
            }
            m_msiHelper = new MsiHelper(tunableFilter, rules, Mango.Data.EImagingMode.im_Fluorescence);
            // With no states the palette is not prepared here.
            if (m_msiHelper.StateCount == 0)
            {
                return;
            }

            this.PrepareLctfPalette();
        }

        private void PrepareLctfPalette()
        {   // Uses choice of solid state lambda shutter/ filter wheel shutter 
            m_msiHelper.PrepareLctfPalette();
            m_msiHelper.SelectPaletteEntry(0);
        }

        /// <summary> Does the prep work to configure for acquisition</summary>
        public override void SetupForAcquisition()
        {
            base.SetupForAcquisition();
            // The palette is re-prepared and entry 0 reselected after the base setup has moved the
            // objective, filter and truck.
            PrepareLctfPalette();
        }
    }

    /** <summary> Generic, single plane reflective acquirer </summary> */
    abstract class TakeSinglePlaneReflectiveImageBase<ScannerType> : TakeImagesBase<ScannerType> where ScannerType : VectorizedSlideScanner
    {
        /// <summary>
        /// Used both as the illumination exposure and as the exposure passed to AcquirePlanes for
        /// each site.
        /// </summary>
        protected float m_exposure = 0.0f;
        protected IlluminationManager.LightSource LightSource { get; private set; }

        public TakeSinglePlaneReflectiveImageBase(
            ScannerType scanner, 
            IlluminationManager illum, 
            TriggerManager trigger, 
            ITriggeredImagingSensor sensor, 
            string objectiveName,
            byte resampleBinning,
            float exposure
            )
            : base (scanner, illum, trigger, sensor, objectiveName, Rectangle.Empty, resampleBinning)
        {
            this.m_exposure = exposure;
            // Defaults to the green label LED; the setter is private, so the source is fixed for
            // this instance.
            this.LightSource = IlluminationManager.LightSource.Label_Green;
        }

        /// <summary>
        /// Setup runs once, then every site is visited; an empty site list still configures the
        /// hardware but returns an empty list.
        /// </summary>
        public List<T> AcquireAndProject<T>(List<PointD_3D> sites, ImagePipelineDelegate<T> projection)
        {
            AcquisitionSetup();
            return AcquireImpl<T>(sites, projection);
        }

        protected virtual void AcquisitionSetup()
        {
            m_illumination.Source = LightSource;
            m_illumination.ExposureMs = m_exposure;
            m_illumination.PostPulseDelayMs = ConfigHelperBase.LabelLEDPostPulseDelayMs;
            m_trigger.ConfigureSingleFrame();
        }

        protected List<T> AcquireImpl<T>(List<PointD_3D> sites, ImagePipelineDelegate<T> projection)
        {
            List<T> results = new List<T>();
            foreach (var site in sites)
            {
                // The scanner moves before each capture, and results are appended in site order,
                // one projected plane per site.
                m_scanner.MoveToXYZ(site);
                results.AddRange(AcquirePlanes( 1, m_exposure, imageInfo => projection(imageInfo) ));
            }

            return results;
        }
    }

    /** <summary> Acquire a single plane UV Crosshair </summary> */
    class TakeSingleReflectiveImage<ScannerType> : TakeSinglePlaneReflectiveImageBase<ScannerType>, ILiveViewTaker<ushort[, ]> where ScannerType : VectorizedSlideScanner
    {
        public TakeSingleReflectiveImage(ScannerType scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                         string objectiveName, byte resampleBinning, float exposure)
            : base(scanner, illum, trigger, sensor, objectiveName, resampleBinning, exposure)
        {
        }

        /// <summary>
        /// Reflective capture reports the reflective camera settings in place of the base settings.
        /// </summary>
        protected override CameraSettings CameraSettings
        {
            get { return this.ReflectiveCameraSettings; }
        }

        // Super implementing <see cref="ILiveViewTaker"/>
        public void SetupForAcquisition()
        {   // Less setup than TakeSinglePlaneFLImage because nothing needs to be changed before the move 
            List<Action> tasks = new List<Action>();
            tasks.Add(() => m_scanner.SetupForImagingMode(EImagingMode.im_Fluorescence));
            // A case-sensitive match on "4X" selects wide-FOV imaging; other objectives go through
            // the brightfield filter with the filter after the bulb.
            if (m_sensorResolution.ObjectiveName.Equals("4X"))
            {
                tasks.Add(() => m_scanner.SetWideFOVImaging());
            }
            else
            {
                // UV and VIS reflective imaging occurs through the brightfield filter.
                tasks.Add(() => m_scanner.
                    SetObjectiveFilterAndLctfTruck(m_sensorResolution.ObjectiveName, m_scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.AfterBulb));
            }
            ParallelTaskRunner.RunAsParallelTasks(tasks, true);

            // Illumination, post-pulse delay and single-frame trigger are set only after the
            // parallel hardware tasks.
            base.AcquisitionSetup();
        }

        public ushort[,] AcquireAtCurrentLocation()
        {
            // Unlike the fluorescence taker, no compensation is applied; the raw pipeline image is
            // copied to a managed array.
            return AcquirePlanes<ushort[,]>(1, m_exposure, (imageInfo) => Data.ImageProcessingUtils.GetManagedImage(imageInfo)).First();
        }

        public bool RecoverAfterDroppedFrame(Scanner.Data.ImagingSensorDroppedFrameException e)
        {
            return base.RecoverAfterDroppedFrame(e.DroppedFrameCount);
        }

    }
}
