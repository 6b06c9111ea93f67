/*
 * Builds one multi-band image cube for each region on a vectorized slide scanner, in brightfield
 * or fluorescence mode. An AcquireRegion overload picks the site heights: one autofocuses at every
 * sample location and fits the readings to a surface, and the other keeps the current stage Z.
 * Both set m_focusBand first and then share one imaging path. That path maps the sites through an
 * optional coordinate transform and captures every site once per protocol band. Each band's tiles
 * are mosaiced into a region cube, and the band cubes are concatenated. In fluorescence mode,
 * per-band wedge offsets shift the stage, saturation may lower the exposure, and a reference
 * calibration table is attached.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Drawing;

namespace Scanner.Acquisition
{
    /// <summary>
    /// ScannerType is constrained to IVectorizedSlideScanner so that m_scanner can be asked for
    /// stage, scope, exposure, fluorescence capture and reference-store data without casts.
    /// </summary>
    public abstract class MsiAcquisitionImplBase<ScannerType> : InstrumentTaskWithProgress where ScannerType : IVectorizedSlideScanner
    {
        protected readonly ScannerType m_scanner;
        protected readonly Protocol m_protocol;
        /// <summary>
        /// The band that chromatic Z offsets are measured against; both AcquireRegion overloads
        /// assign it before any capture, and ComputeChromaticOffset dereferences it on every field.
        /// </summary>
        protected SpectralSegmentBasis m_focusBand;
        protected double? m_condenserHeight;
	
        // MSCB Bug #290203
        private Dictionary<string, SizeD> m_msiWedgeCorrectionPerBand;

        /// <summary>
        /// Called once per region by CollectFocusInformation; the returned focuser is given the
        /// coordinate transform and then driven once for each sample location.
        /// </summary>
        protected abstract AutoFocuser CreateFocuser(FocusInfo focusInfo);

        /// <summary>
        /// Brightfield capture hook; CaptureSingleField always passes a single stage position, the
        /// protocol binning and convertToOD set to true.
        /// </summary>
        protected abstract ICube TakeBFCube(List<PointD_3D> stagePositions, SpectralSegmentRules rules,
            float exposureMs, Rectangle roi, byte binning, bool convertToOD);
        
        /// <summary>
        /// The wedge table is filled only in fluorescence mode; in any other mode it stays null,
        /// and GetRegionCube then uses a zero pixel offset and attaches no wedge correction.
        /// </summary>
        public MsiAcquisitionImplBase(ScannerType scanner, Protocol proto, string name,
            string description, out List<string> warnings) : base(InstrumentTaskType.Acquisition, name, description)
		{
			m_scanner = scanner;
			m_protocol = proto;

            if (ImagingMode == EImagingMode.im_Fluorescence)
            {
                // MSCB Bug #290203, precompute these
                m_msiWedgeCorrectionPerBand = DataUtilitiesBase.GetWedgeOffsetPixels(m_protocol.MsiBands, out warnings);
            }
            else
            {
                // The out parameter must be assigned on every path, so callers get null rather
                // than an empty list outside fluorescence mode.
                warnings = null;
            }
		}
		
		/// <summary>
		/// Recomputed from the protocol objective on every read; CaptureSingleField adds it to each
		/// site and BackTransformSite subtracts it.
		/// </summary>
		protected SizeD_3D ObjectiveOffset
        {
            get
            {
                return DataUtilitiesBase.ObjectiveOffsetFromNominal(m_protocol.MsiObjective);
            }
        }
		
		// The following are shortcuts to members of the protocol member variable
        protected EImagingMode ImagingMode { get { return m_protocol.ImagingMode; } }
        protected AcqResolution MsiResolution { get { return m_protocol.MsiResolution; } }
        protected string MsiObjective { get { return MsiResolution.ObjectiveName; } }
		
	    /// <summary>
	    /// Autofocused entry point: the focus band is fixed first, then every sample location gets
	    /// a measured or fitted Z before imaging starts.
	    /// </summary>
	    public Cube AcquireRegion(MsiRegion region, FocusInfo focusInfo,
            CoordinateTransform coordTransform, string barcodeText)
        {
            // Must run before imaging, because every capture's chromatic offset is taken relative
            // to m_focusBand.
            PrepareForMsiRun();

            // *** FOCUSING ***
            Log.TraceDebug("Focusing on main MSI region band for mode {0}");

            // Throws FocusMeasurementException when no sample location yields a valid sharpness
            // reading, so no image is taken in that case.
            var imagingSites = CollectFocusInformation(region, coordTransform, focusInfo);

            // *** IMAGING ***
            return AcquireRegionGivenImagingSites(region, imagingSites,
                coordTransform, barcodeText);
        }


        /// <summary>
        /// Entry point without autofocus: every site takes the current stage Z, and no coordinate
        /// transform is applied.
        /// </summary>
        public Cube AcquireRegion(MsiRegion region, string focusBand, string barcodeText)
        {
            if (ImagingMode == EImagingMode.im_Brightfield)
            {
                m_focusBand = AcqUtilities.MonoBFBand(m_scanner, 540, 10);
            }
            else
            {
                // In fluorescence mode the caller-named band is used as is, without the focus
                // exposure factor PrepareForMsiRun applies; a null lookup result surfaces as a
                // NullReferenceException at the first capture.
                m_focusBand = m_protocol.MsiBands.GetBandByExcitedBandID(focusBand);
            }

            // Subtracting the objective offset here cancels the one CaptureSingleField adds, so
            // each field is taken at its sample XY and the current stage Z plus only chromatic and
            // wedge shifts.
            var imagingSites = RedistributeRough(region).Select(BackTransformSite).ToList();

            return AcquireRegionGivenImagingSites(region, imagingSites, null, barcodeText);
        }

        /// <summary>
        /// Sets the m_focusBand field
        /// </summary>
        private void PrepareForMsiRun()
        {
            // Brightfield always focuses on the fixed mono band and skips the exposure scaling
            // below.
            if (ImagingMode == EImagingMode.im_Brightfield)
            {
                m_focusBand = AcqUtilities.MonoBFBand(m_scanner, 540, 10);
                return;
            }

            // Add for #290470, but only cover FL scenario.
            var msiFocusBand = m_protocol.MsiBands.GetBandByExcitedBandID(m_protocol.MsiFocusBand);
            // Null means the protocol's focus band ID is not among its imaging bands, so an
            // exposure is derived from the interactive-scan focus band instead.
            if (msiFocusBand == null)
            {
                Log.TraceWarning("The interactive scan and imaging mode use different bands\n" +
                    "using auto-calculated exposure time.");
                
                var msiScanFocusBand = m_protocol.ScanBands.GetBandByExcitedBandID(m_protocol.ScanFocusBand);

                // The factor is the square of the scan-to-imaging numerical aperture ratio, or 1
                // when either objective has no tabulated value; e.g. NA 0.5 and 0.75 give
                // (0.5/0.75)^2 ≈ 0.444.
                var resPowerFactorInMag = ExposureRules.HasTabulatedNumericalAperture(m_protocol.ScanObjective)
                    && ExposureRules.HasTabulatedNumericalAperture(m_protocol.MsiObjective)
                    ? Math.Pow(ExposureRules.GetNumericalAperture(m_protocol.ScanObjective)
                        / ExposureRules.GetNumericalAperture(m_protocol.MsiObjective), 2)
                    : 1;
                // Example: a 10 ms scan exposure with factor 0.444 gives 10 × 0.444 / 0.25 ≈ 17.8
                // ms.
                var msiFocusBandExp = msiScanFocusBand.Exposure[0] * resPowerFactorInMag / 0.25;
                msiFocusBand = new SpectralSegmentRules(msiScanFocusBand.ExcitedFilterPair,
                        msiScanFocusBand.ExcitedFilterPair.DefaultMsiIndex(true), true)
                    .ApplyExposureTime((float)msiFocusBandExp);
            }

            // The focus exposure is the imaging band's first exposure times a configured factor,
            // so whichever band was chosen above, autofocus runs at a scaled exposure.
            var autoFocusExp = msiFocusBand.Exposure[0]
                * ConfigHelperBase.MsiFocusExposureFactorFromMsi;
            m_focusBand = msiFocusBand.ApplyExposureTime((float)autoFocusExp);
        }

        // collect a good zPosition calibration by doing a full round of focus
        // readings. discard outliers and use what's left to interpolate at whatever
        // points we didn't read
        private List<ImageSite> CollectFocusInformation(MsiRegion region, CoordinateTransform coordTransform, 
            FocusInfo focusInfo)
        {
            // Runs one autofocus per sample location, keeps only valid readings, and turns them
            // into one ImageSite per sample location.
            Log.TraceDebug("Beginning focusing of MSI region[{0}]:{1}", region.TrackingID, region.Extent.Center.ToPoint);
            var autoFocuser = CreateFocuser(focusInfo);

            autoFocuser.CoordinateTransform = coordTransform;

            Log.TraceDebug("  Field Grid: {0}", region.FieldGrid.Area());

            List<AutoFocusBase.FocusReading> readings = new List<AutoFocusBase.FocusReading>();

            // Cancellation is checked inside the focuser through m_cancelToken, so a cancel can
            // stop this loop partway.
            foreach (var point in region.SampleLocations)
            {
                // do the per-field focus
                autoFocuser.SetupForProcessing(point, ImagingMode);
                autoFocuser.Process(m_cancelToken, 0);

                // Invalid readings are dropped here, so later outlier counts only ever see
                // readings with valid sharpness.
                if (autoFocuser.Reading.SharpnessIsValid)
                {
                    readings.Add(autoFocuser.Reading);
                }
            }

            if (readings.Count > 0)
            {
                // Z values come from the fit, not straight from the readings, so locations whose
                // focus failed still get a site; ToList forces the lazy projection once.
                var sites = ComputeZPositions(region.SampleLocations, readings);
                return sites.ToList();
            }
            else
            {
                // Bug 270672 - Display a more verbose error message - something went wrong with focusing.
                throw new FocusMeasurementException("FocusStatus Invalid");
            }
        }

        /// <summary>
        /// Called only in brightfield mode, with the untransformed sites and the transform, so an
        /// override can map positions itself; the base does nothing.
        /// </summary>
        protected virtual void ConfigureCondenser(List<ImageSite> imagingSites, CoordinateTransform coordXform)
        {
            // optional
        }

        /// <summary>
        /// The number of surviving readings chooses the model: 0 throws, 1 gives a flat Z, 2
        /// projects along the line through both, and 3 or more fit a plane through the centroid.
        /// </summary>
        private IEnumerable<ImageSite> ComputeZPositions(IEnumerable<PointD> xyLocs, List<AutoFocusBase.FocusReading> readings)
        {
            var goodPoints = RemoveFocusOutliers(readings);

            switch (goodPoints.Count)
            {
                // Three or more points: every XY location is placed on the fitted plane, so Z
                // varies with both X and Y.
                default:
                    PointD_3D centroid;
                    var plane = GeometryHelpers.FitPlane(goodPoints, out centroid);
                    return xyLocs.Select((p) => new ImageSite(
                        GeometryHelpers.PlaceOnPlane(p, plane.ToPointD_3D, centroid), false));

                case 0:
                    throw new FocusMeasurementException("Autofocus could not find signal on any field...");

                case 1:
                    // One point: every location gets that single Z.
                    var z = goodPoints[0].Point.Z;
                    return xyLocs.Select((p) => new ImageSite(new PointD_3D(p, z), false));
                    
                case 2:
                    var points1 = goodPoints.Select((p) => p.Point);
                    // Two points: each location's Z comes from projecting it onto the line through
                    // the two readings; the Select stays lazy until the caller enumerates it.
                    return xyLocs.Select((p) => new ImageSite(new PointD_3D(p, points1.ProjectAlongLine(p)), false));
            }
        }

        /// <summary>
        /// With fewer than 3 valid readings there is no meaningful median, so all of them are
        /// returned unchanged.
        /// </summary>
        private static List<AutoFocusBase.FocusReading> RemoveFocusOutliers(List<AutoFocusBase.FocusReading> readings)
        {
            var goodPoints = readings.Where(r => r.SharpnessIsValid).ToList();

            if (goodPoints.Count >= 3)
            {
                var zs = goodPoints.Select((p) => p.Point.Z).OrderBy(x => x).ToArray();
                // For an even count this takes the upper middle value; Z values 10, 12, 13, 50
                // sort to index 2, so the median is 13.
                var med = zs[zs.Length / 2];
                var threshold = ConfigHelperBase.FocusOutlierThresholdMicrons;
                // With a threshold of 5 microns, 10, 12 and 13 are kept around 13 and 50 is
                // dropped; a reading exactly at the threshold is kept.
                var kept = goodPoints.Where((p) => Math.Abs(p.Point.Z - med) <= threshold).ToList();
                // The drop count is measured against all readings passed in, invalid ones
                // included, which equals the valid count when called from CollectFocusInformation.
                if (kept.Count < readings.Count)
                {
                    Log.TraceInformation("Ignoring {0} focus points as outliers", readings.Count - kept.Count);
                }
                
                return kept;
            }
            else
            {
                return goodPoints;
            }
        }

        /// <summary>
        /// Gives every sample location the stage's current Z, with IsBlank false, so no focus
        /// reading is needed.
        /// </summary>
        private List<ImageSite> RedistributeRough(MsiRegion region)
        {
            var stagePos = m_scanner.StageInfo.CurrentPosition;
            var stageZ = stagePos.Z;
            var imagingSites = region.SampleLocations.Select((p) => new ImageSite(
                new PointD_3D(p, stageZ), false)).ToList();

            return imagingSites;
        }

        // apply the coordinate transform to the imaging sites, returning a new list
        protected List<ImageSite> ApplyCoordinateTransform(IEnumerable<ImageSite> sites,
            CoordinateTransform coordTransform)
        {
            // With no transform the sites are only copied to a new list, which lets the second
            // AcquireRegion overload pass null.
            if (coordTransform == null)
                return sites.ToList();

            // Only XY goes through the transform; Z and the blank flag are carried over unchanged.
            var shiftedSites = sites.Select(e => new ImageSite(
                    new PointD_3D(
                        coordTransform.GetStagePosition(e.Location.XY),
                        e.Location.Z),
                    e.IsBlank))
                .ToList();

            if (Log.IsDebug)
            {
                // Zip pairs each input site with its result by position, which holds because the
                // Select above keeps order and count.
                foreach (var pair in sites.Zip(shiftedSites, (a, b) => new Pair<ImageSite, ImageSite>(a, b)))
                {
                    Log.TraceDebug("ApplyCoordTransform {0} -> {1}",
                        pair.First.Location.XY.ToPoint, pair.Second.Location.XY.ToPoint);
                }
            }
            return shiftedSites;
        }

        private Cube AcquireRegionGivenImagingSites(MsiRegion region, List<ImageSite> imagingSites,
            CoordinateTransform coordTransform, string barcodeText)
        {
            // this Brightfield-only call must be done in the proper coordinate frame
            if (m_protocol.ImagingMode == EImagingMode.im_Brightfield)
            {
                // Runs before the transform is applied, so the override sees the same sites the
                // focus step produced.
                ConfigureCondenser(imagingSites, coordTransform);
            }

            // Every later capture adds objective, chromatic and wedge offsets on top of these
            // transformed positions.
            var correctedSites = this.ApplyCoordinateTransform(imagingSites, coordTransform);
            return (Cube)GetRegionCube(correctedSites, region, barcodeText);
        }
        
        /// <summary>
        /// Bands are processed in protocol order, and each band captures every site before the next
        /// band starts, so the concatenated channels follow MsiBands order.
        /// </summary>
        private ICube GetRegionCube(IEnumerable<ImageSite> points, MsiRegion regionOfInterest, string barcodeText)
        {
            SpectralSegmentBasis band = null;
            var cubes = new List<ICube>();

            // m_msiWedgeCorrectionPerBand will be null in BF mode
            foreach (var b in m_protocol.MsiBands)
            {
                band = b;

                Log.TraceDebug("Starting to take cubes for region[{0}]", band.PublicName);

                // The stored wedge offset is in pixels; multiplying by microns per pixel for the
                // imaging objective gives a stage shift, e.g. (2, -1) px at 0.5 µm/px gives (1,
                // -0.5) µm; a band missing from the table throws KeyNotFoundException.
                var wedgeOffsetPixels = (m_msiWedgeCorrectionPerBand != null)
                    ? m_msiWedgeCorrectionPerBand[band.FilterPair.IDString]
                    * m_scanner.Get_MPP(MsiObjective) // in microns
                    : SizeD.Empty;

                var cube = GetCubeForRegion(points.ToList(), band, regionOfInterest, wedgeOffsetPixels, barcodeText);

                cubes.Add(cube);
            }

            // Post-imaging processing: absolute FL normalization 
            if (ImagingMode == EImagingMode.im_Fluorescence) {
                // Runs after all bands are captured, because the calibration table is built from
                // every band cube together.
                NormalizeAbsoluteFluorescenceBrightness(cubes, MsiObjective);
            }

            // A single band is returned as captured; several are joined by
            // ImageOperations.ConcatenateCubes.
            ICube result = cubes.Count == 1
                ? cubes[0]
                : ImageOperations.ConcatenateCubes(cubes);

            // The wedge table is attached only if at least one band has a nonzero offset, so
            // all-zero tables leave the info unchanged.
            if (m_msiWedgeCorrectionPerBand != null
                && m_msiWedgeCorrectionPerBand.Values.Any(sz => sz != SizeD.Empty))
            {
                result.Info.WedgeCorrection = m_msiWedgeCorrectionPerBand;
            }
            
            return result;
        }

        /// <summary>
        /// Exposure starts at the band's first value and can only be changed by saturation
        /// handling, which then carries it into later sites.
        /// </summary>
        private ICube GetCubeForRegion(List<ImageSite> sites, SpectralSegmentBasis band, MsiRegion region,
            SizeD pixelOffset, string barcodeText)
        {
            var exposure = band.Exposure.First();
            var regionArea = region.FieldROI.MultiplyBy(MsiResolution.Binning);
            var dictionary = new Dictionary<ImageSite, ICube>();
            foreach (var imageSite in sites)
            {
                CancelIfRequested();

                Log.TraceInformation("Starting image capture at stage position {0}", imageSite.Location);

                // The ROI is the field ROI scaled by binning, so the same rectangle is used for
                // every capture and re-exposure in this band.
                ICube cube = CaptureSingleField(imageSite, band, exposure, regionArea, pixelOffset);

                if (m_protocol.ImagingMode == EImagingMode.im_Fluorescence)
                {
                    if (m_protocol.FieldSaturationProtectionType == SaturationProtectionType.ExposureTime)
                    {
                        // Saturation handling applies only in fluorescence mode with exposure-time
                        // protection; otherwise a saturated field is kept as captured.
                        if (HasSaturatedPixels(cube))
                        {
                            Log.TraceInformation("Adjusting exposure time for band {0}",
                                                 band.PublicName);

                            var oldExposure = exposure;
                            try
                            {
                                // The scanner's auto-exposure starts from the current exposure
                                // with the ignored-brightest fraction and margin; First of the
                                // returned pair becomes the running exposure.
                                exposure = m_scanner.AutoExposeFLMsi(
                                                                  MsiResolution,
                                                                  band,
                                                                  regionArea,
                                                                  exposure,
                                                                  DataUtilitiesBase.IgnoreBrightestPopulationFL,
                                                                  DataUtilitiesBase.ExposureMarginFL).First;

                                // The field is reshot only when the new exposure is shorter;
                                // otherwise the first capture stands.
                                if (exposure < oldExposure)
                                {
                                    Log.TraceInformation("Narrowing band exposure to {0}ms", exposure);
                                    cube = CaptureSingleField(imageSite, band, exposure, regionArea, pixelOffset);
                                }
                                else
                                {
                                    Log.TraceInformation("No exposure adjustment needed, " +
                                        "(set point was {0}ms)", oldExposure);
                                }
                            }
                            catch (InstrumentException e)
                            {
                                // Failing to narrow enough keeps the saturated cube and leaves
                                // exposure unassigned, so it stays at oldExposure; any other
                                // instrument error propagates.
                                if (e.ErrorCode == Instrument.ErrorCode.SaturationProtectionException)
                                {
                                    Log.TraceInformation("Cannot narrow exposure enough...");
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
                else if (ImagingMode == EImagingMode.im_Brightfield)   // brightfield mode
                {
                    Log.TraceDebug("Brightfield Exposure is ");
                }

                dictionary[imageSite] = cube;
            } // each site

            // Scan sites at reduced exposure to match image-site exposure settings
            foreach (var imageSite in sites)
            {
                // Second pass: fields captured before the exposure dropped are reshot at the final
                // value. Example: A, B, C start at 100 ms, B saturates and drops to 60 ms, C is
                // taken at 60, so only A is reshot.
                var exp = dictionary[imageSite].Info.SpectralSegments.First().Exposure[0];

                if (exp > exposure)
                {
                    // Reshoot with adjusted exposure settings
                    dictionary[imageSite] = CaptureSingleField(imageSite, band, exposure, regionArea, pixelOffset);
                }
            }

            // Every site now has exactly one cube in the dictionary, which the mosaic step looks
            // up by site.
            return GroupImagesInMultipleFields(region, sites, dictionary, barcodeText);
        }

        /// <summary>
        /// Builds one stage position from the site plus objective offset, a Z-only chromatic offset
        /// and the in-plane wedge offset, then captures one cube.
        /// </summary>
        private ICube CaptureSingleField(ImageSite imageSite, SpectralSegmentRules band, float exposure,
            Rectangle regionOfInterest, SizeD pixelOffset)
        {
            var absoluteWedgeOffset = new SizeD_3D(0, 0,
                ComputeChromaticOffset(band));
            var locations = new List<PointD_3D>()
            {
                    imageSite.Location
                    + ObjectiveOffset
                    + absoluteWedgeOffset
                    + pixelOffset
            };

            // Fluorescence captures go through the scanner and keep the first returned cube;
            // brightfield goes through the abstract TakeBFCube with optical-density conversion on.
            if (ImagingMode == EImagingMode.im_Fluorescence)
            {
                return m_scanner.TakeFLCubes(locations, MsiResolution, band, exposure, regionOfInterest)
                .First();
            }
            else // BF mode
            {
                return TakeBFCube(locations, band, exposure, regionOfInterest,
                    MsiResolution.Binning, true);
            }
        }

        /// <summary>
        /// The offset depends on the band's home wavelength relative to the focus band's, so a band
        /// matching the focus wavelength should need no Z shift.
        /// </summary>
        private double ComputeChromaticOffset(SpectralSegmentRules rules)
        {
            return DataUtilitiesBase.GetChromaticOffset(
                m_scanner, MsiObjective, rules.HomeWavelength, m_focusBand.HomeWavelength);
        }

        /// <summary>
        /// A cube counts as saturated when, for any channel, the upper population limit reaches the
        /// top of the range; float cubes are not handled and throw.
        /// </summary>
        private bool HasSaturatedPixels(ICube cube)
        {
            var result = false;
            // Ignoring the brightest fraction lets a few hot pixels pass, e.g. ignoring 0.01
            // checks the 0.99 population limit.
            var thresholdPopulation = 1.0f - (float)DataUtilitiesBase.IgnoreBrightestPopulationFL;

            switch (Type.GetTypeCode(cube.Info.ElementType))
            {
                case TypeCode.Byte:
                    byte[,] limits = null;
                    Inspect.PopulationLimits(ref limits, (byte[,,])cube.Data, 0, thresholdPopulation);
                    for (var ch = 0; ch < cube.Info.NumChannels; ++ch)
                    {
                        // Column 1 of the limits holds the upper limit; for byte data only the
                        // full value 255 counts.
                        result |= limits[ch, 1] == 255;
                    }
                    break;

                case TypeCode.UInt16:
                    ushort[,] limits2 = null;
                    Inspect.PopulationLimits(ref limits2, (ushort[,,])cube.Data, 0, thresholdPopulation);
                    for (var ch = 0; ch < cube.Info.NumChannels; ++ch)
                    {
                        // For 16-bit data any upper limit at or above 0xfff (4095) counts as
                        // saturated.
                        result |= limits2[ch, 1] >= 0xfff;
                    }
                    break;

                default:
                    throw EnumUtils.UnrecognizedException(
                        Type.GetTypeCode(cube.Info.ElementType), "ElementType");
            }

            return result;
        }

        /// <summary>
        /// One site returns its data directly; several sites are placed into a zero-filled array
        /// sized to the whole region.
        /// </summary>
        private ICube GroupImagesInMultipleFields(MsiRegion region, List<ImageSite> sites,
            Dictionary<ImageSite, ICube> cubesBySite, string barcodeText)
        {
            // The first site's cube supplies element type, channel count and tile pixel size for
            // the mosaic and its info.
            var cube1 = cubesBySite[sites[0]];
            var mosaic = cube1.Data;

            // Group cubes from different sites into one mosaiced cube
            if (sites.Count > 1)
            {
                mosaic = CreateBlankBigCube(region, cube1.Info);

                var roi = cube1.Info.ImageSize;

                // micron, size of one single resulting field
                var tileSize = region.Extent.Size / region.FieldGrid;

                foreach (var imageSite in sites)
                {
                    // Offsets are taken from the smallest site X and Y, recomputed for every site,
                    // so the lowest site maps to pixel (0, 0).
                    var back_vec = imageSite.Location.XY
                        - new PointD(sites.Min(s => s.Location.X), sites.Min(s => s.Location.Y)).ToSizeD;

                    // Dividing by tile size gives the field index; e.g. a 500 µm tile and a site
                    // 1000 µm past the minimum give index 2.
                    var relative_pos = back_vec / tileSize;

                    // The field index is multiplied by the tile image size in pixels, e.g. index 2
                    // with 1024 px width gives column 2048.
                    var target = relative_pos.ToPoint.MultiplyBy(roi);

                    InsertImage(cubesBySite[imageSite], target, mosaic);
                }
            }

            return new Cube(
                    mosaic,
                    CreateCubeInfoForRegion(cube1.Info, region, sites[0], barcodeText)
                );
        }

        /// <summary>
        /// Allocates rows by columns by channels at the region's pixel size; .NET zero-fills new
        /// arrays, so unfilled areas stay 0.
        /// </summary>
        private Array CreateBlankBigCube(MsiRegion region, ICubeInfo info)
        {
            // allocate tiled cube with all zeros
            var totalTileSize = region.RegionSizePixels;

            // Byte, UInt16 and Single are supported; any other element type throws.
            switch (Type.GetTypeCode(info.ElementType))
            {
                case TypeCode.Byte:
                    return new byte[totalTileSize.Height, totalTileSize.Width, (int)info.NumChannels];

                case TypeCode.UInt16:
                    return new ushort[totalTileSize.Height, totalTileSize.Width, (int)info.NumChannels];

                case TypeCode.Single:
                    return new float[totalTileSize.Height, totalTileSize.Width, (int)info.NumChannels];

                default:
                    throw EnumUtils.UnrecognizedException(Type.GetTypeCode(info.ElementType), "ElementType");
            }
        }

        private void InsertImage(ICube imageCube, Point mosaicPosition, Array mosaic)
        {
            Log.TraceDebug("Adding field cube to mosaic...");
            // The mosaic's element type picks the cast, so tile data must share it or the cast
            // throws InvalidCastException.
            switch (Type.GetTypeCode(mosaic.GetType().GetElementType()))
            {
                case TypeCode.Byte:
                    {
                        var mosaic1 = (byte[,,])mosaic;
                        var image1 = (byte[,,])imageCube.Data;
                        Insert.Region(ref mosaic1, image1, mosaicPosition);
                        break;
                    }
                    
                case TypeCode.UInt16:
                    {
                        var mosaic2 = (ushort[,,])mosaic;
                        var image2 = (ushort[,,])imageCube.Data;
                        Insert.Region(ref mosaic2, image2, mosaicPosition);
                        break;
                    }
                    
                case TypeCode.Single:
                    {
                        var mosaic3 = (float[,,])mosaic;
                        var image3 = (float[,,])imageCube.Data;
                        Insert.Region(ref mosaic3, image3, mosaicPosition);
                        break;
                    }
                default:
                    throw EnumUtils.UnrecognizedException(Type.GetTypeCode(mosaic.GetType().GetElementType()), "ElementType");
            }
        }

        private CubeInfo CreateCubeInfoForRegion(ICubeInfo info, MsiRegion region, ImageSite firstSite,
            string barcodeText)
        {
            Log.TraceDebug("Making region info...");
            var new_size = region.RegionSizePixels;

            // Metadata is copied from the first field but the size becomes the whole region, both
            // file names are the region file name, and the origin is the region's corner at the
            // first site's Z.
            return new CubeInfo(
                new_size,
                info.NumChannels,
                info.PostSampling,
                region.Filename,
                region.Filename,
                info.OD,
                false,
                EImageFormat.cft_Cube,
                info.ImagingMode,
                info.ElementType,
                info.NativePixelUnits,
                info.ScalingInfoTable,
                info.SpectralSegments,
                info.CameraSettings,
                info.InstrumentConfiguration,
                info.AcquiredTime,
                info.ImageID,
                new PointD_3D(region.Extent.Location, firstSite.Location.Z),
                barcodeText
            );
        }
        
        // Attaches an absolute fluorescence reference calibration table,
        // built from the reference store, to each cube in the list.
        private void NormalizeAbsoluteFluorescenceBrightness(List<ICube> cubes, string objectiveName)
        {
            // The objective is looked up once and used for every band's reference extract.
            var objective = m_scanner.ScopeInfo.GetObjectiveByName(objectiveName);
            var referenceExtracts =
                new Dictionary<ExcitedFilterPair, FluorescenceReferenceExtract>();

            foreach (var cube in cubes)
            {
                var info = cube.Info;
                var cameraSetting = info.CameraSettings;
                var fp = info.SpectralSegments.First().ExcitedFilterPair;
                // The post-sampling factor is cast to byte for the reference lookup.
                var dv = (byte)info.PostSampling.Factor;

                // Extracts are keyed by excited filter pair, so two cubes with the same pair keep
                // only the later extract.
                referenceExtracts[fp] = m_scanner.FluorescenceReferenceStore.GetExtract(
                    objective, fp, cameraSetting, Rectangle.Empty, dv, true);
            }

            // One table covers all bands, built only after every extract is collected.
            var refTable = new ReferenceCalibrationTable(referenceExtracts,
                ReferenceCalibrationTable.ReferenceArtifactType.ISSReferenceSlideAbsolute);

            // The same table instance is attached to every cube's instrument configuration.
            foreach (var cube in cubes)
            {
                cube.Info.InstrumentConfiguration.AttachReferenceCalibrationTable(refTable);
            }
        }

        // remove the objective offset from a site's location
        private ImageSite BackTransformSite(ImageSite s)
        {
            // ObjectiveOffset is 3D, so this also changes Z; CaptureSingleField adds the same
            // offset back at capture time.
            var pt = s.Location;

            return new ImageSite(
                pt - ObjectiveOffset,
                s.IsBlank);
        }
    }
}
