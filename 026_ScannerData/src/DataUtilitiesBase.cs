using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FenteRia;
using LibTIFF;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;

namespace Scanner.Data
{
    /// <summary>
    /// Base class that defines much of the functionality of DataUtilities.
    /// </summary>
    public class DataUtilitiesBase
    {
        #region Protected Data

        /// <summary>
        /// The grid is static and shared by all callers of UsableCameraROI.
        /// </summary>
        protected static Size m_sensorOriginGrid;

        public const string PHENOCHART_APP_NAME = "Phenochart";
        public const string ObjectiveName4x = "4x";
        public const string ObjectiveName10x = "10x";
        public const string ObjectiveName20x = "20x";
        public const string ObjectiveName20xLWD = "20xLWD";
        public const string ObjectiveNameWFOV = "WideFOV";

        protected static string m_productName = AssemblyUtil.AssemblyProduct();
        protected static string m_applicationVersion = string.Empty;
        protected static string m_nominalCoordObjectiveName = string.Empty;

        #endregion

        #region Public Properties

        /// <summary>The objective whose stage coordinates are the nominal ones.</summary>
        public static string NominalObjective { get { return m_nominalCoordObjectiveName; } }

        /// <summary>The objective slide focus is measured with: the nominal one, as HsoHelper focuses.</summary>
        public static string AF_OBJECTIVE_NAME => NominalObjective;

        /// <summary>
        /// File extension used for tiff images. 
        /// </summary>
        public static string PelbeTorExt { get { return ".tif"; } }

        /// <summary>
        /// File extension for Acapella MSI exports.
        /// </summary>
        public static string MsiExt { get { return ".ipsx"; } }

        /// <summary>
        /// Get the assembly version of the scanner software.
        /// </summary>
        public static string ApplicationVersion { get { return m_applicationVersion; } }

        /// <summary>
        /// Get the name of the scanner product.
        /// </summary>
        public static string ProductName { get { return m_productName; } }

        /// <summary>
        /// String that is used to identify the program in logs and elsewhere. Based on assembly version.
        /// </summary>
        public static string ProgramName
        {
            get { return string.Format("{0} {1}", AssemblyUtil.ApplicationTitle(), AssemblyUtil.FormattedVersion(AssemblyUtil.ApplicationVersion())); }
        }

        /// <summary>
        /// Returns the scanner config filename, including the version extension.
        /// </summary>
        public static string ScopeConfigFilename { get { return m_productName + ".scope.config"; } }

        /// <summary>
        /// Gets the name of the Stage config file.
        /// </summary>
        public static string StageConfigFilename { get { return m_productName + ".stage.config"; } }

        /// <summary>
        /// Gets the name of the Truck config file
        /// </summary>
        public static string TruckConfigFileName { get { return m_productName + ".truck.config"; } }

        /// <summary>
        /// Gets the path to the illuminator config file
        /// </summary>
        public static string IlluminatorConfigFileName { get { return m_productName + ".illuminator.config"; } }

        /// <summary>
        /// Get a yyyyMMdd_HHmmss formatted date time stamp.
        /// </summary>
        public static string DateTimeStampWithSeconds { get { return DateTime.Now.ToString("yyyyMMdd_HHmmss"); } }

        /// <summary>
        /// Get a yyyyMMdd_HHmm formatted date time stamp.
        /// </summary>
        public static string DateTimeStampNoSeconds { get { return DateTime.Now.ToString("yyyyMMdd_HHmm"); } }

        /// <summary>
        /// Gets the Acapella Script folder this program uses
        /// </summary>
        public static string AcapellaScriptFolder { get { return Path.GetFullPath(Path.Combine(new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName, "AcapellaScripts")); } }

        /// <summary>
        /// Gets the pixel value above which we consider the pixel to be saturated
        /// </summary>
        public static byte WhiteLevel { get { return 245; } }

        /// <summary>
        /// Get the nominal z position about which the stage moves for focusing.
        /// </summary>
        public static int StageFiducialNominalZ { get { return -844; } }

        /// <summary>
        /// Get the Windows machine name of this local machine.
        /// </summary>
        public static string MachineName { get { return SysUtil.MachineName(); } }

