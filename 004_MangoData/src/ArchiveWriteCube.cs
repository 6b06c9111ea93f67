/*
 * Serializes a cube's metadata, optional thumbnail and pixel buffer into one archive file, built
 * as a tree of WriteArchiveHeader groups. The constructor creates or truncates the target file.
 * WriteCube builds the whole tree in memory first. It then writes a leading integer, a
 * header-version entry and the tree, flushes, and seeks back to overwrite a 64-character
 * placeholder with a content hash computed from the written file. Each private builder returns one
 * subtree for a piece of cube info, and several return null when their source data is absent. The
 * BinaryWriter and its FileStream are the only state the builders and the writing steps share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    public partial class ArchiveWriteCube : IDisposable
    {
        /// <summary>
        /// Writes every byte of the archive. It owns fileStream because it is created with
        /// leaveOpen false, and WriteHash reaches the same stream through BaseStream to seek back.
        /// Dispose sets it to null, so any write after Dispose fails with a NullReferenceException.
        /// </summary>
        private BinaryWriter binary;
        private FileStream fileStream;

        /// <summary>
        /// Opens the target for writing when the object is built, so a path that cannot be opened
        /// fails here rather than in WriteCube. Any exception is rethrown as
        /// Cube.WriteDataException carrying only the original message.
        /// </summary>
        public ArchiveWriteCube(string path)
        {
            try
            {
                // Create truncates an existing file, so no bytes from an older, longer archive
                // remain after the new one.
                fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
            catch (Exception ex) { throw new Cube.WriteDataException(ex.Message); }

            if (fileStream != null)
            {
                // Encoding.Unicode (UTF-16 little endian) governs any string written through
                // BinaryWriter.Write(string). Because leaveOpen is false, closing this writer also
                // closes fileStream.
                binary = new BinaryWriter(fileStream, Encoding.Unicode, leaveOpen: false);
            }
        }

        /// <summary>
        /// The header tree is built before any byte is written. An unsupported element type in
        /// CubeBuffer or a missing dark offset in DarkOffset therefore throws while the freshly
        /// truncated file is still empty, not half written.
        /// </summary>
        public void WriteCube(Cube cube, Bitmap thumbnail)
        {
            // Get the cube archive header
            var header = CubeArchiveHeader(cube, thumbnail);
            WriteLegacyArchiveHeader();

            // Write the header version
            WriteHeaderVersion();
            // Write the whole archive header
            header.Write(binary);
            // The hash step below is handed only the file name and not this writer. Flushing first
            // pushes the buffered header bytes into the file so they are present when the hash is
            // computed.
            binary.Flush();

            var archive_file_name = fileStream.Name;
            // The hash group is looked up again after header.Write so that the positions it
            // recorded while being written can be used to find the placeholder.
            var hash_grp = header.SubGroup(Sections.CONTENT_HASH);
            WriteHash(hash_grp, archive_file_name);
        }

        /// <summary>
        /// Closing binary also closes fileStream because of leaveOpen false. Disposing fileStream
        /// again is allowed for streams. Nulling both fields makes a second Dispose call do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (binary != null)
            {
                binary.Close();
                binary.Dispose();
                binary = null;
            }

            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
            }
        }

        #region Write

        /// <summary>
        /// BinaryWriter.Write(int) stores the value as four little-endian bytes at the very start
        /// of the file, ahead of the header-version entry.
        /// </summary>
        private void WriteLegacyArchiveHeader()
        {
            binary.Write(1985);
        }

        private void WriteHeaderVersion()
        {
            var header = new WriteArchiveHeader(Sections.HEADER_VERSION, 0);
            header.Write(binary);
        }

        /// <summary>
        /// The unnamed root holds three children in a fixed order: the hash placeholder, the
        /// thumbnail (null when none is given) and the cube group. The hash placeholder comes
        /// first, so its bytes are written before the large cube data.
        /// </summary>
        private WriteArchiveHeader CubeArchiveHeader(ICube cube, Bitmap thumbnail)
        {
            var header = new WriteArchiveHeader(string.Empty);
            // content hash (64 byte place holder)
            header.AddSubGroup(ContentHash());
            // thumbnail
            header.AddSubGroup(Thumbnail(cube.Info, thumbnail));
            // cube
            header.AddSubGroup(CubeHeader(cube));
            return header;
        }

        /// <summary>
        /// All metadata entries live in one unnamed group nested under a CUBE_INFO group, and
        /// CubeBuffer is added last so the pixel data follows the metadata. SampleLocation,
        /// ParentSlideBarCodeText, MicronsPerPixel, ArtifactThresholds and the three wedge builders
        /// can return null, and that null is passed straight to AddSubGroup.
        /// </summary>
        private WriteArchiveHeader CubeHeader(ICube cube)
        {
            WriteArchiveHeader cube_header;

            var cube_info = cube.Info;
            // cube_info group
            var cube_info_group = new WriteArchiveHeader(Sections.CUBE_INFO);
            var cube_header_group = new WriteArchiveHeader(string.Empty);

            cube_info_group.AddSubGroup(cube_header_group);

            cube_header_group.AddSubGroup(Version(cube_info));
            cube_header_group.AddSubGroup(ElementType(cube_info));
            cube_header_group.AddSubGroup(Interleaved(cube_info));
            cube_header_group.AddSubGroup(CubeSize(cube_info));
            cube_header_group.AddSubGroup(Name(cube_info));
            cube_header_group.AddSubGroup(SourceFileName(cube_info));
            cube_header_group.AddSubGroup(SlideBarCodeText(cube_info));
            cube_header_group.AddSubGroup(AcquiredTime(cube_info));
            cube_header_group.AddSubGroup(SourceFilePath(cube_info));
            cube_header_group.AddSubGroup(WedgeTimeSetting(cube_info));
            cube_header_group.AddSubGroup(ImagingMode(cube_info));
            cube_header_group.AddSubGroup(ParentSlideBarCodeText(cube_info));
            cube_header_group.AddSubGroup(NativePixUnit(cube_info));
            cube_header_group.AddSubGroup(AcquisitionType(cube_info));
            cube_header_group.AddSubGroup(TunableFilterType(cube_info));
            cube_header_group.AddSubGroup(LightSource(cube_info));
            cube_header_group.AddSubGroup(CameraSensorType(cube_info));
            cube_header_group.AddSubGroup(InstrumentType(cube_info));
            cube_header_group.AddSubGroup(ImageID(cube_info));
            cube_header_group.AddSubGroup(SampleLocation(cube_info));
            cube_header_group.AddSubGroup(ArtifactThresholds(cube_info));
            cube_header_group.AddSubGroup(ArtifactThresholdsQC(cube_info));
            cube_header_group.AddSubGroup(WedgeCorrection(cube_info));
            cube_header_group.AddSubGroup(WedgeDurations(cube_info));
            cube_header_group.AddSubGroup(WedgeBandwidths(cube_info));
            cube_header_group.AddSubGroup(ComponentPlanes(cube_info));
            cube_header_group.AddSubGroup(AcquisitionProtocol(cube_info));
            cube_header_group.AddSubGroup(MicronsPerPixel(cube_info));
            cube_header_group.AddSubGroup(MicroscropeObjectiveInfo(cube_info));
            cube_header_group.AddSubGroup(SpectralSegments(cube_info));
            cube_header_group.AddSubGroup(CubeBuffer(cube));

            cube_header = cube_info_group;
            return cube_header;
        }

        #region Thumbnail

        /// <summary>
        /// Returns null for a missing bitmap, so the root group receives a null child in place of a
        /// thumbnail entry.
        /// </summary>
        private WriteArchiveHeader Thumbnail(ICubeInfo info, Bitmap thumbnail)
        {
            if (thumbnail == null)
            {
                return null;
            }

            // Dimensions are height first, then width, then 4 bytes per pixel, the reverse of
            // CubeSize's width-first order. For example, a bitmap 100 pixels wide and 80 high
            // declares {80, 100, 4}, that is 32000 bytes, which GetThumbnailBuffer's result is
            // expected to match.
            var size = new int[] { thumbnail.Size.Height, thumbnail.Size.Width, 4 };
            var header = new WriteArchiveHeader(Sections.THUMBNAIL, ArchiveHeader.ArchiveTypes.Byte, size);
            header.SetData(GetThumbnailBuffer(thumbnail));

            return header;
        }

        /// <summary>
        /// It must run only after the tree has been written and flushed, because it uses
        /// ContentsPosition and EndPosition recorded on the hash group. It passes the file name,
        /// the byte count between those two positions, the start offset and a 4096 value to
        /// HashUtil.ComputeHash. It then seeks the shared stream back to the start of the
        /// placeholder and writes the resulting string over it in place.
        /// </summary>
        private void WriteHash(WriteArchiveHeader hash_grp, string archive_file_name)
        {
            var estart = hash_grp.ContentsPosition;
            var elength = (int)(hash_grp.EndPosition - estart);
            var hostr = HashUtil.ComputeHash(archive_file_name, elength, estart, 4096);
            // Seeking moves the writer back from the end of the file. The string written next
            // replaces the placeholder's bytes rather than being appended. If its encoded size
            // differed from the placeholder's, the bytes after it would no longer line up.
            binary.BaseStream.Seek(hash_grp.ContentsPosition, SeekOrigin.Begin);
            hash_grp.WriteString(hostr, binary, true);
        }

        /// <summary>
        /// Sixty-four '0' characters reserve the space in the content-hash entry that WriteHash
        /// later overwrites, so the tree can be written once before the hash is known.
        /// </summary>
        private WriteArchiveHeader ContentHash()
        {
            var buf = new StringBuilder();
            for (int ii = 0; ii < 64; ++ii)
            {
                buf.Append('0');
            }
            return new WriteArchiveHeader(Sections.CONTENT_HASH, buf.ToString());
        }

        #endregion

        // Cube Info

        private WriteArchiveHeader Version(ICubeInfo info)
        {
            // A fixed value written for every cube, independent of the info passed in.
            return new WriteArchiveHeader(Sections.VERSION, 65536);
        }

        private WriteArchiveHeader ElementType(ICubeInfo info)
        {
            // Stores the TypeCode of the element type, for example TypeCode.Single for a float
            // cube. This is the same code CubeBuffer switches on to pick the buffer type.
            return new WriteArchiveHeader(Sections.ELEMENT_TYPE, Type.GetTypeCode(info.ElementType));
        }

        private WriteArchiveHeader Interleaved(ICubeInfo info)
        {
            // Always true, whatever the cube reports.
            return new WriteArchiveHeader(Sections.INTERLEAVED, true);
        }

        private WriteArchiveHeader CubeSize(ICubeInfo info)
        {
            // Width, height and channel count are narrowed to Int32 in that order, the same order
            // CubeBuffer uses for the buffer dimensions.
            var size = new Int32[] { (Int32)info.Width, (Int32)info.Height, (Int32)info.NumChannels };
            return new WriteArchiveHeader(Sections.CUBE_SIZE, size);
        }

        private WriteArchiveHeader Name(ICubeInfo info)
        {
            // A null name is written as an empty string, so this entry always carries a string.
            var name = String.IsNullOrEmpty(info.Name) ? String.Empty : info.Name;
            return new WriteArchiveHeader(Sections.NAME, name);
        }

        private WriteArchiveHeader SourceFileName(ICubeInfo info)
        {
            // Only the bare file name is kept: a path ending in slide_01.im3 gives slide_01. A
            // null Filename gives null, because Path.GetFileNameWithoutExtension returns null for
            // null.
            return new WriteArchiveHeader(Sections.SOURCE_FILE_NAME, Path.GetFileNameWithoutExtension(info.Filename));
        }

        private WriteArchiveHeader AcquiredTime(ICubeInfo info)
        {
            // The Class type with null dimensions lets the AcquiredTime object itself be handed to
            // SetData rather than a primitive array.
            var header = new WriteArchiveHeader(Sections.ACQUIRED_TIME, ArchiveHeader.ArchiveTypes.Class, (IEnumerable<int>)null);
            header.SetData(info.AcquiredTime);

            return header;
        }

        private WriteArchiveHeader SourceFilePath(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.SOURCE_FILE_PATH, info.Filename);
        }

        private WriteArchiveHeader WedgeTimeSetting(ICubeInfo info)
        {
            // Written as an empty string for every cube; the info argument is not read.
            return new WriteArchiveHeader(Sections.WEDGE_TIME_SETTING, string.Empty);
        }

        private WriteArchiveHeader ImagingMode(ICubeInfo info)
        {
            var header = new WriteArchiveHeader(Sections.IMAGING_MODE);
            // The indicator is 1 only when the mode equals the enum's default value. The written
            // levels are then {1, 1} for the default mode and {0, 1} for any other mode.
            var define_ind = info.ImagingMode == default(EImagingMode) ? 1 : 0;
            // Each name is paired with its level, then the pairs are split into two parallel
            // arrays. Element i of the name array and element i of the level array therefore
            // always belong together.
            Pair<string, int>[] tuple_items = new Pair<string, int>[]
            {
                new Pair<string, int>(Constants.IMAGE_MODE_NAME, define_ind),
                new Pair<string, int>(Constants.IMAGE_MODE_LEVEL, 1),
            };
            var item_name = tuple_items.Select(p => p.First).ToArray();
            var item_level = tuple_items.Select(p => p.Second).ToArray();
            header.AddSubGroup(new WriteArchiveHeader(Sections.IMAGING_MODE_NAME, item_name));
            header.AddSubGroup(new WriteArchiveHeader(Sections.IMAGING_MODE_LEVEL, item_level));
            return header;
        }

        private WriteArchiveHeader AcquisitionType(ICubeInfo info)
        {
            // Always 0; the info argument is not read.
            return new WriteArchiveHeader(Sections.ACQUISITION_TYPE, 0);
        }

        private WriteArchiveHeader SlideBarCodeText(ICubeInfo info)
        {
            // Always an empty string, unlike the parent bar code below, which comes from the info.
            return new WriteArchiveHeader(Sections.SLIDE_BAR_CODE_TEXT, string.Empty);
        }

        private WriteArchiveHeader ParentSlideBarCodeText(ICubeInfo info)
        {
            // A null or empty parent bar code yields no entry at all, not an empty string.
            if (string.IsNullOrEmpty(info.ParentSlideBarCodeText))
            {
                return null;
            }

            return new WriteArchiveHeader(Sections.PARENT_SLIDE_BAR_CODE_TEXT, info.ParentSlideBarCodeText);
        }

        private WriteArchiveHeader NativePixUnit(ICubeInfo info)
        {
            // The enum is stored as its Int32 value. The four instrument-configuration builders
            // that follow do the same with their enums.
            return new WriteArchiveHeader(Sections.NATIVE_PIX_UNIT, (Int32)info.NativePixelUnits);
        }

        private WriteArchiveHeader LightSource(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.LAMP_TYPE, (Int32)info.InstrumentConfiguration.LampType);
        }

        private WriteArchiveHeader CameraSensorType(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.CAMERA_SENSOR_TYPE, (Int32)info.InstrumentConfiguration.CameraSensorType);
        }

        private WriteArchiveHeader TunableFilterType(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.TUNABLE_FILTER_TYPE, (Int32)info.InstrumentConfiguration.TunableFilterType);
        }

        private WriteArchiveHeader InstrumentType(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.INSTRUMENT_TYPE, (Int32)info.InstrumentConfiguration.InstrumentType);
        }

        private WriteArchiveHeader ImageID(ICubeInfo info)
        {
            return new WriteArchiveHeader(Sections.IMAGE_ID, info.ImageID);
        }

        private WriteArchiveHeader SampleLocation(ICubeInfo info)
        {
            // SampleLocation is nullable. Without a value this entry is null; with one, X, Y and Z
            // become a three-element double array in that order.
            if (info.SampleLocation == null)
            {
                return null;
            }

            var pt = info.SampleLocation.Value;
            double[] val_ary = new double[] { pt.X, pt.Y, pt.Z};
            return new WriteArchiveHeader(Sections.SAMPLE_LOCATION, val_ary);
        }

        /// <summary>
        /// The objective's name, rounded nominal magnification, actual magnification and GUID sit
        /// in an unnamed group under MICROSCOPE_OBJECTIVE_INFO. The GUID is stored under the
        /// SERIAL_NUMBER section.
        /// </summary>
        private WriteArchiveHeader MicroscropeObjectiveInfo(ICubeInfo info)
        {
            var objective_info_group = new WriteArchiveHeader(Sections.MICROSCOPE_OBJECTIVE_INFO);
            var info_group = new WriteArchiveHeader(string.Empty);

            objective_info_group.AddSubGroup(info_group);

            var objective = info.InstrumentConfiguration.Objective;
            var name = new WriteArchiveHeader(Sections.NAME, objective.Name);
            info_group.AddSubGroup(name);
            // Math.Round uses banker's rounding, so 19.6 becomes 20 but 10.5 becomes 10. The
            // rounded integer is then formatted with NOMNAL_MAG_FORMAT into a string entry.
            int nom_mag = (int)Math.Round(objective.NominalMag);
            var nom_mag_str = new WriteArchiveHeader(Sections.NOMINAL_MAGNIFICATION_STRING, string.Format(Constants.NOMNAL_MAG_FORMAT, nom_mag));
            info_group.AddSubGroup(nom_mag_str);
            var act_mag = new WriteArchiveHeader(Sections.ACTUAL_MAGNIFICATION, objective.ActualMag);
            info_group.AddSubGroup(act_mag);
            var serial = new WriteArchiveHeader(Sections.SERIAL_NUMBER, objective.GUID);
            info_group.AddSubGroup(serial);

            return objective_info_group;
        }

        /// <summary>
        /// Builds CAMERA_SETTINGS, then an unnamed scene, then CAMERAS, then an unnamed value, then
        /// a second CAMERAS group holding name/value setting pairs, and puts GLOBAL_CAMERA_SETTINGS
        /// beside CAMERAS in the scene. The exposure in milliseconds is added only when
        /// acquired_exposure has a value, which AcquisitionSettings passes only for a real plane.
        /// </summary>
        private WriteArchiveHeader CameraSettings(CameraSettings cs, int? acquired_exposure)
        {
            var settings_group = new WriteArchiveHeader(Sections.CAMERA_SETTINGS);
            var scene = new WriteArchiveHeader(string.Empty);
            settings_group.AddSubGroup(scene);

            var cameras = new WriteArchiveHeader(Sections.CAMERAS);
            scene.AddSubGroup(cameras);
            var value = new WriteArchiveHeader(string.Empty);
            cameras.AddSubGroup(value);
            var camera =  new WriteArchiveHeader(Sections.CAMERAS);
            value.AddSubGroup(camera);

            camera.AddSubGroup(CameraSettingInt(Sections.BITS, cs.Bits));
            camera.AddSubGroup(CameraSettingInt(Sections.GAIN, cs.Gain));
            camera.AddSubGroup(CameraSettingInt(Sections.OFFSET, cs.Offset));
            // Speed is cast to int so it fits CameraSettingInt's int parameter.
            camera.AddSubGroup(CameraSettingInt(Sections.SPEED, (int)cs.Speed));
            if (acquired_exposure != null)
            {
                camera.AddSubGroup(CameraSettingInt(Sections.ACQUIRED_EXPOSURE_SECONDS, acquired_exposure.Value));
            }

            var cs_global = new WriteArchiveHeader(Sections.GLOBAL_CAMERA_SETTINGS);
            scene.AddSubGroup(cs_global);
            var global = new WriteArchiveHeader(string.Empty);
            cs_global.AddSubGroup(global);

            // The single Binning value is written to both BINNING_X and BINNING_Y, so the two are
            // always equal.
            var binh = new WriteArchiveHeader(Sections.BINNING_X, cs.Binning);
            global.AddSubGroup(binh);
            var binv = new WriteArchiveHeader(Sections.BINNING_Y, cs.Binning);
            global.AddSubGroup(binv);

            return settings_group;
        }

        /// <summary>
        /// Wraps one setting as an unnamed group holding a NAME entry and a CONFIG_SETTING_VALUE
        /// entry, the shape every camera setting in CameraSettings takes.
        /// </summary>
        private WriteArchiveHeader CameraSettingInt(string name, int value)
        {
            var setting = new WriteArchiveHeader(string.Empty);
            var setting_name = new WriteArchiveHeader(Sections.NAME, name);
            setting.AddSubGroup(setting_name);
            var setting_value = new WriteArchiveHeader(Sections.CONFIG_SETTING_VALUE, value);
            setting.AddSubGroup(setting_value);
            return setting;
        }

        private WriteArchiveHeader MicronsPerPixel(ICubeInfo info)
        {
            var ppix = info.InstrumentConfiguration.MicronsPerPixel;
            if (ppix == null) { return null; }
            // A missing value yields no entry. Otherwise the value is divided by 1000 into a
            // float, so 500 is stored as 0.5.
            return new WriteArchiveHeader(Sections.CUBE_INFO_PPIX, ppix.Value / 1000.0f);
        }

        /// <summary>
        /// Collects the reference-calibration entries for the excitation filter pairs actually used
        /// by this cube's spectral segments.
        /// </summary>
        private WriteArchiveHeader ArtifactThresholds(ICubeInfo info)
        {
            if (info.InstrumentConfiguration.ReferenceCalibrationTable == null) { return null; }

            var ref_cal_tab = info.InstrumentConfiguration.ReferenceCalibrationTable;
            var ref_cal_tab_used = new Dictionary<string, ReferenceCalibrationTable.ArtifactResponse>();
            foreach (var specSeg in info.SpectralSegments)
            {
                var excited = specSeg.ExcitedFilterPair.IDString;
                // Not all of the cubes defines the ref cal entries
                if (ref_cal_tab.HasFilterEntry(excited))
                {
                    // Indexing by key means segments that share a filter-pair ID produce one
                    // entry, not duplicates.
                    ref_cal_tab_used[excited] = ref_cal_tab[excited];
                }
            }

            // The following data will be added only if it has some data in it.
            if (ref_cal_tab_used.Any())
            {
                // Each used filter pair becomes an unnamed group holding its excitation ID,
                // threshold response, calibration date and artifact type. The date is formatted
                // with DATE_TIME_ISO and the artifact enum is cast to int.
                var group = new WriteArchiveHeader(Sections.ARTIFACT_THRESHOLDS);
                foreach (var kv in ref_cal_tab_used)
                {
                    var ef_artifacts = new WriteArchiveHeader(string.Empty);
                    group.AddSubGroup(ef_artifacts);
                    var exc_band = new WriteArchiveHeader(Sections.EXCITATION_BAND, kv.Key);
                    ef_artifacts.AddSubGroup(exc_band);
                    var threshold = new WriteArchiveHeader(Sections.THRESHOLD_VALUES, kv.Value.Response);
                    ef_artifacts.AddSubGroup(threshold);
                    var acquired_date = new WriteArchiveHeader(Sections.ACQUIRED_DATE, kv.Value.Date.ToString(Constants.DATE_TIME_ISO));
                    ef_artifacts.AddSubGroup(acquired_date);
                    var distiller_type = new WriteArchiveHeader(Sections.DISTILLER_TYPE, (int)kv.Value.Artifact);
                    ef_artifacts.AddSubGroup(distiller_type);
                }

                return group;
            }

            // Reached when no table exists or none of the segments' filter pairs has an entry, so
            // the cube group gets a null child.
            return null;
        }

        /// <summary>
        /// The result is always the same: the info argument is not read, and both child entries are
        /// empty arrays under the IMAGING_MODE_NAME and IMAGING_MODE_LEVEL section names.
        /// </summary>
        private WriteArchiveHeader ArtifactThresholdsQC(ICubeInfo info)
        {
            // If thresholds_QC is empty and filter_QC is empty then write out a
            // minimal meta data section.
            //
            var group = new WriteArchiveHeader(Sections.ARTIFACT_THRESHOLDS_QC);
            // set thresholds_QC empty.
            var thresholds_qc = new WriteArchiveHeader(Sections.IMAGING_MODE_NAME, new string[] { });
            group.AddSubGroup(thresholds_qc);
            var filter_qc = new WriteArchiveHeader(Sections.IMAGING_MODE_LEVEL, new int[] { });
            group.AddSubGroup(filter_qc);
            return group;
        }

        private WriteArchiveHeader WedgeCorrection(ICubeInfo info)
        {
            // A null or empty correction collection yields no entry. WedgeBandwidths and
            // WedgeDurations apply the same test, so the three wedge entries are present or absent
            // together.
            if (info.WedgeCorrection == null || !info.WedgeCorrection.Any())
            {
                return null;
            }

            // WedgeCorrection is enumerated separately here and in the two methods below. Element
            // i of the bands, band widths and durations arrays comes from the same correction
            // entry, as long as the collection enumerates in the same order each time.
            var bands = info.WedgeCorrection.Select(p => p.Key).ToArray();
            return new WriteArchiveHeader(Sections.WEDGE_BANDS, bands);
        }

        private WriteArchiveHeader WedgeBandwidths(ICubeInfo info)
        {
            if (info.WedgeCorrection == null || !info.WedgeCorrection.Any())
            {
                return null;
            }

            // Each correction value's Height is widened to double and written as that band's
            // width.
            var bandwidths = info.WedgeCorrection.Select(p => (Double)p.Value.Height).ToArray();
            return new WriteArchiveHeader(Sections.WEDGE_BAND_WIDTHS, bandwidths);
        }

        private WriteArchiveHeader WedgeDurations(ICubeInfo info)
        {
            if (info.WedgeCorrection == null || !info.WedgeCorrection.Any())
            {
                return null;
            }

            // Each correction value's Width is written under EXPOSURE_SECONDS, despite the local
            // variable's name.
            var bandwidths = info.WedgeCorrection.Select(p => p.Value.Width).ToArray();
            return new WriteArchiveHeader(Sections.EXPOSURE_SECONDS, bandwidths);
        }

        private WriteArchiveHeader CubeBuffer(ICube cube)
        {
            ICubeInfo cubeInfo = cube.Info;
            // The dimension order is width, height, channels, matching CubeSize.
            int[] size = new int[3] { (int)cubeInfo.Width, (int)cubeInfo.Height, (int)cubeInfo.NumChannels };
            ArchiveHeader.ArchiveTypes data_type;
            var type_code = Type.GetTypeCode(cubeInfo.ElementType);
            // Only three element types map to an archive type. A cube of double or int, for
            // example, throws InvalidOperationException while the header is being built, before
            // anything follows the truncated file's start.
            switch (type_code)
            {
                case TypeCode.Byte:
                    data_type = ArchiveHeader.ArchiveTypes.Byte;
                    break;
                case TypeCode.UInt16:
                    data_type = ArchiveHeader.ArchiveTypes.UShort;
                    break;
                case TypeCode.Single:
                    data_type = ArchiveHeader.ArchiveTypes.Float;
                    break;
                default:
                    throw new InvalidOperationException(string.Format(Constants.UNSUPPORTED_ELEMENT_TYPE_FORMAT, type_code));
            }
            var header = new WriteArchiveHeader(Sections.CUBE_BUFFER, data_type, size);
            // The cube's data object is handed over as is; the dimensions and type above describe
            // how it is laid out.
            header.SetData(cube.Data);
            return header;
        }

        // Acquisition protocol

        private WriteArchiveHeader AcquisitionProtocol(ICubeInfo info)
        {
            var protocol_group = new WriteArchiveHeader(Sections.PROTOCOL);
            var protocol = new WriteArchiveHeader(string.Empty);
            protocol_group.AddSubGroup(protocol);

            protocol.AddSubGroup(new WriteArchiveHeader(Sections.PROTOCOL_VERSION, 2u));
            protocol.AddSubGroup(new WriteArchiveHeader(Sections.ENABLED, true));
            protocol.AddSubGroup(new WriteArchiveHeader(Sections.DESCRIPTION, string.Empty));
            protocol.AddSubGroup(SpectralRange());
            protocol.AddSubGroup(new WriteArchiveHeader(Sections.MAX_DURATION, 100000));
            protocol.AddSubGroup(new WriteArchiveHeader(Sections.EXPOSURES));
            // The null segment makes has_plane false even though the index is 0, so this
            // protocol-level block carries no exposure, band names or plane exposure.
            protocol.AddSubGroup(AcquisitionSettings(null, 0, info.CameraSettings));
            protocol.AddSubGroup(ImagingModeSettings(info));
            protocol.AddSubGroup(new WriteArchiveHeader(Sections.ACQUISITION_MODE, (int)info.ImagingMode));
            protocol.AddSubGroup(CameraState(info));

            return protocol_group;
        }

        /// <summary>
        /// The wavelength range of 440 to 700 in steps of 20 and the empty band and filter names
        /// are constants. The same block is written for the protocol and for every segment
        /// protocol.
        /// </summary>
        private WriteArchiveHeader SpectralRange()
        {
            var range_group = new WriteArchiveHeader(Sections.SPECTRAL_RANGE);
            var range = new WriteArchiveHeader(string.Empty);
            range_group.AddSubGroup(range);

            range.AddSubGroup(new WriteArchiveHeader(Sections.WAVELENGTH_START, 440f));
            range.AddSubGroup(new WriteArchiveHeader(Sections.WAVELENGTH_END, 700f));
            range.AddSubGroup(new WriteArchiveHeader(Sections.WAVELENGTH_STEP, 20f));
            range.AddSubGroup(new WriteArchiveHeader(Sections.EXCITED_BAND, string.Empty));
            range.AddSubGroup(new WriteArchiveHeader(Sections.BAND_NAME, string.Empty));
            range.AddSubGroup(new WriteArchiveHeader(Sections.FILTER_NAME, string.Empty));

            return range_group;
        }

        /// <summary>
        /// The null segment and index -1 always give the plane-less form of the settings block.
        /// </summary>
        private WriteArchiveHeader AcquisitionSettings(ICubeInfo info)
        {
            return AcquisitionSettings(null, -1, info.CameraSettings);
        }

        private WriteArchiveHeader CameraState(ICubeInfo info)
        {
            // Bits and gain come from the camera settings. Bit shift, gain mode and temperature
            // are written as zeros.
            var state_group = new WriteArchiveHeader(Sections.CAMERA_STATE);
            var state = new WriteArchiveHeader(string.Empty);
            state_group.AddSubGroup(state);

            state.AddSubGroup(new WriteArchiveHeader(Sections.BITS, info.CameraSettings.Bits));
            state.AddSubGroup(new WriteArchiveHeader(Sections.BIT_SHIFT, 0));
            state.AddSubGroup(new WriteArchiveHeader(Sections.CAMERA_GAIN, info.CameraSettings.Gain));
            state.AddSubGroup(new WriteArchiveHeader(Sections.GAIN_MODE, 0));
            state.AddSubGroup(new WriteArchiveHeader(Sections.DARK_OFFSET, DarkOffset(info)));
            state.AddSubGroup(new WriteArchiveHeader(Sections.TEMPERATURE, 0f));

            return state_group;
        }

        /// <summary>
        /// Optical-density data always gets 0. Otherwise the offset is taken from the
        /// DarkMeanSubtract scaling entry if present, else from NormalizedCounts, and is negated:
        /// an offset of 100 is stored as -100. When both entries exist, DarkMeanSubtract wins. With
        /// neither, it throws, and since this runs while the tree is being built, WriteCube writes
        /// nothing.
        /// </summary>
        private float DarkOffset(ICubeInfo info)
        {
            if (info.NativePixelUnits == EPixelUnitType.pu_OpticalDensity)
            {
                return 0f;
            }

            if (info.ScalingInfoTable.ContainsKey(EPixelUnitType.pu_DarkMeanSubtract))
            {
                return (float)-info.ScalingInfoTable[EPixelUnitType.pu_DarkMeanSubtract].Offset;
            }

            if (info.ScalingInfoTable.ContainsKey(EPixelUnitType.pu_NormalizedCounts))
            {
                return (float)-info.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts].Offset;
            }

            throw new InvalidDataException(Constants.MISSING_DARK_OFFSET);
        }

        private WriteArchiveHeader ImagingModeSettings(ICubeInfo info)
        {
            var group = new WriteArchiveHeader(Sections.MODE_SETTINGS);
            // A one-element int array holds the imaging mode. The same mode value is repeated as
            // MODE_ID inside the level group below.
            var mode_names = new WriteArchiveHeader(Sections.IMAGING_MODE_NAME, new int[] { (int)info.ImagingMode });
            group.AddSubGroup(mode_names);
            var mode_levels = new WriteArchiveHeader(Sections.IMAGING_MODE_LEVEL);
            group.AddSubGroup(mode_levels);
            var level = new WriteArchiveHeader(string.Empty);
            mode_levels.AddSubGroup(level);

            level.AddSubGroup(SegmentProtocols(info));
            level.AddSubGroup(new WriteArchiveHeader(Sections.IS_CUSTOM, false));
            level.AddSubGroup(new WriteArchiveHeader(Sections.MODE_ID, (int)info.ImagingMode));

            return group;
        }

        /// <summary>
        /// Each spectral segment gets one unnamed protocol group, with the fixed spectral range, a
        /// MAX_DURATION of 0, its per-wavelength exposures and a plane-less settings block.
        /// </summary>
        private WriteArchiveHeader SegmentProtocols(ICubeInfo info)
        {
            var group = new WriteArchiveHeader(Sections.SEGMENTS);
            foreach (var segment in info.SpectralSegments)
            {
                var segment_group = new WriteArchiveHeader(string.Empty);
                group.AddSubGroup(segment_group);
                segment_group.AddSubGroup(new WriteArchiveHeader(Sections.ENABLED, true));
                segment_group.AddSubGroup(new WriteArchiveHeader(Sections.DESCRIPTION, string.Empty));
                segment_group.AddSubGroup(SpectralRange());
                segment_group.AddSubGroup(new WriteArchiveHeader(Sections.MAX_DURATION, 0));
                segment_group.AddSubGroup(SegmentExposures(segment));
                segment_group.AddSubGroup(AcquisitionSettings(info));
            }
            return group;
        }

        /// <summary>
        /// Writes one group per wavelength. Exposure is indexed by the wavelength position, so it
        /// must have at least as many elements as Wavelengths or an IndexOutOfRangeException is
        /// thrown.
        /// </summary>
        private WriteArchiveHeader SegmentExposures(SpectralSegmentBasis segment)
        {
            var group = new WriteArchiveHeader(Sections.EXPOSURES);
            for (int ii = 0; ii < segment.Wavelengths.Length; ++ii)
            {
                var exposure_group = new WriteArchiveHeader(string.Empty);
                group.AddSubGroup(exposure_group);
                // Seconds are converted to milliseconds and rounded to nearest.
                // AcquisitionSettings truncates the same value instead, so 0.0996 s gives 100 here
                // but 99 in the plane settings.
                int exposure_ms = (int)Math.Round(1000.0 * segment.Exposure[ii]);
                var exposure = new WriteArchiveHeader(Sections.EXPOSURE_MS, exposure_ms);
                var wavelength = new WriteArchiveHeader(Sections.WAVELENGTH, segment.Wavelengths[ii]);
                exposure_group.AddSubGroup(exposure);
                exposure_group.AddSubGroup(wavelength);
            }
            return group;
        }

        // Component planes

        private WriteArchiveHeader ComponentPlanes(ICubeInfo info)
        {
            var group = new WriteArchiveHeader(Sections.PLANES);
            foreach (var segment in info.SpectralSegments)
            {
                for (int ii = 0; ii < segment.Wavelengths.Length; ++ii)
                {
                    group.AddSubGroup(Plane(segment, ii, info.CameraSettings));
                }
            }
            return group;
        }

        private WriteArchiveHeader Plane(SpectralSegmentBasis segment, int index, CameraSettings cs)
        {
            var plane = new WriteArchiveHeader(string.Empty);
            // Every plane of a segment gets that segment's PublicName, so plane names repeat
            // within a segment.
            plane.AddSubGroup(new WriteArchiveHeader(Sections.NAME, segment.PublicName));
            plane.AddSubGroup(PlaneInfo(segment, index));
            plane.AddSubGroup(PlaneColor(segment));
            plane.AddSubGroup(new WriteArchiveHeader(Sections.VISIBLE, true));
            plane.AddSubGroup(AcquisitionSettings(segment, index, cs));
            return plane;
        }

        private WriteArchiveHeader PlaneInfo(SpectralSegmentBasis segment, int index)
        {
            var info_group = new WriteArchiveHeader(Sections.PLANE_INFO);
            var plane_info = new WriteArchiveHeader(string.Empty);
            info_group.AddSubGroup(plane_info);

            // The plane's one wavelength is stored as a one-element float array. The matching
            // bandwidth array is new float[1], so it always holds 0.
            var wavelengths = new WriteArchiveHeader(Sections.WAVELENGTHS, ArchiveHeader.ArchiveTypes.Float, new int[] { 1 });
            wavelengths.SetData(new float[] { segment.Wavelengths[index] });
            plane_info.AddSubGroup(wavelengths);
            var bandwidths = new WriteArchiveHeader(Sections.PLANE_BANDWIDTHS, ArchiveHeader.ArchiveTypes.Float, new int[] { 1 });
            bandwidths.SetData(new float[1]);
            plane_info.AddSubGroup(bandwidths);
            plane_info.AddSubGroup(new WriteArchiveHeader(Sections.PLANE_COUNT, 1));
            plane_info.AddSubGroup(new WriteArchiveHeader(Sections.PLANE_METADATA));

            var imaging_mode = new WriteArchiveHeader(Sections.IMAGING_MODE);
            plane_info.AddSubGroup(imaging_mode);
            // A dimension array of new int[1] declares a single dimension of length 0, giving
            // empty string and int arrays for the plane's imaging mode.
            imaging_mode.AddSubGroup(new WriteArchiveHeader(Sections.IMAGING_MODE_NAME, ArchiveHeader.ArchiveTypes.String, new int[1]));
            imaging_mode.AddSubGroup(new WriteArchiveHeader(Sections.IMAGING_MODE_LEVEL, ArchiveHeader.ArchiveTypes.Int, new int[1]));

            // A fixed unit value written for every plane, independent of the cube's own
            // NativePixelUnits.
            plane_info.AddSubGroup(new WriteArchiveHeader(Sections.NATIVE_PIX_UNIT, 5));
            return info_group;
        }

        /// <summary>
        /// The segment argument is not read; every plane gets 255 for red, green and blue.
        /// </summary>
        private WriteArchiveHeader PlaneColor(SpectralSegmentBasis segment)
        {
            var color = new WriteArchiveHeader(Sections.COLOR);
            var red = new WriteArchiveHeader(Sections.RED, (byte)255);
            var green = new WriteArchiveHeader(Sections.GREEN, (byte)255);
            var blue = new WriteArchiveHeader(Sections.BLUE, (byte)255);
            color.AddSubGroup(red);
            color.AddSubGroup(green);
            color.AddSubGroup(blue);
            return color;
        }

        private WriteArchiveHeader AcquisitionSettings(SpectralSegmentBasis segment, int index, CameraSettings cs)
        {
            var settings_group = new WriteArchiveHeader(Sections.ACQUISITION_SETTINGS);
            var settings = new WriteArchiveHeader(string.Empty);
            settings_group.AddSubGroup(settings);

            // A plane exists only for a non-null segment and an index inside Wavelengths. Callers
            // pass null with 0 or -1 to get the plane-less form, in which band names are empty and
            // no exposure, plane exposure or bandwidth is written.
            bool has_plane = segment != null && index >= 0 && index < segment.Wavelengths.Length;

            var excited_band = new WriteArchiveHeader(Sections.EXCITED_BAND, has_plane ? segment.ExcitedFilterPair.ExcitedBand : string.Empty);
            settings.AddSubGroup(excited_band);
            var band_name = new WriteArchiveHeader(Sections.BAND_NAME, has_plane ? segment.TuningInfo.Band.Name : string.Empty);
            settings.AddSubGroup(band_name);

            // The exposure is truncated, not rounded, to milliseconds: 0.0996 s gives 99. The null
            // case tells CameraSettings to omit its exposure setting.
            int? exposure = has_plane ? (int)(segment.Exposure[index] * 1000.0) : (int?)null;
            settings.AddSubGroup(CameraSettings(cs, exposure));

            var stage = new WriteArchiveHeader(Sections.STAGE_SETTINGS);
            settings.AddSubGroup(stage);
            // The stage block is always an unnamed empty group, and NUM_FRAMES is always 1.
            stage.AddSubGroup(new WriteArchiveHeader(string.Empty));
            settings.AddSubGroup(new WriteArchiveHeader(Sections.NUM_FRAMES, 1));

            var exposures = new WriteArchiveHeader(Sections.PLANE_EXPOSURES);
            settings.AddSubGroup(exposures);
            if (has_plane)
            {
                var exposure_group = new WriteArchiveHeader(string.Empty);
                exposures.AddSubGroup(exposure_group);
                // exposure.Value cannot be null here, because it was computed from the same
                // has_plane test.
                exposure_group.AddSubGroup(new WriteArchiveHeader(Sections.EXPOSURE_MS, exposure.Value));
                exposure_group.AddSubGroup(new WriteArchiveHeader(Sections.WAVELENGTH, segment.Wavelengths[index]));
                // The tuning bandwidth is truncated to int, so 10.9 is stored as 10.
                settings.AddSubGroup(new WriteArchiveHeader(Sections.BANDWIDTH, (int)segment.TuningInfo.Bandwidth));
            }

            return settings_group;
        }

        // Spectral segments

        private WriteArchiveHeader SpectralSegments(ICubeInfo info)
        {
            var group = new WriteArchiveHeader(Sections.SPECTRAL_SEGMENTS);
            foreach (var segment in info.SpectralSegments)
            {
                group.AddSubGroup(SpectralSegment(segment));
            }
            return group;
        }

        private WriteArchiveHeader SpectralSegment(SpectralSegmentBasis segment)
        {
            var group = new WriteArchiveHeader(string.Empty);
            group.AddSubGroup(ExcitedFilterPairHeader(segment.ExcitedFilterPair));
            group.AddSubGroup(new WriteArchiveHeader(Sections.BAND_INDEX, segment.TuningInfo.BandIndex));
            // The segment's whole Exposure array is written here, in seconds, unlike the per-plane
            // millisecond entries.
            group.AddSubGroup(new WriteArchiveHeader(Sections.ACQUIRED_EXPOSURE_SECONDS, segment.Exposure));
            return group;
        }

        private WriteArchiveHeader ExcitedFilterPairHeader(ExcitedFilterPair pair)
        {
            var pair_group = new WriteArchiveHeader(Sections.EXCITED_FILTER_PAIR);
            var pair_info = new WriteArchiveHeader(string.Empty);
            pair_group.AddSubGroup(pair_info);

            pair_info.AddSubGroup(ExcitationFilterHeader(pair.FilterPair.ExcitationFilter));
            pair_info.AddSubGroup(EmissionFilterHeader(pair.FilterPair.EmissionFilter));
            pair_info.AddSubGroup(new WriteArchiveHeader(Sections.FACTORY_DEFINED, pair.FilterPair.FactoryDefined));
            pair_info.AddSubGroup(new WriteArchiveHeader(Sections.EXCITED_BAND_INDEX, pair.ExcitedBandIndex));

            var bands = FilterPairUtils.ExcitationBands(pair.FilterPair).ToArray();
            // The excitation bands are written only when their count equals the excitation fixed
            // filter's transmission-band count. On a mismatch the entry is left out rather than
            // written partially.
            if (bands.Length == pair.FilterPair.ExcitationFilter.FixedFilter.TransmissionBands.Length)
            {
                pair_info.AddSubGroup(new WriteArchiveHeader(Sections.EXCITATION_BANDS, bands));
            }

            return pair_group;
        }

        /// <summary>
        /// The excitation fixed filter is written directly under EXCITATION_FILTER, without the
        /// extra unnamed wrapper and FIXED_FILTER level that EmissionFilterHeader adds.
        /// </summary>
        private WriteArchiveHeader ExcitationFilterHeader(ExcitationFilter filter)
        {
            return FixedFilterHeader(filter.FixedFilter, Sections.EXCITATION_FILTER);
        }

        private WriteArchiveHeader EmissionFilterHeader(EmissionFilter filter)
        {
            var filter_group = new WriteArchiveHeader(Sections.EMISSION_FILTER);
            var filter_info = new WriteArchiveHeader(string.Empty);
            filter_group.AddSubGroup(filter_info);

            filter_info.AddSubGroup(FixedFilterHeader(filter.FixedFilter, Sections.FIXED_FILTER));
            filter_info.AddSubGroup(EmissionBands(filter));

            return filter_group;
        }

        /// <summary>
        /// Name is the section name for the outer group, so the same layout serves both the
        /// excitation and the emission fixed filters.
        /// </summary>
        private WriteArchiveHeader FixedFilterHeader(FixedFilter filter, string name)
        {
            var filter_group = new WriteArchiveHeader(name);
            var filter_info = new WriteArchiveHeader(string.Empty);
            filter_group.AddSubGroup(filter_info);

            filter_info.AddSubGroup(new WriteArchiveHeader(Sections.MANUFACTURER, filter.Manufacturer));
            filter_info.AddSubGroup(new WriteArchiveHeader(Sections.PART_NUMBER, filter.PartNumber));
            filter_info.AddSubGroup(new WriteArchiveHeader(Sections.NAME, filter.Name));

            // The lower and upper band edges are split into two parallel arrays in band order.
            // Bands [500, 550] and [600, 650] give mins {500, 600} and maxs {550, 650}.
            var mins = filter.TransmissionBands.Select(p => p.Min).ToArray();
            filter_info.AddSubGroup(new WriteArchiveHeader(Sections.TRANSMISSION_MIN, mins));
            var maxs = filter.TransmissionBands.Select(p => p.Max).ToArray();
            filter_info.AddSubGroup(new WriteArchiveHeader(Sections.TRANSMISSION_MAX, maxs));

            return filter_group;
        }

        private WriteArchiveHeader EmissionBands(EmissionFilter filter)
        {
            var group = new WriteArchiveHeader(Sections.BANDS);
            // Each emission band becomes an unnamed group. The auto-expose enum is stored as int,
            // and the band's wavelength group is nested inside.
            foreach (var band in filter.Bands)
            {
                var band_group = new WriteArchiveHeader(string.Empty);
                group.AddSubGroup(band_group);
                band_group.AddSubGroup(new WriteArchiveHeader(Sections.NAME, band.Name));
                band_group.AddSubGroup(new WriteArchiveHeader(Sections.HOME_WAVELENGTH, band.HomeWavelength));
                band_group.AddSubGroup(new WriteArchiveHeader(Sections.AUTO_EXPOSE_TYPE, (int)band.AutoExposeType));
                band_group.AddSubGroup(WavelengthGroupHeader(band.WavelengthGroup));
                band_group.AddSubGroup(new WriteArchiveHeader(Sections.BAND_FACTORY_DEFINED, band.FactoryDefined));
            }
            return group;
        }

        private WriteArchiveHeader WavelengthGroupHeader(WavelengthGroup wavelength_group)
        {
            var group = new WriteArchiveHeader(Sections.WAVELENGTH_GROUP);
            var group_info = new WriteArchiveHeader(string.Empty);
            group.AddSubGroup(group_info);

            // The tunable-filter bandwidth is truncated to int, and the wavelength list is written
            // as supplied.
            group_info.AddSubGroup(new WriteArchiveHeader(Sections.TUNABLE_FILTER_BANDWIDTH, (int)wavelength_group.TunableFilterBandwidth));
            group_info.AddSubGroup(new WriteArchiveHeader(Sections.WAVELENGTHS, wavelength_group.Wavelengths));

            return group;
        }

        #endregion
    }
}
