/*
 * Reads a binary archive file made of nested headers and turns it into a Cube: a pixel array plus
 * a CubeInfo with acquisition, filter, calibration and unit-conversion metadata. The constructor
 * opens the file; CreateCube, or ReadLegacyIm3Image, first calls ReadHeaders, which walks the file
 * and builds a tree of ReadArchiveHeader groups under aRoot, using the aGroups stack to track
 * which group is open. The Read helpers then find values in that tree by paths of sub-group names
 * and read them through the single shared aReader, so the headers must be parsed before any helper
 * runs. Dispose releases the reader and the file stream.
 */
using FenteRia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mango.Data
{
    /// <summary>
    /// Reads a Cube from .IM3 (Mango 2) and .CUB (Mango 1) files, on disk.
    /// </summary>
    public class ArchiveReadCube : IDisposable
    {
        /// <summary>
        /// Slack used by PopGroups: a leaf header that ends within 4 bytes of the open group's end
        /// is taken as that group's last child, so the group is closed.
        /// </summary>
        private const long MinHeaderSize = 4;

        /// <summary>
        /// Wraps aBaseStream with Unicode encoding and leaveOpen false, so closing the reader also
        /// closes the stream.
        /// </summary>
        private BinaryReader aReader;
        private FileStream aBaseStream;

        /// <summary>
        /// The Int32 stored at the start of the root archive's contents; ReadHeaders rejects any
        /// value above zero.
        /// </summary>
        private int aFileIdx;
        /// <summary>
        /// Set by CreateCube from the optional root-level File group, or null when the file has no
        /// such group.
        /// </summary>
        private String aFilename;
        /// <summary>
        /// Root of the header tree; null until ReadHeaders has run.
        /// </summary>
        private ReadArchiveHeader aRoot;
        /// <summary>
        /// Open groups while parsing; the top is the parent of the next header read.
        /// </summary>
        private Stack<ReadArchiveHeader> aGroups;

        /// <summary>
        /// Construct a ImportArchive with an Archive File.
        /// </summary>
        /// <param name="path">File path to an IM3 or CUB file.</param>
        public ArchiveReadCube(string path)
        {
            // FileShare.Read lets other readers open the file at the same time but refuses writers
            // while it is held; a missing file makes the FileStream constructor throw.
            aBaseStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (aBaseStream != null)
            {
                aReader = new BinaryReader(aBaseStream, System.Text.Encoding.Unicode, false);
            }
        }

        //used for Mango 1 tests
        internal Array ReadLegacyIm3Image()
        {
            // Builds aRoot, which the SubGroup lookups below depend on.
            this.ReadHeaders();

            // SubGroup takes a path of names; here it is the Header group and then its unnamed
            // child, which holds the image fields.
            var imageHeader = this.aRoot.SubGroup(LegacyFileFormatDescription.Header,
                                                  string.Empty);

            // Expected to hold at least width, height and image count; ReadArchiveImage throws
            // when there are fewer than three entries.
            int[] imageSize = Mango.Data.ReadArchiveUtils.GetData<int>(imageHeader.SubGroup(LegacyFileFormatDescription.ImageSize), this.aReader);
            var subimageHeader = imageHeader.SubGroup(LegacyFileFormatDescription.Subimage);

            return this.ReadArchiveImage(subimageHeader, imageSize);
        }

        /// <summary>
        /// Creates an ICube from the Archive.
        /// </summary>
        /// <returns></returns>
        public Cube CreateCube()
        {
            // Re-parses from the start of the file, so each call replaces aRoot and aGroups.
            this.ReadHeaders();

            this.aFilename = GetOptionalFilename();

            var imageHeader = aRoot.SubGroup(LegacyFileFormatDescription.Header,
                                             string.Empty);

            // Files without a Subimages group are rejected before any other metadata is read.
            if (imageHeader.OptionalSubGroup(LegacyFileFormatDescription.Subimages) == null)
            {
                throw new NotSupportedException("Import3 is not supported at this time. [" + aBaseStream.Name + "]");
            }

            string path = aBaseStream.Name;
            string name = Path.GetFileNameWithoutExtension(path);
            UnitConversionTable uctable;
            // GetData returns an array; for scalar fields such as date and user only element 0 is
            // used.
            DateTime date = Mango.Data.ReadArchiveUtils.GetData<DateTime>(imageHeader.SubGroup(LegacyFileFormatDescription.Date), this.aReader)[0];
            string user = Mango.Data.ReadArchiveUtils.GetData<String>(imageHeader.SubGroup(LegacyFileFormatDescription.User), this.aReader)[0];
            var commentHeader = imageHeader.OptionalSubGroup(LegacyFileFormatDescription.Comments);
            // Comments are optional and fall back to an empty string.
            string comments = commentHeader == null ? string.Empty : Mango.Data.ReadArchiveUtils.GetData<String>(commentHeader, this.aReader)[0];
            var subimagesHeader = imageHeader.SubGroup(LegacyFileFormatDescription.Subimage);
            int[] imageSize = Mango.Data.ReadArchiveUtils.GetData<int>(imageHeader.SubGroup(LegacyFileFormatDescription.ImageSize), this.aReader);
            var pixelUnits = (EPixelUnitType)Mango.Data.ReadArchiveUtils.GetData<int>(imageHeader.SubGroup(LegacyFileFormatDescription.PixelUnit), this.aReader)[0];
            // Only optical density pixels set this flag; it decides how the unit conversion table
            // is built below and is passed on to CubeInfo, while fuzzyWasSmallEndian stays false
            // for every file read here.
            bool fuzzyBigEndian = pixelUnits == EPixelUnitType.pu_OpticalDensity;
            bool fuzzyWasSmallEndian = false;
            // When the optional group is missing, the lamp, tunable filter and instrument types
            // take the enum cast of -1, while the sensor type two lines down defaults to 0
            // instead.
            var fluorescenceLampType = (FluorescenceLampType)(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.FluorescenceLampType) == null ? -1 : Mango.Data.ReadArchiveUtils.GetData<Int32>(imageHeader.SubGroup(LegacyFileFormatDescription.FluorescenceLampType), this.aReader)[0]);
            var tunableFilterType = (TunableFilterType)(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.TunableFilterType) == null ? -1 : Mango.Data.ReadArchiveUtils.GetData<Int32>(imageHeader.SubGroup(LegacyFileFormatDescription.TunableFilterType), this.aReader)[0]);
            var instrumentType = (InstrumentType)(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.InstrumentType) == null ? -1 : Mango.Data.ReadArchiveUtils.GetData<Int32>(imageHeader.SubGroup(LegacyFileFormatDescription.InstrumentType), this.aReader)[0]);
            var sensorType = (SensorType)(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.SensorType) == null ? 0 : Mango.Data.ReadArchiveUtils.GetData<Int32>(imageHeader.SubGroup(LegacyFileFormatDescription.SensorType), this.aReader)[0]);
            // The instrument GUID is stored as a string and parsed; a missing group gives
            // Guid.Empty.
            var instrumentGuid = imageHeader.OptionalSubGroup(LegacyFileFormatDescription.InstrumentGuid) == null ? Guid.Empty : new Guid(Mango.Data.ReadArchiveUtils.GetData<String>(imageHeader.SubGroup(LegacyFileFormatDescription.InstrumentGuid), this.aReader)[0]);
            // Each of these three helpers returns null when its optional group is absent.
            PointD_3D? stageLocation = ReadPointD_3DMicrons(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.StageLocation));
            var objective = ReadObjective(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.Objective));
            float? scopeMag = ReadScopeMag(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.ActualScopeMag));
            // Imaging mode, camera settings and bin width are all read from the same Excitations
            // group.
            var imagingMode = this.ReadImagingMode(imageHeader.SubGroup(LegacyFileFormatDescription.Excitations));
            var cameraSettings = this.ReadCameraSettings(imageHeader.SubGroup(LegacyFileFormatDescription.Excitations), imageSize);
            // Without an objective no configuration is built, so the lamp, filter, instrument and
            // sensor values read above are not stored.
            InstrumentConfiguration instrumentConfiguration = objective == null ? null :
                new InstrumentConfiguration(objective, scopeMag, fluorescenceLampType, tunableFilterType, instrumentType, sensorType);
            // One SpectralSegmentBasis per child of Subimages, in tree order.
            SpectralSegmentBasis[] segments = imageHeader.SubGroup(LegacyFileFormatDescription.Subimages)
                                                          .SubGroups.Select(a => ReadSpectralSegmentBasis(a)).ToArray();
            // The segments are handed to the reference table only in fluorescence mode; in any
            // other mode it receives null bases.
            var ref_table = ReadReferenceCalibrationTable(imageHeader.OptionalSubGroup(LegacyFileFormatDescription.ReferenceCalibrationResponses), imagingMode == EImagingMode.im_Fluorescence ? segments : null);
            if (ref_table != null)
            {
                // The table becomes part of the instrument configuration, which CubeInfo receives
                // below.
                instrumentConfiguration.AttachReferenceCalibrationTable(ref_table);
            }
            double binWidth = this.ReadBinWidth(imageHeader.SubGroup(LegacyFileFormatDescription.Excitations), imagingMode);
            //Build UnitConversionTable
            uctable = new UnitConversionTable();
            //Build default conversion
            if (fuzzyBigEndian)
            {
                // For optical density only, the table has a single entry keyed by
                // pu_OpticalDensity, built from the segments' wavelengths.
                uctable[EPixelUnitType.pu_OpticalDensity] = segments.Wavelengths().NullScalerFor<float>();
            }
            else
            {
                // Other pixel units get the full table from the camera settings, segments, bin
                // width and configuration; the multi-band counts entry is then dropped so that
                // unit is not offered for this cube.
                uctable = cameraSettings.MakeUnitConversionTable(segments, binWidth, instrumentConfiguration);

                // remove multi band counts
                if (uctable.ContainsKey(EPixelUnitType.pu_MultiBandCounts))
                {
                    uctable.RemoveKey(EPixelUnitType.pu_MultiBandCounts);
                }
            }

            // The pixel data is read last, after all metadata lookups, by seeking to the Subimages
            // contents.
            Array image = this.ReadArchiveImage(subimagesHeader, imageSize);

            // imageSize[2], the number of images, is passed as the band count, and
            // ResampleSettings.Unity marks the cube as read at its stored resolution.
            var info = new CubeInfo(image.Size(),
                                    (uint)imageSize[2],
                                    ResampleSettings.Unity,
                                    path,
                                    name,
                                    fuzzyBigEndian,
                                    fuzzyWasSmallEndian,
                                    EImageFormat.cft_Cube,
                                    imagingMode,
                                    image.GetType().GetElementType(),
                                    pixelUnits,
                                    uctable,
                                    segments,
                                    cameraSettings,
                                    instrumentConfiguration,
                                    date,
                                    instrumentGuid,
                                    stageLocation,
                                    comments);
            // Wedge sizes are attached only when all three wedge groups are present and valid.
            var wedgeCorrection = ReadWedgeCalibrationSizes(imageHeader);
            if (wedgeCorrection != null)
            {
                info.WedgeCorrection = wedgeCorrection;
            }
            return new Cube(image, info);
        }

        /// <summary>
        /// Creates the structure of the file as a series of headers.
        /// </summary>
        private void ReadHeaders()
        {
            // Get the Length of the file and grab our version out of it
            aBaseStream.Seek(0, SeekOrigin.End);
            // Seeking to the end gives the file length, which bounds the header loop.
            long length = aBaseStream.Position;
            // The first Int32 of the file must equal this fixed value, or the file is rejected.
            ReadArchiveUtils.SetPosition(aReader, 0);
            if (aReader.ReadInt32() != 0x7C1)
            {
                throw new InvalidDataException("Invalid Archive file format [" + aBaseStream.Name + "]");
            }
            // The first header describes the whole archive; its contents begin with the version
            // Int32 and the content tree starts at its end.
            ReadArchiveHeader rootArchive = ReadArchiveHeader.ReadBinary(aReader);
            ReadArchiveUtils.SetPosition(aReader, rootArchive.ContentsPosition);
            aFileIdx = aReader.ReadInt32();
            // Only zero or negative versions are accepted.
            if (aFileIdx > 0)
            {
                throw new NotSupportedException("Archive file format version not supported.");
            }
            // Lets go ahead and read our archive contents
            ReadArchiveUtils.SetPosition(aReader, rootArchive.EndPosition);
            // This header is the root of the content tree; everything that follows is attached
            // beneath it.
            aRoot = ReadArchiveHeader.ReadBinary(aReader);
            aGroups = new Stack<ReadArchiveHeader>();
            aGroups.Push(aRoot);
            // Headers are read one after another; each becomes a child of the group on top of the
            // stack.
            while (aBaseStream.Position < length)
            {
                try
                {
                    ReadArchiveHeader header = ReadArchiveHeader.ReadBinary(aReader);
                    aGroups.Peek().AddSubGroup(header);
                    // A leaf (concrete type or no children) closes any groups it finishes and then
                    // skips over its own data; any other header is pushed so the headers that
                    // follow become its children.
                    if (header.IsConcreteType || !header.HasSubGroups)
                    {
                        // PopGroups may replace header with the last group it closed, so the seek
                        // below goes to the end of that group rather than the leaf. Example: a
                        // leaf ending at 200 inside a group ending at 202 closes the group (200 +
                        // 4 >= 202) and the reader moves to 202.
                        this.PopGroups(ref header);
                        ReadArchiveUtils.SetPosition(aReader, header.EndPosition);
                    }
                    else
                    {
                        aGroups.Push(header);
                    }

                    // We have parsed all of the headers
                    if (aGroups.Count == 0)
                        break;
                }
                catch (Exception e)
                {
                    // Logs the file name and rethrows with the original stack trace.
                    Log.TraceDebug("Error reading archive file {0}.", e, aBaseStream.Name);
                    throw;
                }
            }
        }

        /// <summary>
        /// Compares the positions of all the group headers.
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private bool PopGroups(ref ReadArchiveHeader header)
        {
            // If our current position is contained within the group on top
            // of the stack, then we have a template header.
            while (header.EndPosition + MinHeaderSize >= aGroups.Peek().EndPosition)
            {
                header = aGroups.Pop();
                if (aGroups.Count == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Clean up the file stream.
        /// </summary>
        public void Dispose()
        {
            // Each field is set to null after release, so a second Dispose call does nothing; the
            // reader is released before the stream it wraps.
            if (aReader != null)
            {
                aReader.Close();
                aReader.Dispose();
                aReader = null;
            }
            if (aBaseStream != null)
            {
                aBaseStream.Dispose();
                aBaseStream = null;
            }
        }

        private string GetOptionalFilename()
        {
            // The File group sits directly under the root, not under the image header.
            ReadArchiveHeader filenameHeader = aRoot.OptionalSubGroup(LegacyFileFormatDescription.File);
            if (filenameHeader != null)
            {
                return Mango.Data.ReadArchiveUtils.GetData<string>(filenameHeader, this.aReader)[0];
            }
            else
            {
                return null;
            }
        }

        private PointD_3D? ReadPointD_3DMicrons(ReadArchiveHeader header)
        {
            // Only a one-dimensional array of exactly three values is accepted; a shape such as
            // [2], or a missing group, gives null rather than an exception.
            if (header == null ||
                header.Rank != 1 ||
                header.Shape[0] != 3)
            {
                return null;
            }

            double[] values = Mango.Data.ReadArchiveUtils.GetData<double>(header, this.aReader);
            return new PointD_3D(values[0], values[1], values[2]);
        }

        /// <summary>
        /// Reads an objective.
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private Objective ReadObjective(ReadArchiveHeader header)
        {
            // An Objective group without an unnamed child is treated as no objective.
            if (header == null ||
                header.OptionalSubGroup(string.Empty) == null)
            {
                return null;
            }

            var objectiveHeader = header.SubGroup(string.Empty);
            var name = Mango.Data.ReadArchiveUtils.GetData<string>(objectiveHeader.SubGroup(LegacyFileFormatDescription.InstrumentName), this.aReader)[0];
            var mag = Mango.Data.ReadArchiveUtils.GetData<string>(objectiveHeader.SubGroup(LegacyFileFormatDescription.ObjectiveMag), this.aReader)[0];
            var value = Mango.Data.ReadArchiveUtils.GetData<float>(objectiveHeader.SubGroup(LegacyFileFormatDescription.ThreadMag), this.aReader)[0];
            // ObjGUID is looked up by this literal name, and Guid.Parse throws if the stored text
            // is not a GUID.
            var guid = Guid.Parse(Mango.Data.ReadArchiveUtils.GetData<string>(objectiveHeader.SubGroup("ObjGUID"), this.aReader)[0]);

            //odd behavior, sometimes the Objective mag includes the actual value, sometimes not
            float nominalMag =
                float.Parse(mag.TrimEnd('x', 'X'));
            return new Objective(name, nominalMag)
            {
                ActualMag = value,
                GUID = guid
            };
        }

        private float? ReadScopeMag(ReadArchiveHeader header)
        {
            if (header != null)
            {
                // The stored value is scaled by 1000, so 0.02 becomes 20.
                return 1000.0f * Mango.Data.ReadArchiveUtils.GetData<float>(header, this.aReader)[0];
            }
            else
            {
                return null;
            }
        }

        private Dictionary<string, SizeD> ReadWedgeCalibrationSizes(ReadArchiveHeader header)
        {
            var namesHeader = header.OptionalSubGroup(LegacyFileFormatDescription.WedgeCalibrationName);
            var xsHeader = header.OptionalSubGroup(LegacyFileFormatDescription.WedgeCalibrationXs);
            var ysHeader = header.OptionalSubGroup(LegacyFileFormatDescription.WedgeCalibrationYs);
            // All three groups must exist; if any is missing the cube has no wedge correction.
            if (namesHeader != null && xsHeader != null && ysHeader != null)
            {
                string[] names = Mango.Data.ReadArchiveUtils.GetData<string>(namesHeader, this.aReader);
                // An empty list of names, or any null or empty name, discards the whole set.
                if (names.Length > 0 && !names.Any(p => string.IsNullOrEmpty(p)))
                {
                    double[] xs = Mango.Data.ReadArchiveUtils.GetData<double>(xsHeader, this.aReader);
                    double[] ys = Mango.Data.ReadArchiveUtils.GetData<double>(ysHeader, this.aReader);
                    // Zip stops at the shorter input: names [a, b], xs [1, 2, 3] and ys [4, 5]
                    // give a → (1, 4) and b → (2, 5); ToDictionary throws if a name appears twice.
                    var arr = xs.Zip(ys, (x, y) => new SizeD(x, y)).ToArray();

                    return names.Zip(arr, (name, size) => new KeyValuePair<string, SizeD>(name, size))
                        .ToDictionary(z => z.Key, z => z.Value);
                }
            }
            return null;
        }

        private EImagingMode ReadImagingMode(ReadArchiveHeader header)
        {
            // The mode sits under the unnamed child of Excitations; when absent, im_Unknown is
            // returned.
            var subHeader = header.OptionalSubGroup(string.Empty, LegacyFileFormatDescription.ImagingMode);
            if (subHeader != null)
            {
                return (EImagingMode)Mango.Data.ReadArchiveUtils.GetData<int>(subHeader, this.aReader)[0];
            }
            return EImagingMode.im_Unknown;
        }

        private ReferenceCalibrationTable ReadReferenceCalibrationTable(ReadArchiveHeader header, SpectralSegmentBasis[] bases)
        {
            // An absent or empty group means no reference calibration.
            if (header == null || header.SubGroups.Count == 0)
            {
                return null;
            }

            // Each child becomes one entry, keyed by its index string and valued by its artifact
            // response; two children with the same index make ToDictionary throw.
            return new ReferenceCalibrationTable(header.SubGroups.ToDictionary(this.ReadReferenceCalibrationIndex, this.ReadReferenceCalibrationResponse), bases);
        }

        private double ReadBinWidth(ReadArchiveHeader header, EImagingMode imagingMode)
        {
            // The lookup table group is found through the unnamed child of Excitations and the
            // unnamed child of LookUpTable.
            var lutHeader = header.SubGroup(string.Empty,
                                            LegacyFileFormatDescription.LookUpTable,
                                            string.Empty);
            int red = Mango.Data.ReadArchiveUtils.GetData<Int32>(lutHeader.SubGroup(LegacyFileFormatDescription.Red), this.aReader)[0];
            int blue = Mango.Data.ReadArchiveUtils.GetData<Int32>(lutHeader.SubGroup(LegacyFileFormatDescription.Blue), this.aReader)[0];
            int green = Mango.Data.ReadArchiveUtils.GetData<Int32>(lutHeader.SubGroup(LegacyFileFormatDescription.Green), this.aReader)[0];
            int magenta = Mango.Data.ReadArchiveUtils.GetData<Int32>(lutHeader.SubGroup(LegacyFileFormatDescription.Magenta), this.aReader)[0];
            float binWidthIndex = Mango.Data.ReadArchiveUtils.GetData<float>(lutHeader.SubGroup(LegacyFileFormatDescription.BinWidth), this.aReader)[0];
            float clusterWidthIndex = Mango.Data.ReadArchiveUtils.GetData<float>(lutHeader.SubGroup(LegacyFileFormatDescription.ClusterWidth), this.aReader)[0];

            // The returned bin width is the stored float widened to double.
            return binWidthIndex;
        }

        /// <summary>
        /// Reads the CameraSettings portion of the imaging mode.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="imageSize"></param>
        /// <returns></returns>
        private CameraSettings ReadCameraSettings(ReadArchiveHeader header, int[] imageSize)
        {
            // Exposure time and camera setup live under the unnamed child of Excitations, inside
            // ImagingModeSettings.
            var imagingModeHeader = header.SubGroup(string.Empty, LegacyFileFormatDescription.ImagingModeSettings);
            int exposureTimeMs = Mango.Data.ReadArchiveUtils.GetData<Int32>(imagingModeHeader.SubGroup(string.Empty, LegacyFileFormatDescription.ExposureTime), this.aReader)[0];

            var setupHeader = imagingModeHeader.SubGroup(string.Empty, LegacyFileFormatDescription.CameraSetup, string.Empty);

            // Maps each setup entry's name to its integer lookup value; a repeated name makes
            // ToDictionary throw, and a missing name makes the indexing below throw
            // KeyNotFoundException.
            var setup = setupHeader.SubGroup(LegacyFileFormatDescription.Setup, string.Empty, LegacyFileFormatDescription.Setup)
                                    .SubGroups
                                    .ToDictionary(s => Mango.Data.ReadArchiveUtils.GetData<string>(s.SubGroup(LegacyFileFormatDescription.InstrumentName), this.aReader)[0],
                                                  s => Mango.Data.ReadArchiveUtils.GetData<int>(s.SubGroup(LegacyFileFormatDescription.LookupValue), this.aReader)[0]);

            ReadArchiveHeader regionHeader = setupHeader.SubGroup(LegacyFileFormatDescription.ROI, string.Empty);
            var origin = new Point(Mango.Data.ReadArchiveUtils.GetData<Int32>(regionHeader.SubGroup(LegacyFileFormatDescription.OffsetX), this.aReader)[0],
                                   Mango.Data.ReadArchiveUtils.GetData<Int32>(regionHeader.SubGroup(LegacyFileFormatDescription.OffsetY), this.aReader)[0]);
            var region = new Rectangle(0, 0, imageSize[0] * origin.X, imageSize[1] * origin.Y);

            // Gain mode, intensity scaling, the value stored under Red and the readout speed all
            // come from the setup map by name.
            return new CameraSettings(setup[LegacyFileFormatDescription.ExposureGainMode],
                                      setup[LegacyFileFormatDescription.IntensityScaling],
                                      setup[LegacyFileFormatDescription.Red],
                                      (ReadoutSpeed)setup[LegacyFileFormatDescription.ReadoutMode],
                                      origin.X,
                                      region,
                                      exposureTimeMs);
        }

        private SpectralSegmentBasis ReadSpectralSegmentBasis(ReadArchiveHeader header)
        {
            // Reads the filter pair first, because the emission band index below refers to that
            // pair's emission bands.
            var excitedFilterPair = this.ReadExcitedFilterPair(header.SubGroup(LegacyFileFormatDescription.ExcitedFilterPair, string.Empty));
            int emissionBandIdx = Mango.Data.ReadArchiveUtils.GetData<Int32>(header.SubGroup(LegacyFileFormatDescription.EmissionBand), this.aReader)[0];
            float[] coefficients = Mango.Data.ReadArchiveUtils.GetData<float>(header.SubGroup(LegacyFileFormatDescription.BandCoefficients), this.aReader);

            // convert single segment filter pairs to the new representation
            if (excitedFilterPair.FilterPair.ExcitationBandCount() == 1)
            {
                // The old pair is kept because emissionBandIdx still indexes its emission bands
                // until it has been mapped.
                var legacyFilterPair = excitedFilterPair.FilterPair;
                excitedFilterPair = ExcitedFilterPair.FromLegacyFilterPair(legacyFilterPair);
                // The old band is looked up by value in the new emission filter to find its new
                // index.
                emissionBandIdx = excitedFilterPair.FilterPair.EmissionFilter.GetBandIndex(legacyFilterPair.EmissionFilter.Bands[emissionBandIdx]);
            }

            // make segment rules
            SpectralSegmentRules segment_rules = new SpectralSegmentRules(excitedFilterPair, emissionBandIdx, true);

            return new SpectralSegmentBasis(segment_rules, coefficients);
        }

        private ExcitedFilterPair ReadExcitedFilterPair(ReadArchiveHeader header)
        {
            var excitation = this.ReadExcitationFilter(header);
            var emission = this.ReadEmissionFilter(header);
            // The dichroic flag is read as a Boolean array, of which only element 0 is used.
            bool exEmDichroicDefined = Mango.Data.ReadArchiveUtils.GetData<Boolean>(header.SubGroup(LegacyFileFormatDescription.ExcitationEmissionDichroicExists), this.aReader)[0];
            var filterPair = new FilterPair(excitation, emission, exEmDichroicDefined);

            // Add optional Excitation Band
            var excitationBandIdxHeader = header.OptionalSubGroup(LegacyFileFormatDescription.ExcitationBand);
            // The excitation band index is optional and defaults to 0.
            int excitationBandIdx = excitationBandIdxHeader == null ? 0 : Mango.Data.ReadArchiveUtils.GetData<Int32>(excitationBandIdxHeader, this.aReader)[0];

            return new ExcitedFilterPair(filterPair, excitationBandIdx);
        }

        private ExcitationFilter ReadExcitationFilter(ReadArchiveHeader header)
        {
            FixedFilter fixedExcitationFilter = this.ReadFixedFilter(header.SubGroup(LegacyFileFormatDescription.ExcitationFilter, string.Empty));

            var excitationWavelengthGroupsHeader = header.OptionalSubGroup(LegacyFileFormatDescription.WavelengthGroups);
            // Wavelength group names are optional; without them the filter is built from the fixed
            // filter alone.
            return (excitationWavelengthGroupsHeader != null) ?
                    new ExcitationFilter(fixedExcitationFilter, Mango.Data.ReadArchiveUtils.GetData<String>(excitationWavelengthGroupsHeader, this.aReader)) :
                    new ExcitationFilter(fixedExcitationFilter);
        }

        private EmissionFilter ReadEmissionFilter(ReadArchiveHeader header)
        {
            // The fixed part sits deeper, under FilterSet, while the bands sit under BandSet in
            // the same EmissionFilter child.
            FixedFilter fixedEmissionFilter = this.ReadFixedFilter(header.SubGroup(LegacyFileFormatDescription.EmissionFilter, string.Empty,
                                                                                   LegacyFileFormatDescription.FilterSet, string.Empty));
            Band[] bands = this.ReadBands(header.SubGroup(LegacyFileFormatDescription.EmissionFilter, string.Empty,
                                                          LegacyFileFormatDescription.BandSet));

            return new EmissionFilter(fixedEmissionFilter, bands);
        }

        private FixedFilter ReadFixedFilter(ReadArchiveHeader header)
        {
            string model = Mango.Data.ReadArchiveUtils.GetData<String>(header.SubGroup(LegacyFileFormatDescription.FilterModel), this.aReader)[0];
            string serialNumber = Mango.Data.ReadArchiveUtils.GetData<String>(header.SubGroup(LegacyFileFormatDescription.SerialNumber), this.aReader)[0];
            string name = Mango.Data.ReadArchiveUtils.GetData<String>(header.SubGroup(LegacyFileFormatDescription.InstrumentName), this.aReader)[0];
            // Names are passed through FixFilterName before the filter is built, so a stored
            // replacement name is swapped back.
            name = FixFilterName(name);
            float[] rangesLowerBounds = Mango.Data.ReadArchiveUtils.GetData<float>(header.SubGroup(LegacyFileFormatDescription.RangesLowerBound), this.aReader);
            float[] rangesUpperBounds = Mango.Data.ReadArchiveUtils.GetData<float>(header.SubGroup(LegacyFileFormatDescription.RangesUpperBound), this.aReader);

            // Lower and upper bounds are paired by position, and Zip drops unmatched entries:
            // lower [400, 500] and upper [450] give one range, 400 to 450.
            return new FixedFilter(name, model, serialNumber, rangesLowerBounds.Zip(rangesUpperBounds, (x, y) => new Range<float>(x, y)).ToArray());
        }

        private string FixFilterName(string filterName)
        {
            // A name that NameHelpers.NamesMatch pairs with MonsterBalloonPurpleReplacementName is
            // returned as MonsterBalloonPurpleName; every other name is returned unchanged.
            if (NameHelpers.NamesMatch(filterName, LegacyFileFormatDescription.MonsterBalloonPurpleReplacementName))
            {
                return LegacyFileFormatDescription.MonsterBalloonPurpleName;
            }
            else
            {
                return filterName;
            }
        }

        private Band[] ReadBands(ReadArchiveHeader header)
        {
            ReadArchiveHeader bandData = null;
            List<Band> bands = new List<Band>();
            // One Band per child of the band set, in tree order.
            foreach (ReadArchiveHeader bandDataHeader in header.SubGroups)
            {
                bandData = bandDataHeader;

                string name = Mango.Data.ReadArchiveUtils.GetData<String>(bandData.SubGroup(LegacyFileFormatDescription.InstrumentName), this.aReader)[0];
                float wavelength = Mango.Data.ReadArchiveUtils.GetData<float>(bandData.SubGroup(LegacyFileFormatDescription.Wavelength), this.aReader)[0];
                int autoExposureType = Mango.Data.ReadArchiveUtils.GetData<Int32>(bandData.SubGroup(LegacyFileFormatDescription.AutoExposureType), this.aReader)[0];
                // Each band's light source is read from the unnamed child of its LightSource
                // group.
                WavelengthGroup wavelengthGroup = this.ReadWavelengthGroup(bandData.SubGroup(LegacyFileFormatDescription.LightSource, string.Empty));
                bool derived = Mango.Data.ReadArchiveUtils.GetData<Boolean>(bandData.SubGroup(LegacyFileFormatDescription.DerivedData), this.aReader)[0];
                bands.Add(new Band(wavelength, wavelengthGroup, (AutoExposeType)autoExposureType, name, derived));
            }

            return bands.ToArray();
        }

        private WavelengthGroup ReadWavelengthGroup(ReadArchiveHeader header)
        {
            // The integer stored under MonoWavelength is cast to the bandwidth enum.
            TunableFilterBandwidth bandwidth = (TunableFilterBandwidth)Mango.Data.ReadArchiveUtils.GetData<Int32>(header.SubGroup(LegacyFileFormatDescription.MonoWavelength), this.aReader)[0];
            float[] wavelengths = Mango.Data.ReadArchiveUtils.GetData<float>(header.SubGroup(LegacyFileFormatDescription.Wavelengths), this.aReader);

            return new WavelengthGroup(bandwidth, wavelengths);
        }

        private Array ReadArchiveImage(ArchiveHeader subimagesHeader, int[] imageSize)
        {
            // At least three sizes are needed and none may be negative; entries beyond the third
            // still count in the byte total below.
            if (imageSize == null || imageSize.Length < 3 || imageSize.Any(s => s < 0))
            {
                throw new InvalidDataException("Invalid image size in archive file [" + aBaseStream.Name + "]");
            }
            int bytesPerPixel = 0;
            Type elementType = null;
            int imageWidth = imageSize[0];
            int imageHeight = imageSize[1];
            int imageCount = imageSize[2];
            // The header's type id decides the element type; only byte, ushort and float are
            // supported, and any other type throws.
            switch (subimagesHeader.TypeId)
            {
                case ArchiveHeader.ArchiveTypes.Byte:
                    bytesPerPixel = sizeof(byte);
                    elementType = typeof(byte);
                    break;
                case ArchiveHeader.ArchiveTypes.UShort:
                    bytesPerPixel = sizeof(ushort);
                    elementType = typeof(ushort);
                    break;

                case ArchiveHeader.ArchiveTypes.Float:
                    bytesPerPixel = sizeof(float);
                    elementType = typeof(float);
                    break;

                default:
                    throw new NotSupportedException("Subimage type not supported in Mango 2.0 " + subimagesHeader.TypeId);
            }
            long totalImageBytesLong;
            try
            {
                // Multiplies every size with overflow checks. Example: 640 × 480 × 10 = 3,072,000
                // pixels, which as ushort is 6,144,000 bytes; an overflow is reported as invalid
                // data.
                long subimageTotalPixelCount = imageSize.Aggregate(1L, (x, y) => checked(x * y));
                totalImageBytesLong = checked(subimageTotalPixelCount * bytesPerPixel);
            }
            catch (OverflowException)
            {
                throw new InvalidDataException("Invalid image size in archive file [" + aBaseStream.Name + "]");
            }
            // The pixel data begins at the Subimages contents, so the check below compares the
            // total against the bytes left after that point.
            ReadArchiveUtils.SetPosition(this.aReader, subimagesHeader.ContentsPosition);
            long availableBytes = this.aBaseStream.Length - this.aBaseStream.Position;
            // Rejects totals too large for a single byte array or larger than what remains in the
            // file.
            if (totalImageBytesLong > int.MaxValue || totalImageBytesLong > availableBytes)
            {
                throw new InvalidDataException("Invalid image size in archive file [" + aBaseStream.Name + "]");
            }
            int totalImageBytes = (int)totalImageBytesLong;
            // Indexed [row, column, image], so in memory all values of one pixel are adjacent, and
            // the file bytes must already be in that order.
            Array image = Array.CreateInstance(elementType, imageHeight, imageWidth, imageCount);
            byte[] imageBytes = this.aReader.ReadBytes(totalImageBytes);
            // Guards a short read and a size list with more than three entries: [10, 10, 2, 3]
            // needs 600 pixels of bytes but the array holds only 200.
            if (imageBytes.Length != totalImageBytes || Buffer.ByteLength(image) < totalImageBytes)
            {
                throw new InvalidDataException("Invalid image size in archive file [" + aBaseStream.Name + "]");
            }
            // Copies raw bytes, so multi-byte pixels are taken in the machine's byte order.
            Buffer.BlockCopy(imageBytes, 0, image, 0, totalImageBytes);

            return image;
        }

        /// <summary>
        /// Key selector for the ToDictionary call in ReadReferenceCalibrationTable; the index is
        /// stored as a string.
        /// </summary>
        private string ReadReferenceCalibrationIndex(ReadArchiveHeader arg)
        {
            return Mango.Data.ReadArchiveUtils.GetData<String>(arg.SubGroup(LegacyFileFormatDescription.ReferenceCalibrationResponseIndex), this.aReader)[0];
        }

        /// <summary>
        /// Value selector for the same dictionary; the artifact comes from a stored integer, the
        /// date from parsed text and the response from a double.
        /// </summary>
        private ReferenceCalibrationTable.ArtifactResponse ReadReferenceCalibrationResponse(ReadArchiveHeader arg)
        {
            var calibrationResponse = new ReferenceCalibrationTable.ArtifactResponse();
            calibrationResponse.Artifact = (ReferenceCalibrationTable.ReferenceArtifactType)Mango.Data.ReadArchiveUtils.GetData<Int32>(arg.SubGroup(LegacyFileFormatDescription.ReferenceCalibrationArtifact), this.aReader)[0];
            // DateTime.Parse uses the current culture and throws if the stored text is not a date.
            calibrationResponse.Date = DateTime.Parse(Mango.Data.ReadArchiveUtils.GetData<String>(arg.SubGroup(LegacyFileFormatDescription.ReferenceCalibrationDate), this.aReader)[0]);
            calibrationResponse.Response = Mango.Data.ReadArchiveUtils.GetData<Double>(arg.SubGroup(LegacyFileFormatDescription.ReferenceCalibrationValue), this.aReader)[0];

            return calibrationResponse;
        }
    }
}