        /// <summary>
        /// Returns the name of the objective used for FL Overview scans.
        /// </summary>
        public static string FLOverviewObjectiveName { get { return Dralaren.Acquisition.Constants.OBJECTIVE_NAME_WF; } }

        /// <summary>
        /// Return the name of the Windows user who is executing this program.
        /// </summary>
        public static string OperatorName { get { return Environment.UserName; } }

        /// <summary>
        /// Returns the label that's given to annotations that are created by this scanner.
        /// </summary>
        public static string OperatorForAnnotations
        {
            get { return string.Format("{0} on {1}", ProgramName, MachineName); }
        }

        /// <summary>
        /// The brightest image fraction to be ignored for finding the fluorescence exposure time.
        /// </summary>
        public static double IgnoreBrightestPopulationFL { get { return 1e-4; } }

        /// <summary>
        /// The fraction of the saturation value that we don't want to cross when finding the FL exposure time. 
        /// </summary>
        public static double ExposureMarginFL { get { return 0.2; } }

        /// <summary>
        /// Convenience property to return the name of the BF Scan focus band (1st BF color).
        /// </summary>
        public static string BFScanFocusBandName { get { return StringUtil.ToPresentationString(ColorWheelColor.TL_1); } }

        #endregion

        #region Virtual Camera

        /// <summary>
        /// Gets the size required to hold an image from the virtual camera.
        /// </summary>
        public static Size VirtualSensorSize { get { return new Size(1920, 1440); } }

        /// <summary>
        /// Gets a rectangle that describes the virtual camera at 1 X 1 binning.
        /// </summary>
        public static Rectangle VirtualSensorPatch { get { return new Rectangle(Point.Empty, VirtualSensorSize); } }

        /// <summary>
        /// Get the default acquisition settings to use with a scanner that has a virtual camera (loading stored scan)
        /// </summary>
        public static CameraSettings VirtualDefaultCameraSettings
        {
            get
            {
                // The virtual camera covers the full virtual patch at 1x1 binning.
                return new CameraSettings(1, 0, 12, Mango.Data.ReadoutSpeed.High, 1, VirtualSensorPatch, 1);
            }
        }

        /// <summary>
        /// Given the sensor size, this returns a rectangle that is horizontally and vertically centered on the sensor, with the intent
        /// to be used as the ROI for a camera. The usable size is the sensor size fitted within the virtual sensor, snapped up to
        /// even values, and the origin is snapped to the sensor origin grid.
        /// </summary>
        /// <param name="sensorSize"></param>
        public static Rectangle UsableCameraROI(Point sensorSize)
        {
            var virtualSize = new Rectangle(Point.Empty, VirtualSensorSize);
            // The size is fitted inside the virtual sensor first and then rounded up to even
            // values. The rounding up can push it one pixel past the fitted bound.
            var usableSize = sensorSize.FitWithin(virtualSize).SnapToGridUp(2);

            // The origin centers the usable area on the sensor, then snaps to the sensor origin
            // grid. For example, a 2048x2048 sensor fitted into 1920x1440 gives a margin of
            // (128,608), so the origin before snapping is (64,304).
            return new Rectangle(new Point(sensorSize.Subtract(usableSize).DivideBy(2).SnapToGrid(m_sensorOriginGrid)), new Size(usableSize));
        }

        #endregion

        #region Brightfield Color Queries

        /// <summary>
        /// Returns the color wheel colors that are used for brightfield imaging.
        /// </summary>
        public static ColorWheelColor[] BrightFieldColors
        {
            get { return new ColorWheelColor[] { ColorWheelColor.FL_Open, ColorWheelColor.TL_1, ColorWheelColor.TL_3 }; }
        }

        /// <summary>
        /// Given a color name, returns the matching brightfield color, or ColorWheelColor.Bad if there is none.
        /// </summary>
        public static ColorWheelColor GetColorByName(string name) { return BrightFieldColors.Any(a => a.ToPresentationString().NamesMatch(name)) ? BrightFieldColors.First(a => a.ToPresentationString().NamesMatch(name)) : ColorWheelColor.Bad; }
        #endregion

        #region TIFF Info

