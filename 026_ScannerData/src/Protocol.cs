/*
 * Holds one scanner acquisition protocol and persists it through the Mango serializer. It covers
 * the imaging mode, scan and MSI resolutions and spectral bands, focus and overview band IDs,
 * saturation protection, TIFF compression, per-filter display colors and several sample flags.
 * Most setters compare the new value with the stored one and set IsDirty only on a real change.
 * IsDirty in turn raises ProtocolDirtyChangedEvent whenever the flag flips. Serialize always
 * writes version 10, while Deserialize reads versions 1 to 10 by falling through a switch, derives
 * the values older files lack, and finally clears IsDirty.
 */
using FenteRia;
using LibTIFF;
using Mango.Data;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Scanner.Data
{
    public class Protocol : IMangoSerializable, IDeepCopyable<Protocol>
    {
        #region Event Interface

        /// <summary>
        /// Raised with no arguments each time IsDirty actually changes, in either direction;
        /// handlers read IsDirty to learn the new state.
        /// </summary>
        public event Action ProtocolDirtyChangedEvent;

        #endregion

        /// <summary>
        /// Leaves every field at its declared default; Deserialize is the member here that fills in
        /// such an instance.
        /// </summary>
        protected Protocol() { }

        /// <summary>
        /// Name and resolutions go straight to fields, but CompressionType and ScanFocusBand go
        /// through setters that can mark the protocol dirty, so IsDirty is reset last. Brightfield
        /// gets JPEG and the default brightfield focus band; any other mode gets LZW and leaves
        /// ScanFocusBand null.
        /// </summary>
        public Protocol(string name, EImagingMode mode, AcqResolution scanRes, AcqResolution msiRes) 
        {
            this.mName = name;
            SetImagingMode(mode);
            this.mScanRes = scanRes;
            this.mMsiRes = msiRes;
            this.CompressionType = this.ImagingMode == EImagingMode.im_Brightfield ? CompressionType.JPEG : CompressionType.LZW;
            if (mode == EImagingMode.im_Brightfield)
            {
                this.ScanFocusBand = DataUtilitiesBase.BFScanFocusBandName;
            }

            this.IsDirty = false;
        }

        public static float DEFAULTMAXEXPOSURE = 1000;
        public static float DEFAULT_FIELD_EXPOSURE = 150;
        public static float DEFAULT_WIDE_SCAN_EXPOSURE = 4;
        public static float DEFAULT_NARROW_SCAN_EXPOSURE = 12;
        public static float DEFAULT_SAMPLE_AF_EXPOSURE = 100;

        #region Color

        /// <summary>
        /// Returned by GetDisplayColorFromWavelength for the 570 to 610 excitation range.
        /// </summary>
        private static Color BrightOrange = FenteRia.ColorUtils.CustomOrange;

        #endregion

        #region IsDirty

        private bool mIsDirty = false;
        public bool IsDirty
        {
            get { return mIsDirty; }
            // Protected, so apart from subclasses only this class's members change it; Save and
            // Load use it to clear the flag. Assigning the current value returns early, so the
            // event never fires twice for the same state.
            protected set
            {
                if (value == this.IsDirty) return;
                mIsDirty = value;

                if (ProtocolDirtyChangedEvent != null)
                    ProtocolDirtyChangedEvent();
            }
        }

        #endregion

        private EImagingMode imagingMode;
        public EImagingMode ImagingMode { get { return this.imagingMode; } }
        /// <summary>
        /// ImagingMode has no public setter; the constructor and Deserialize are the only callers
        /// here, so the mode stays fixed after creation or load.
        /// </summary>
        private void SetImagingMode(EImagingMode imagingMode)
        {
            this.imagingMode = imagingMode;
        }

        #region Name

        private string mName;
        public string Name
        {
            get { return this.mName; }
            set
            {
                if (value == this.Name) return;
                this.mName = value;
                this.IsDirty = true;
            }
        }

        #endregion

        #region Mango Serialization

        public void Serialize(Serializer ser)
        {
            // The version is always written as 10, so a protocol saved here is read back through
            // case 10 of Deserialize. The older keys SaturationProtect and
            // SaturationProtectionType are not written, because version 10 reads
            // FieldSaturationProtectionType and ScanSaturationProtectionType instead.
            ser.Serialize(10, kVersion);
            // Writes the field itself rather than UnmixingLibrary, whose getter returns a deep
            // copy.
            ser.Serialize(this.mScanUnmixingLibrary, kPropScanUnmixingLibrary);
            ser.Serialize(this.ScanSaturationProtectionType, kPropScanSaturationProtectionType);
            ser.Serialize(this.OpalKitType, kPropOpalKitType_v10);
            ser.Serialize(this.MsiFocusBand, kPropMsiFocusBand);
            ser.Serialize(this.SampleIsTMA, kPropSampleIsTMA);
            ser.Serialize(this.BarcodeFormats, kPropBarcodeType);
            ser.Serialize(this.mCoverslipThickness, kPropCoverslipThickness);
            ser.Serialize(this.CameraSettings, kPropCameraSettings);
            ser.Serialize(this.CompressionType, kPropCompressionType);
            ser.Serialize(this.JPEGQuality, kPropJPEGQuality);
            ser.Serialize(this.ImagingMode, kPropImagingMode);
            ser.Serialize(this.Name, kPropName_v1);
            ser.Serialize(this.ScanResolution, kPropScanRes_v1);
            ser.Serialize(this.MsiResolution, kPropMsiRes_v1);
            // Bands are turned into lists so the stored type matches
            // Deserialize<List<SpectralSegmentBasis>>.
            ser.Serialize(this.ScanBands.ToList(), kPropScanBands_v1);
            ser.Serialize(this.MsiBands.ToList(), kPropMsiBands_v1);
            ser.Serialize(this.OverviewBand, kPropOverviewBand_v1);
            ser.Serialize(this.ScanFocusBand, kPropScanFocusBand_v1);
            ser.Serialize(this.FieldSaturationProtectionType, kPropFieldSaturationProtectionType);
            ser.Serialize(this.WholeScanColors, kPropWholeScanColors_v1);
            ser.Serialize(this.AlgorithmPath, kPropAlgoPath_v3);
            ser.Serialize(this.SelectionStrategy, kPropSelectionStrategy);
            ser.Serialize(this.ScanEntireCoverslipRegion, kPropScanEntireCoverslipRegion);
        }

        public void Deserialize(Serializer ser)
        {
            // Cases fall through with goto from newest to oldest, so a version N file reads its
            // own keys plus every key of older versions. Example: version 7 reads MsiFocusBand,
            // then the case 3 to 6 block, then compression and JPEG quality, then the common
            // version 1 fields.
            int version = ser.Deserialize<int>(kVersion);
            switch (version)
            {
                case 10:
                    this.mScanUnmixingLibrary = ser.Deserialize<ScanUnmixingLibrary>(kPropScanUnmixingLibrary);
                    this.ScanSaturationProtectionType = ser.Deserialize<SaturationProtectionType>(kPropScanSaturationProtectionType);
                    goto case 9;
                case 9:
                case 8:
                    // Versions 8 to 10 store OpalKitType; version 9 has no keys of its own before
                    // this point.
                    this.OpalKitType = ser.Deserialize<OpalKitType>(kPropOpalKitType_v10);
                    goto case 7;
                case 7:
                    this.MsiFocusBand = ser.Deserialize<string>(kPropMsiFocusBand);
                    goto case 6;
                case 6:
                case 5:
                case 4:
                case 3:
                    // Older files get defaults for keys they lack. Version 3 gives SampleIsTMA
                    // false and CoverslipThickness Normal, and leaves BarcodeFormats unread.
                    // Version 4 reads CoverslipThickness but neither SampleIsTMA nor
                    // BarcodeFormats, and version 5 adds BarcodeFormats.
                    this.SampleIsTMA = (version > 5) ? ser.Deserialize<bool>(kPropSampleIsTMA) : false;
                    if (version > 4)
                    {
                        this.BarcodeFormats = ser.Deserialize<LabelTextDecoder.BarcodeFormats>(kPropBarcodeType);
                    }
                    this.mCoverslipThickness = version < 4 ? CoverslipThickness.Normal : ser.Deserialize<CoverslipThickness>(kPropCoverslipThickness);
                    this.CameraSettings = ser.Deserialize<CameraSettings>(kPropCameraSettings);
                    goto case 2;
                case 2:
                    // Assigned to the fields directly, so the 0 to 100 check in JPEGQuality is not
                    // applied to a loaded value and nothing is marked dirty here.
                    this.mCompressionType = ser.Deserialize<CompressionType>(kPropCompressionType);
                    this.mJpegQuality = ser.Deserialize<int>(kPropJPEGQuality);
                    goto case 1;
                case 1:
                    SetImagingMode(ser.Deserialize<EImagingMode>(kPropImagingMode));
                    // Setters from here on mark the protocol dirty as they assign; the flag is
                    // cleared at the end of this case.
                    this.Name = ser.Deserialize<string>(kPropName_v1);
                    this.ScanResolution = ser.Deserialize<AcqResolution>(kPropScanRes_v1);
                    this.MsiResolution = ser.Deserialize<AcqResolution>(kPropMsiRes_v1);
                    this.ScanBands = ser.Deserialize<List<SpectralSegmentBasis>>(kPropScanBands_v1);
                    this.MsiBands = ser.Deserialize<List<SpectralSegmentBasis>>(kPropMsiBands_v1);
                    this.OverviewBand = ser.Deserialize<string>(kPropOverviewBand_v1);
                    this.ScanFocusBand = ser.Deserialize<string>(kPropScanFocusBand_v1);
                    // Older files have one setting shared by field and scan saturation protection.
                    // Before version 9 it is a boolean (true gives All, false gives None); in
                    // version 9 it is an enum. Either way it is copied to both properties, and
                    // brightfield is forced to None. Version 10 read the scan type in its own case
                    // and reads only the field type here.
                    if (version < 9)
                    {
                        SaturationProtectionType typeIfProtect = ser.Deserialize<bool>(kPropSaturationProtect_v3) ? SaturationProtectionType.All : SaturationProtectionType.None;
                        if (this.ImagingMode == EImagingMode.im_Brightfield)
                        {
                            typeIfProtect = SaturationProtectionType.None;
                        }
                        this.FieldSaturationProtectionType = this.ScanSaturationProtectionType = typeIfProtect;
                    }
                    else if (version == 9)
                    {
                        SaturationProtectionType type = ser.Deserialize<SaturationProtectionType>(kPropSaturationProtectionType_v9);
                        if (this.ImagingMode == EImagingMode.im_Brightfield)
                        {
                            type = SaturationProtectionType.None;
                        }
                        this.FieldSaturationProtectionType = this.ScanSaturationProtectionType = type;
                    }
                    else
                    {
                        this.FieldSaturationProtectionType = ser.Deserialize<SaturationProtectionType>(kPropFieldSaturationProtectionType);
                    }

                    // Versions before 8 never read OpalKitType, so it is set to None explicitly.
                    if (version < 8)
                    {
                        this.OpalKitType = OpalKitType.None;
                    }

                    // updateWholeScanColors uses ScanBands, ImagingMode, OverviewBand and
                    // ScanFocusBand, all assigned above, so this conversion must stay after them.
                    if (version < 7)
                    {
                        this.colorsForFilterExcitationIDs = ser.Deserialize<Dictionary<string, Color>>(kPropWholeScanColors_v6); // For this version this will hold the emission colors, we need to convert them to excitation colors
                        updateWholeScanColors();
                    }
                    else
                    {
                        this.colorsForFilterExcitationIDs = ser.Deserialize<Dictionary<string, Color>>(kPropWholeScanColors_v1);
                    }

                    this.AlgorithmPath = ser.Deserialize<string>(kPropAlgoPath_v3);
                    this.SelectionStrategy = ser.Deserialize<SelectionStrategy>(kPropSelectionStrategy);
                    this.ScanEntireCoverslipRegion = ser.Deserialize<bool>(kPropScanEntireCoverslipRegion);
                    // Fallbacks run after every key is read. An empty brightfield scan focus band
                    // becomes the default brightfield band name. An empty MsiFocusBand copies
                    // ScanFocusBand; on a new instance this always happens below version 7, where
                    // the key is never read and the field keeps its string.Empty default.
                    if (this.ImagingMode == EImagingMode.im_Brightfield)
                    {
                        if (string.IsNullOrEmpty(this.ScanFocusBand))
                        {
                            this.ScanFocusBand = DataUtilitiesBase.BFScanFocusBandName;
                        }
                    }
                    if (string.IsNullOrEmpty(this.MsiFocusBand))
                    {
                        this.MsiFocusBand = this.ScanFocusBand;
                    }

                    // In fluorescence mode the MSI focus band is passed through
                    // GetFilterForValidMsiBand so that it is resolved against MsiBands.
                    if (this.ImagingMode == EImagingMode.im_Fluorescence)
                    {
                        this.MsiFocusBand = GetFilterForValidMsiBand(this.MsiFocusBand);                                                
                    }
                    this.IsDirty = false;

                    break;


                default:
                    // Any version outside 1 to 10, including 0 or a newer file, ends in an
                    // exception.
                    throw SerializerUtilities.MakeBadVersionException(this, version, kLogTag);
            }
        }

        #endregion

        #region Version_3 
        /// <summary>
        /// Deserialize looks values up by these strings, so renaming one changes which stored entry
        /// is read for that value.
        /// </summary>
        protected const string kVersion = "Version";
        protected const string kPropScanUnmixingLibrary = "ScanUnmixingLibrary";
        protected const string kPropScanSaturationProtectionType = "ScanSaturationProtectionType";
        #endregion
        #region Version_2 
        protected const string kPropAlgoPath_v3 = "AlgorithmPath";
        protected const string kPropSelectionStrategy = "SelectionStrategy";
        protected const string kPropScanEntireCoverslipRegion = "ScanEntireCoverslipRegion";
        #endregion

        #region Version_1 
        protected const string kPropOpalKitType_v10 = "OpalKitType";
        protected const string kPropMsiFocusBand = "MsiFocusBand";
        #endregion
        #region Version_4
        protected const string kPropSampleIsTMA = "SampleIsTMA";
        #endregion

        #region Version_v2 
        protected const string kPropBarcodeType = "BarcodeFormats";
        #endregion

        #region Version_3

        /// <summary>
        /// CoverslipThickness id for serialization.
        /// </summary>
        protected const string kPropCoverslipThickness = "CoverslipThickness";

        /// <summary>
        /// CameraSettings id for serialization.
        /// </summary>
        protected const string kPropCameraSettings = "CameraSettings";

        /// <summary>
        /// CompressionType id for serialization.
        /// </summary>
        protected const string kPropCompressionType = "CompressionType";

        /// <summary>
        /// JpegQuality id for serialization.
        /// </summary>
        protected const string kPropJPEGQuality = "JPEGQuality";
        #endregion
        #region Version_4

        /// <summary>
        /// The imaging mode.
        /// </summary>
        protected const string kPropImagingMode = "ImagingMode";

        #endregion
        #region Version_7

        /// <summary>
        /// Id for the whole scan color dictionary.
        /// </summary>
        protected const string kPropWholeScanColors_v1 = "ExcitationColors";

        /// <summary>
        /// Id for the whole scan color dictionary of versions before 7.
        /// </summary>
        protected const string kPropWholeScanColors_v6 = "WholeScanColors";

        #endregion

        #region Version_1

        /// <summary>
        /// Id for the name.
        /// </summary>
        protected const string kPropName_v1 = "Name";

        /// <summary>
        /// Id for the ScanResolution.
        /// </summary>
        protected const string kPropScanRes_v1 = "ScanResolution";

        /// <summary>
        /// Id for the MsiResolution.
        /// </summary>
        protected const string kPropMsiRes_v1 = "MsiResolution";

        /// <summary>
        /// Id for the scan bands.
        /// </summary>
        protected const string kPropScanBands_v1 = "ScanBands";

        /// <summary>
        /// Id for the msi bands.
        /// </summary>
        protected const string kPropMsiBands_v1 = "MsiBands";

        /// <summary>
        /// Id of the overview band.
        /// </summary>
        protected const string kPropOverviewBand_v1 = "OverviewBand";

        /// <summary>
        /// Id of the scan focus band.
        /// </summary>
        protected const string kPropScanFocusBand_v1 = "ScanFocusBand";

        /// <summary>
        /// Id of the use saturation protection flag
        /// </summary>
        protected const string kPropSaturationProtect_v3 = "SaturationProtect";

        /// <summary>
        /// Id of the saturation protection type of version 9.
        /// </summary>
        protected const string kPropSaturationProtectionType_v9 = "SaturationProtectionType";

        /// <summary>
        /// Id of the field saturation protection type.
        /// </summary>
        protected const string kPropFieldSaturationProtectionType = "FieldSaturationProtectionType";
        #endregion


        #region Field saturation protection
        /// <summary>
        /// Starts as All, while the scan type starts at the enum's default value.
        /// </summary>
        private SaturationProtectionType fieldSaturationProtectionType = SaturationProtectionType.All;
        public SaturationProtectionType FieldSaturationProtectionType
        {
            get { return this.fieldSaturationProtectionType; }
            set
            {
                if (this.fieldSaturationProtectionType == value) return;
                this.fieldSaturationProtectionType = value;
                this.IsDirty = true;
            }
        }

        #endregion

        #region Field saturation protection
        private SaturationProtectionType scanSaturationProtectionType;
        /// <summary>
        /// Version 10 files store this separately from the field type; older files copy the single
        /// stored setting into both.
        /// </summary>
        public SaturationProtectionType ScanSaturationProtectionType
        {
            get { return this.scanSaturationProtectionType; }
            set
            {
                if (this.scanSaturationProtectionType == value) return;
                this.scanSaturationProtectionType = value;
                this.IsDirty = true;
            }
        }

        #endregion

        #region Scan Resolution

        private AcqResolution mScanRes;

        /// <summary>
        /// The Resolution at which the low exposure sacn (overview, autofocus and cell position) detection will be done.
        /// </summary>
        public AcqResolution ScanResolution
        {
            get { return this.mScanRes; }
            set
            {
                if (CollectionExtensions.ValueEqualsSafe(this.mScanRes, value)) return;
                this.mScanRes = value;
                this.IsDirty = true;
            }
        }

        #endregion

        #region WholeScanBands

        /// <summary>
        /// The protocol scan bands
        /// </summary>
        private List<SpectralSegmentBasis> mScanBands = new List<SpectralSegmentBasis>();

        /// <summary>
        /// The scan spectral segments that are used for full coverslip scans.
        /// </summary>
        public IEnumerable<SpectralSegmentBasis> ScanBands
        {
            // The getter hands out the internal list itself, typed as IEnumerable.
            get { return this.mScanBands; }
            set
            {
                // SequenceEqual throws ArgumentNullException for a null value. An identical
                // sequence is ignored, and a changed one is copied with ToList, so later edits to
                // the caller's collection do not reach the protocol.
                if (this.ScanBands.SequenceEqual(value)) return;
                this.mScanBands = value.ToList();
                this.IsDirty = true;
            }
        }

        #endregion

        #region MsiResolution

        private AcqResolution mMsiRes;
        /// <summary>
        /// The resolution at which the high exposure acquisition will be done.
        /// </summary>
        public AcqResolution MsiResolution
        {
            get { return this.mMsiRes; }
            set
            {
                if (CollectionExtensions.ValueEqualsSafe(this.mMsiRes, value)) return;
                this.mMsiRes = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region MsiScanBands

        /// <summary>
        /// The protocol msi bands
        /// </summary>
        private List<SpectralSegmentBasis> mMsiBands = new List<SpectralSegmentBasis>();

        /// <summary>
        /// The spectral segments that are used for the high exposure acquisition.
        /// </summary>
        public IEnumerable<SpectralSegmentBasis> MsiBands
        {
            get { return this.mMsiBands; }
            set
            {
                // Same rules as ScanBands: null throws, an equal sequence is ignored, and a
                // changed one is copied.
                if (this.MsiBands.SequenceEqual(value)) return;
                this.mMsiBands = value.ToList();
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// The MSI bands with their exposures, named after this protocol.
        /// </summary>
        public ExposuresSpecification MsiExposuresSpecification
        {
            // Builds a new object from Name on every read; nothing is cached.
            get { return new ExposuresSpecification(this.Name); }
        }

        #endregion

        #region Overview Band
        /// <summary>
        /// The overview/saturation safety filter ID string.
        /// </summary>
        private string mOverviewBand;

        public string OverviewBand
        {
            get { return this.mOverviewBand; }
            set
            {
                if (this.mOverviewBand == value) return;
                this.mOverviewBand = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region Scan Focus Band 
        /// <summary>
        /// The Scan Focus filter ID string.
        /// </summary>
        private string mScanFocusBand;

        public string ScanFocusBand
        {
            get { return this.mScanFocusBand; }
            set
            {
                if (this.mScanFocusBand == value) return;
                this.mScanFocusBand = value;
                this.IsDirty = true;
            }
        }

        #region Msi Focus Band 
        private string mMsiFocusBand = string.Empty;

        public string MsiFocusBand
        {
            get { return this.mMsiFocusBand; }
            set
            {
                if (this.mMsiFocusBand == value) return;
                this.mMsiFocusBand = value;
                this.IsDirty = true;
            }
        }
        #endregion
        #endregion
        #region WholeScanColors

        /// <summary>
        /// WholeScanColors hands out this live dictionary, so edits made through it do not set
        /// IsDirty; UpdateFilterColor is the member that marks a color change.
        /// </summary>
        private Dictionary<string, Color> colorsForFilterExcitationIDs = new Dictionary<string, Color>();
        /// <summary>
        /// Gets the display colors keyed by excited filter ID.
        /// </summary>
        public Dictionary<string, Color> WholeScanColors { get { return this.colorsForFilterExcitationIDs; } }

        #endregion

        #region Algorithm Path
        /// <summary>
        /// Name of the sample identification algorithm.
        /// </summary>
        private string mAlgorithmPath;

        public string AlgorithmPath
        {
            get { return this.mAlgorithmPath; }
            set
            {
                if (this.mAlgorithmPath == value) return;
                this.mAlgorithmPath = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region Selection Strategy

        private SelectionStrategy mSelectionStrategy;
        public SelectionStrategy SelectionStrategy
        {
            get { return this.mSelectionStrategy; }
            set
            {
                if (CollectionExtensions.ValueEqualsSafe(this.mSelectionStrategy, value)) return;
                this.mSelectionStrategy = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region Compression Type
        /// <summary>
        /// The current TIFF compression type.
        /// </summary>
        private CompressionType mCompressionType = LibTIFF.CompressionType.LZW;

        public CompressionType CompressionType
        {
            get { return this.mCompressionType; }
            set
            {
                if (this.mCompressionType == value) return;
                this.mCompressionType = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region Jpeg Quality
        /// <summary>
        /// Default 75; a file of version 1 holds no JPEG quality, so a new instance loaded from one
        /// keeps it.
        /// </summary>
        private int mJpegQuality = 75;
        public int JPEGQuality
        {
            get { return this.mJpegQuality; }
            set
            {
                // The equality check runs before validation, so reassigning the current value
                // never throws. 0 and 100 are both accepted, while -1 or 101 throw.
                if (this.mJpegQuality == value) return;
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException(kPropJPEGQuality, "A tiff quality factor must be a value between 0 and 100.");
                }
                this.mJpegQuality = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region ScanEntireCoverslipRegion
        private bool mScanEntireCoverslipRegion;
        /// <summary>
        /// Whether or not to grab the entire coverslip region default.
        /// </summary>
        public bool ScanEntireCoverslipRegion
        {
            get { return this.mScanEntireCoverslipRegion; }
            set
            {
                if (this.mScanEntireCoverslipRegion == value) return;
                this.mScanEntireCoverslipRegion = value;
                this.IsDirty = true;
            }
        }
        #endregion
        #region String properties

        public string ScanObjective
        {
            get
            {
                // Read from ScanResolution on every access; no separate objective is stored.
                return this.ScanResolution.ObjectiveName;
            }
        }

        public string MsiObjective
        {
            get
            {
                return this.MsiResolution.ObjectiveName;
            }
        }
        #endregion

        #region SampleIsTMA

        private bool mSampleIsTMA;
        public bool SampleIsTMA
        {
            get { return this.mSampleIsTMA; }
            set
            {
                if (this.mSampleIsTMA == value) return;
                this.mSampleIsTMA = value;
                this.IsDirty = true;
            }
        }

        #endregion

        #region CoverslipThickness

        private CoverslipThickness mCoverslipThickness;
        public CoverslipThickness CoverslipThickness
        {
            get { return this.mCoverslipThickness; }
            set
            {
                if (this.mCoverslipThickness == value) return;
                this.mCoverslipThickness = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region Valid Barcodes
        private LabelTextDecoder.BarcodeFormats mBarcodeFormats;
        public LabelTextDecoder.BarcodeFormats BarcodeFormats
        {
            get
            {
                return this.mBarcodeFormats;
            }
            set
            {
                if (this.mBarcodeFormats == value) return;
                this.mBarcodeFormats = value;
                this.IsDirty = true;
            }
        }
        #endregion

        #region OpalKitType

        private OpalKitType mOpalKitType;
        public OpalKitType OpalKitType
        {
            get { return mOpalKitType; }
            // Unlike most setters here, OpalKitType and CameraSettings assign without an equality
            // check and do not touch IsDirty.
            set
            {
                mOpalKitType = value;
            }
        }

        #endregion

        #region CameraSettings

        private CameraSettings mCameraSettings;

        public CameraSettings CameraSettings
        {
            get { return mCameraSettings; }
            set
            {
                mCameraSettings = value;
            }
        }

        #endregion

        #region ScanUnmixingLibrary

        private ScanUnmixingLibrary mScanUnmixingLibrary;
        public ScanUnmixingLibrary UnmixingLibrary
        {
            // Both getter and setter deep-copy, so callers never share the stored library; editing
            // a returned library has no effect until it is assigned back.
            get { return this.mScanUnmixingLibrary == null ? null : this.mScanUnmixingLibrary.DeepCopy(); }
            set
            {
                // Assigning null stores null and marks dirty only if a library was set before, as
                // far as ValueEqualsSafe reports a difference.
                if (CollectionExtensions.ValueEqualsSafe(this.mScanUnmixingLibrary, value)) return;
                this.mScanUnmixingLibrary = (value == null) ? null : value.DeepCopy();
                this.IsDirty = true;
            }
        }

        #endregion

        public void Save(string filePath)
        {
            // IsDirty is cleared only after SerializeToFile returns, so if writing throws the
            // protocol keeps its dirty state.
            Serializer.SerializeToFile(filePath, this, kLogTag);
            IsDirty = false;
        }

        public static Protocol Load(string loadPath)
        {
            try
            {
                Protocol protocol = Serializer.DeserializeFromFile<Protocol>(loadPath, kLogTag);
                // The stored name is replaced by the file name without its extension. For example,
                // Lung.prot yields Lung, so renaming the file renames the protocol. That
                // assignment can set the dirty flag, which the next line clears.
                protocol.Name = System.IO.Path.GetFileNameWithoutExtension(loadPath);
                protocol.IsDirty = false;
                return protocol;
            }
            catch (Exception e)
            {
                // Every exception, including a bad version or a failed band match inside
                // Deserialize, is logged and turned into a null return, so callers must check for
                // null.
                string msgToLog = string.Format("Encountered an exception attempting to load protocol from '{0}'.", loadPath);
                Log.TraceError(msgToLog, e);
            }
            return null;
        }

        public Protocol DeepCopy()
        {
            // Hands the copy to Serializer.DeepCopyOf and casts the result back to Protocol.
            return (Protocol)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// A missing key is added and a different color replaces the old one; both cases fall
        /// through to mark the protocol dirty, while an unchanged color returns without marking
        /// anything.
        /// </summary>
        public void UpdateFilterColor(string excitedFilterIDString, Color color)
        {
            if (!this.colorsForFilterExcitationIDs.ContainsKey(excitedFilterIDString))
            {                
                this.colorsForFilterExcitationIDs.Add(excitedFilterIDString, color);                
            }
            else if (this.colorsForFilterExcitationIDs[excitedFilterIDString] == color)
            {
                return;
            }
            else
            {
                this.colorsForFilterExcitationIDs[excitedFilterIDString] = color;
            }

            this.IsDirty = true;
        }

        public Color GetFilterColor(string excitedFilterIDString)
        {
            // Uses the dictionary indexer, so an ID with no stored color throws
            // KeyNotFoundException.
            return this.colorsForFilterExcitationIDs[excitedFilterIDString];
        }

        public static Color GetDisplayColor(SpectralSegmentRules b)
        {
            // The color comes from the upper bound of the excited wavelength range, not its
            // center.
            return GetDisplayColorFromWavelength(b.ExcitedFilterPair.ExcitedWavelengthRange.Max);
        }

        public static Color GetDisplayColorFromWavelength(float excitationWavelength)
        {
            // The seven ranges meet end to end from 350 to 750 and are tested in ascending order,
            // so the first range holding the value decides. Example: 488 lies only in 440 to 510
            // and yields Lime, and 650 yields Red. Values below 350 or above 750 reach the final
            // return and give White.
            Range<float> uvRange = new Range<float>(350f, 415f);
            Range<float> htRange = new Range<float>(415f, 440f);
            Range<float> dapiRange = new Range<float>(440f, 510f);
            Range<float> fitcRange = new Range<float>(510f, 570f);
            Range<float> tritcRange = new Range<float>(570f, 610f);
            Range<float> cy5Range = new Range<float>(610f, 700f);
            Range<float> nirRange = new Range<float>(700f, 750f);

            if (uvRange.ContainsOpenRight(excitationWavelength))
            {
                return Color.Blue;
            }
            else if (htRange.ContainsOpenRight(excitationWavelength))
            {
                return Color.Cyan;
            }
            else if (dapiRange.ContainsOpenRight(excitationWavelength))
            {
                return Color.Lime;
            }
            else if (fitcRange.ContainsOpenRight(excitationWavelength))
            {
                return Color.Yellow;
            }
            else if (tritcRange.ContainsOpenRight(excitationWavelength))
            {
                return BrightOrange;
            }
            else if (cy5Range.ContainsOpenRight(excitationWavelength))
            {
                return Color.Red;
            }
            else if (nirRange.ContainsOpenRight(excitationWavelength))
            {
                return Color.Magenta;
            }
            return Color.White;
        }

        /// <summary>
        /// Tries to get the parameter filter.
        /// If filter not available then takes the first filter in the protocol.
        /// </summary>
        /// <param name="desiredFilterID">ID of the filter to match.</param>
        /// <returns>The matched filter or the first filter.</returns>
        public string GetFilterForValidScanBand(string desiredFilterID)
        {
            return this.ScanBands.GetMatchOrTakeFirst(desiredFilterID);
        }

        /// <summary>
        /// Tries to get the excited filter id for a valid msi band.
        /// </summary>
        /// <param name="desiredFilterID">The id of the filter we are trying to match.</param>
        /// <returns>The matched id.</returns>
        public string GetFilterForValidMsiBand(string desiredFilterID)
        {
            return this.MsiBands.GetMatchOrTakeFirst(desiredFilterID);
        }

        #region Versioning

        #region Version_1

        /// <summary>
        /// The log tag.
        /// </summary>
        protected const string kLogTag = "Protocol";

        #endregion

        #region Version_8

        private void updateWholeScanColors()
        {
            // Rebuilds the color dictionary. The old one is detached, and each entry whose key
            // matches a scan band's filter is stored again under that band's excited filter pair
            // ID. If two old keys lead to the same excited ID, the later one in enumeration order
            // wins.
            Dictionary<string, Color> dictOfColorsWithFilterIDStrings = this.colorsForFilterExcitationIDs;
            this.colorsForFilterExcitationIDs = new Dictionary<string, Color>();

            foreach (KeyValuePair<string, Color> filterIDandColor in dictOfColorsWithFilterIDStrings)
            {
                // Keys that no scan band matches are skipped, so their colors are dropped from the
                // new dictionary.
                if (!this.ScanBands.Any(a => DataExtensionHelper.FilterIDStringsMatch(a, filterIDandColor.Key))) continue;

                // First throws if no scan band's filter pair ID matches the key; the matched band is
                // cast to SpectralSegmentRules.
                var matchedFilter = (SpectralSegmentRules)this.ScanBands.First(a => NameHelpers.NamesMatch(a.FilterPair.IDString, filterIDandColor.Key));
                string matchedExcitedFilterID = matchedFilter.ExcitedFilterPair.IDString;
                this.colorsForFilterExcitationIDs[matchedExcitedFilterID] = filterIDandColor.Value;
            }

            // Match OverViewBand
            if (this.ImagingMode == EImagingMode.im_Brightfield)
            {
                var overviewMatchedSegment = this.ScanBands.FirstOrDefault(a => DataExtensionHelper.FilterIDStringsMatch(a, this.ScanFocusBand));
                this.ScanFocusBand = (overviewMatchedSegment == null) ? DataUtilitiesBase.BFScanFocusBandName : overviewMatchedSegment.ExcitedFilterPair.IDString;
                return;
            }

            // In other modes both OverviewBand and ScanFocusBand must match a scan band. Otherwise
            // First throws InvalidOperationException, which aborts Deserialize and makes Load
            // return null.
            this.OverviewBand = this.ScanBands.First(a => DataExtensionHelper.FilterIDStringsMatch(a, this.OverviewBand)).ExcitedFilterPair.IDString;
            this.ScanFocusBand = this.ScanBands.First(isOverview).ExcitedFilterPair.IDString;
        }

        /// <summary>
        /// Compares a segment with ScanFocusBand as it is when First calls this. The old value is
        /// therefore used until First returns and the result is assigned.
        /// </summary>
        private bool isOverview(SpectralSegmentBasis a)
        {
            return DataExtensionHelper.FilterIDStringsMatch(a, ScanFocusBand);
        }
        #endregion

        #endregion
    }
}