        /// <summary>
        /// Returns a TIFF info struct that is appropriate for image data that has not 
        /// undergone unmixing.
        /// </summary>
        public static PelbeTor.PelbeTorInfo MakeBaselineTiffInfo(Protocol protocol, string slideID, string studyName, string sampleDescription, string barCode,
                                                    Size imSize, RectangleD scanExtent, int bandIndex, Guid identifier, IVectorizedSlideScanner scanner, int bitsPerSample)
        {
            var excitedBand = protocol.ScanBands.ElementAt(bandIndex);
            var isBF = protocol.ImagingMode == EImagingMode.im_Brightfield;
            // Only the width ratio is used, so pixels are assumed square. For example, a 5000 um
            // wide extent over 10000 pixels gives 0.5 um per pixel.
            var pixelPitch = (scanExtent.Size / imSize).Width;        // microns per pixel

            var info = new PelbeTor.PelbeTorInfo();

            info.Length = imSize.Height;
            info.Width = imSize.Width;
            info.ResolutionUnit = 3;        // centimeters
            // Resolution is pixels per centimeter: 10000 microns per cm divided by microns per
            // pixel. For example, a 0.5 um pitch gives 20000 pixels/cm. A zero-width extent gives
            // an infinite resolution.
            info.Resolution = (float)(10000.0 / pixelPitch);
            // Positions are stored in centimeters (microns / 10000). Negative stage coordinates
            // are clamped to zero rather than written as negative offsets.
            info.XPosition = Math.Max(0f, (float)(scanExtent.Left / 10000.0));
            info.YPosition = Math.Max(0f, (float)(scanExtent.Top / 10000.0));
            info.SampleFormat = SampleFormatType.UINT;
            info.BitsPerSample = bitsPerSample;
            // Brightfield scans are three-sample RGB, and fluorescence bands are single-channel
            // grayscale.
            info.SamplesPerPixel = (isBF) ? 3 : 1;
            info.Photometric = (isBF) ? PhotometricType.RGB : PhotometricType.MINISBLACK;
            info.Compression = protocol.CompressionType;
            info.PlanarConfig = PlanarConfigType.CONTIG;
            info.ImageType = PelbeTor.ImageType.FullResolution;
            info.IsTiled = true;
            info.Name = excitedBand.ExcitedFilterPair.ExcitedBand;
            info.Identifier = identifier;
            info.SlideID = slideID;
            info.SampleDescription = sampleDescription;
            info.StudyName = studyName;
            info.Barcode = barCode;
            info.DateTime = DateTime.Now;
            info.IsUnmixedComponent = false;
            // The exposure is taken from the first exposure of the band and converted to an
            // integer by multiplying by 1000, truncating any fraction.
            info.ExposureTime = (int)(1000 * excitedBand.Exposure.First());
            info.SignalUnits = 64;
            info.AcquisitionSoftware = ProgramName;
            info.ComputerName = MachineName;
            info.OperatorName = OperatorName;
            info.Objective = protocol.ScanObjective;
            info.CameraSettings = MakeCameraSettingsInfo(protocol);
            info.InstrumentType = scanner.InstrumentType.ToTiffEunum();
            info.CameraType = scanner.CameraType.ToTiffEnum();

            info.SetScanProtocol(protocol);

            return info;
        }

        /// <summary>
        /// Modifies the PKIT iff info for the fluorescence-specific properties.
        /// </summary>
        public static void AddFLProperties(PelbeTor.PelbeTorInfo info, Protocol protocol, int index, IVectorizedSlideScanner scanner)
        {
            var excitedBand = protocol.ScanBands.ElementAt(index);            
            info.ImagingCycle = 0;
            info.ScaleFactor = 1f;
            info.AutofluorescenceSubtracted = false;
            info.ExcitationFilter = MakeExcitationFilterInfo(excitedBand);
            info.EmissionFilter = MakeEmissionFilterInfo(excitedBand);
            info.FLLampType = scanner.FLLampType.ToTiffEnum();
            // Every scanned band must have a whole-scan color, and a missing one stops the TIFF
            // info build instead of writing no color.
            if (!protocol.WholeScanColors.ContainsKey(excitedBand.ExcitedBandIDString()))
                throw new InvalidOperationException(string.Format("Protocol.MissingColorForBand: {0}", excitedBand.ExcitedFilterPair.ExcitedBand));
            info.Color = (protocol.WholeScanColors[excitedBand.ExcitedBandIDString()]);
        }

        /// <summary>
        /// Returns an info struct that describes how the camera was set up. 
        /// </summary>
        private static PelbeTor.PelbeTorInfo.CameraSettingsInfo MakeCameraSettingsInfo(Protocol protocol)
        {
            // RotateImage is recorded as the HALF_RPM orientation, and otherwise the default
            // orientation is used.
            var orientation = protocol.CameraSettings.RotateImage ? PelbeTor.PelbeTorInfo.CameraSettingsInfo.Orientation.Rotate180 : PelbeTor.PelbeTorInfo.CameraSettingsInfo.Orientation.Normal;
            return new PelbeTor.PelbeTorInfo.CameraSettingsInfo()
            {
                Binning = protocol.CameraSettings.Binning,
                BitDepth = protocol.CameraSettings.Bits,
                Gain = protocol.CameraSettings.Gain,
                Offset = protocol.CameraSettings.Offset,
                ReadoutOrientation = orientation,
                ROI = protocol.CameraSettings.ROI,
            };
        }

        /// <summary>
        /// Returns an info struct that describes the excitation filter: its name, manufacturer,
        /// part number, and one band entry per transmission band, with the excited band marked active.
        /// </summary>
        /// <param name="a">The excited spectral segment </param>
        /// <returns>The excitation filter info.</returns>
        private static PelbeTor.PelbeTorInfo.FilterInfo<PelbeTor.PelbeTorInfo.ExcitationBandInfo> MakeExcitationFilterInfo(SpectralSegmentBasis a)
        {
            var eFilt = a.ExcitedFilterPair.FilterPair.ExcitationFilter;

            var returnVal = new PelbeTor.PelbeTorInfo.FilterInfo<PelbeTor.PelbeTorInfo.ExcitationBandInfo>()
            {
                PartNumber = eFilt.FixedFilter.PartNumber,
                Manufacturer = eFilt.FixedFilter.Manufacturer,
                Name = eFilt.FixedFilter.Name
            };

            for (int ii = 0; ii < eFilt.FixedFilter.TransmissionBands.Length; ii++)
            {
                returnVal.AddBand(new PelbeTor.PelbeTorInfo.ExcitationBandInfo()
                {
                    Active = (ii == a.ExcitedFilterPair.ExcitedBandIndex),
                    Name = eFilt.BandNames[ii],
                    TransmissionRange = new Range<float>(eFilt.FixedFilter.TransmissionBands[ii])
                });
            }
            return returnVal;
        }


        /// <summary>
        /// Returns an info struct that describes the emission filter: its name, manufacturer,
        /// part number, and one band entry per transmission band.
        /// </summary>
        /// <param name="a">The excited spectral segment </param>
        /// <returns>The emission filter info.</returns>
        private static PelbeTor.PelbeTorInfo.FilterInfo<PelbeTor.PelbeTorInfo.EmissionBandInfo> MakeEmissionFilterInfo(SpectralSegmentBasis a)
        {
            var eFilt = a.ExcitedFilterPair.FilterPair.EmissionFilter;

            var returnVal = new PelbeTor.PelbeTorInfo.FilterInfo<PelbeTor.PelbeTorInfo.EmissionBandInfo>()
            {
                PartNumber = eFilt.FixedFilter.PartNumber,
                Manufacturer = eFilt.FixedFilter.Manufacturer,
                Name = eFilt.FixedFilter.Name
            };

            for (int ii = 0; ii < eFilt.FixedFilter.TransmissionBands.Length; ii++)
            {
                returnVal.AddBand(new PelbeTor.PelbeTorInfo.EmissionBandInfo()
                {
                    TransmissionRange = new Range<float>(eFilt.FixedFilter.TransmissionBands[ii])
                });
            }
            return returnVal;
        }

        public static PelbeTor.PelbeTorInfo MakeOverviewTiffInfo(RgbImageWithExtent overviewImage, Guid identifier, IVectorizedSlideScanner scanner)
        {
            return MakeWideFOVTiffInfoImpl(overviewImage.Extent, overviewImage.ImageSizePixels, identifier, PelbeTor.ImageType.Overview, "Overview", scanner);
        }

        public static PelbeTor.PelbeTorInfo MakeLabelTiffInfo(RgbImageWithExtent labelImage, Guid identifier, IVectorizedSlideScanner scanner)
        {
            return MakeWideFOVTiffInfoImpl(labelImage.Extent, labelImage.ImageSizePixels, identifier, PelbeTor.ImageType.Label, "Label", scanner);
        }

        public static PelbeTor.PelbeTorInfo MakeWideFOVTiffInfoImpl(RectangleD extent, Size imageSizePixels, Guid identifier, 
            PelbeTor.ImageType imageType, string name, IVectorizedSlideScanner scanner)
        {
            var secPix = extent.Size/imageSizePixels;
            double pixelPitch = secPix.Width;        // microns per pixel

            var info = new PelbeTor.PelbeTorInfo();
            info.Width = imageSizePixels.Width;
            info.Length = imageSizePixels.Height;
            info.ResolutionUnit = 3;        // centimeters
            info.Resolution = (float)(10000.0 / pixelPitch);
            // Unlike the baseline info, the wide-FOV position is the extent center rather than its
            // top-left, and it is not clamped at zero.
            info.XPosition = (float)(extent.Center.X / 10000.0);
            info.YPosition = (float)(extent.Center.Y / 10000.0);
            info.SampleFormat = SampleFormatType.UINT;
            info.BitsPerSample = 8;
            info.SamplesPerPixel = 3;
            info.SubfileType = default(SubfileType);
            info.Compression = CompressionType.LZW;
            info.Photometric = PhotometricType.RGB;
            info.PlanarConfig = PlanarConfigType.CONTIG;
            info.ImageType = imageType;
            info.IsTiled = false;
            // Wide-FOV images are written in strips rather than tiles, so RowsPerStrip applies
            // here.
            info.RowsPerStrip = 16;
            info.Name = name;   
            info.Identifier = identifier;
            info.DateTime = DateTime.Now;
            info.IsUnmixedComponent = false;
            info.ExposureTime = 50;
            info.SignalUnits = 64;
            info.AcquisitionSoftware = ProgramName;
            info.Objective = FLOverviewObjectiveName;
            info.InstrumentType = scanner.InstrumentType.ToTiffEunum();
            info.CameraType = scanner.CameraType.ToTiffEnum();

            return info;
        }

        #endregion

        #region Objective Offsets

        /// <summary>
        /// Returns the offset of the given objective relative to the objective used for nominal coordinates.
        /// </summary>
        /// <returns></returns>
        public static SizeD_3D ObjectiveOffsetFromNominal(string objName)
        {
            // Both objectives are measured against the same HpMinusLpOffset reference, so
            // subtracting the two gives the offset between them. An objective offset from itself
            // is always zero.
            return HpMinusLpOffset.Get(objName) - HpMinusLpOffset.Get(m_nominalCoordObjectiveName);
        }

        /// <summary>
        /// Verifies whether the particular objective name exists in the configuration.
        /// </summary>
        /// <param name="objectiveName"></param>
        /// <returns></returns>
        public static bool DoesObjectiveExist(ISlideScanner scanner, string objectiveName)
        {
            // Null objective slots in the scope configuration are skipped rather than
            // dereferenced.
            return scanner.ScopeInfo.Objectives.Any(a => a != null ? a.Name.NamesMatch(objectiveName) : false);
        }

        #endregion

        #region Isolated Scan Utils

        /// <summary>
        /// Creates a flat "FocusInfo" surface covering the extent of the given patch.
        /// </summary>
        /// <param name="patch">The patch to base the extent (grid) on.</param>
        /// <param name="resultingZ">The Z value that the resulting focus surface will have</param>
        /// <param name="forObjectiveName">The objective that will be used regarding the objective
        /// offset from nominal, so that the "virtual" focus surfaces can be offset between
        /// objectives correctly</param>
        /// <returns></returns>
        public static FocusInfo CreateFlatFocusSurface<T>(ImageWithExtent<T> patch, double resultingZ, 
            string forObjectiveName, float focusWavelength)
        {
            var objectiveOffset = ObjectiveOffsetFromNominal(forObjectiveName);
            // The stored focus is in tenths of microns, so any value outside about ±3276.7 um
            // wraps when cast to short. For example, a resultingZ of 120.0 with an objective Z
            // offset of 20.0 stores 1000.
            short focus = (short)((resultingZ - objectiveOffset.ZExtent) * 10.0);        // tenths of microns
            short[,] focusImage = new short[patch.ImageSizePixels.Height, patch.ImageSizePixels.Width];
            focusImage.AssignAll(focus);
            var monoImage = new MonoImageWithExtent<Int16>() { Extent = patch.Extent, Image = focusImage };
            FocusInfo focusInfo = new FocusInfo();
            focusInfo.SetFocusMap(monoImage, focusWavelength);

            return focusInfo;
        }

        /// <summary>
        /// Returns a copy of the input row, modified by applying the focus corrections as specified.
        /// </summary>
        public static ImageSite[] ApplyFocusAndOffsetCorrections(IVectorizedSlideScanner scanner, ImageSite[] row, FocusInfo focusInfo, string objectiveName,
            EImagingMode mode, string excitedFilterID, SizeD wedgeOffsetMicrons)
        {
            var offsetFromNominal = ObjectiveOffsetFromNominal(objectiveName);
            float corrWl = scanner.ChromaticFocusHelper.FocusCorrectionWavelength(scanner, mode, excitedFilterID);
            // The chromatic offset is measured relative to the wavelength at which the focus map
            // was measured. This way the map estimate and the correction share the same reference.
            var chromaticOffset = GetChromaticOffset(scanner, objectiveName, corrWl, focusInfo.FocusMapMeasurementWavelength);

            // The same objective and chromatic offsets are applied to every site, and only the map
            // estimate varies with location. Select builds a new array.
            return row.Select(a =>
            {
                var z = focusInfo.GetFocusEstimate(a.Location.XY).Z + chromaticOffset;
                return a.ApplyFocusAndOffsets(z, offsetFromNominal, wedgeOffsetMicrons);
            }).ToArray();
        }

        /// <summary>
        /// Returns a dictionary mapping filterPair IDs to EpiFilterWedge values.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, SizeD> GetWedgeOffsetPixels(IEnumerable<FilterPair> filters, out List<string> warnings)
        {
            var wedgeXLsUm = new Dictionary<string, SizeD>();
            // The fallback maps every distinct filter ID to a zero offset. The call below returns
            // it whenever any filter lacks a wedge value, so one missing value zeroes the offsets
            // of all filters.
            var retVal = filters.Select(a => a.IDString).Distinct().ToDictionary(a => a, a => SizeD.Empty);
            warnings = new List<string>();

            // A filter ID that appears more than once simply overwrites its entry, so duplicates
            // are harmless.
            foreach (var filt in filters)
            {
                var id = filt.IDString;
                var wedge = EpiFilterWedge.Get(id);

                if (wedge.HasValue)
                    wedgeXLsUm[id] = wedge.Value.ToSizeD;
                else
                {
                    var warning = string.Format("Missing EpiFilterWedge value for excitation filter: {0}", filt.DisplayName);
                    Log.TraceWarning(warning);
                    warnings.Add(warning);
                }
            }

            // The explanatory line is appended only after the per-filter warnings, so callers see
            // it last.
            if (warnings.Any())
            {
                warnings.Add("Warnings are because hydra requires updating for SECT");
                return retVal;
            }
            return wedgeXLsUm;
        }

        public static Dictionary<string, SizeD> GetWedgeOffsetPixels(IEnumerable<SpectralSegmentBasis> bands, out List<string> warnings)
        {
            return GetWedgeOffsetPixels(bands.Select(a => a.FilterPair), out warnings);
        }

        /// <summary>
        /// Computes the X/Y wedge offset in microns for the given objective, or null when no wedge value is configured for the filter.
        /// </summary>
        /// <returns></returns>
        public static SizeD? WedgeOffsetMicrons(IVectorizedSlideScanner scanner, string filterID, string objectiveName)
        {
            SizeD mpp = scanner.Get_MPP(objectiveName);

            var wedge = EpiFilterWedge.Get(filterID);
            // The wedge value is in pixels and is scaled by the objective's microns per pixel. A
            // null result means no wedge value is configured, which is different from a zero
            // offset.
            return wedge.HasValue ? wedge.Value.ToSizeD * mpp : (SizeD?)null;
        }

        /// <summary>
        /// Returns the chromatic focus offset of the named objective at the given wavelength, relative to the reference wavelength.
        /// </summary>
        /// <returns></returns>
        public static double GetChromaticOffset(IVectorizedSlideScanner scanner, string objectiveName, float atWavelength, float refWavelength)
        {
            var objective = scanner.ScopeInfo.GetObjectiveByName(objectiveName);
            var atZ = scanner.ChromaticFocusHelper.ChromaticCorrection(objective, atWavelength);
            var refZ = scanner.ChromaticFocusHelper.ChromaticCorrection(objective, refWavelength);
            // The difference is zero when the two wavelengths give the same correction, such as
            // when focusing at the map wavelength.
            var offset = atZ - refZ;
            Log.TraceDebug("Computed chromatic offset, {0}: {1} for {2}/{3}(ref)", objectiveName, offset, atWavelength, refWavelength);

            return offset;
        }
        #endregion

        #region Macro Exposures
        /// <summary>
        /// Returns a reasonable default field exposure value for the given objective, scaled by its numerical aperture
        /// and limited to the maximum default exposure.
        /// Returned values are rounded to tenths of a second.
        /// </summary>
        /// <param name="objective">The current objective</param>
        /// <returns>The default field exposure time based on the objective's numerical aperture rather
        /// than the nominal magnification</returns>
        public static float GetFieldDefaultExposureTime(Objective objective)
        {
            var apertureAdjust = GetApertureAdjust(objective);
            // The default exposure is capped at DEFAULTMAXEXPOSURE before rounding to one decimal.
            // For example, a base of 0.3 with an adjustment of 4 gives 1.2, unless that exceeds
            // the cap.
            return (float)Math.Round(Math.Min(Protocol.DEFAULT_FIELD_EXPOSURE * apertureAdjust, Protocol.DEFAULTMAXEXPOSURE), 1);
        }

        /// <summary>
        /// Returns the squared ratio of the reference objective's numerical aperture to the given objective's numerical aperture.
        /// </summary>
        protected static float GetApertureAdjust(Objective objective)
        {
            var defObjNA = ExposureRules.GetNumericalAperture(Dralaren.Acquisition.Constants.OBJECTIVE_NAME_LP);
            // Light gathering goes with NA squared. For example, a reference NA of 0.8 with an
            // objective NA of 0.4 gives an adjustment of 4.
            return (float)Math.Pow(defObjNA / ExposureRules.GetNumericalAperture(objective.Name), 2);
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Given a target size in microns, reduce the camera framing to the usable central portion,
        /// snapped to a grid corresponding to the binning level.
        /// </summary>
        public static Rectangle UsableSensorRegion(IVectorizedSlideScanner scanner, SizeD targetSizeMicrons, int binning)
        {
            Rectangle sensorPatch = scanner.VirtualSensorPatch;
            SizeD micronsPerPixel = scanner.Get_MPP(Dralaren.Acquisition.Constants.OBJECTIVE_NAME_WF);
            // The target is converted to pixels using the wide-FOV objective's microns per pixel,
            // whatever objective is passed elsewhere. The size is rounded up to a multiple of the
            // binning so it divides evenly.
            var desiredSize = (targetSizeMicrons / micronsPerPixel).ToSize.SnapToGridUp(binning);
            // The sensor is centered first and the origin then snapped. A target larger than the
            // sensor makes the margin negative, which the check below rejects.
            var origin = new Point(sensorPatch.Size - desiredSize).DivideBy(2).SnapToGrid(binning);

            if (origin.X < 0 || origin.Y < 0) throw new ArgumentException("Desired region larger than sensor");
            return new Rectangle(origin, desiredSize);
        }
        #endregion
    }
}
