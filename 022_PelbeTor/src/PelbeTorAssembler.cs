/*
 * Writes one multi-directory TIFF from the temp files of several builders, plus optional overview
 * and label images. The public Assemble overloads store the builder list and load images from
 * paths when needed. They then estimate the output size to choose the open mode and copy either
 * every builder's tiled levels or their strip levels. A colour composite is inserted, the overview
 * and label are appended as strip images, and the closed file is hashed. A running directory count
 * tells AddStripImage where each of its directories goes. Copy, CopyTiled and CopyByStrip move
 * compressed data without decoding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mango.Tiff;
using FenteRia;

namespace PelbeTor
{
   /// <summary>
    /// NEVER EVER USE THIS CODE.  It doesn't check its work!
    /// </summary>
    public class PelbeTorAssembler
    {
        /// <summary>
        /// Overview images are written at full size unless ResizeOverview is set; label images are
        /// always passed for resizing.
        /// </summary>
        public PelbeTorAssembler()
        {
            this.ResizeOverview = false;
        }

        /// <summary>
        /// Indexes into each builder's SpecialPaths: entry 0 is copied as a level or subfile, and
        /// entry 1 feeds the composite.
        /// </summary>
        private static readonly int OVERVIEW_OFFSET = 0;
        private static readonly int LABEL_OFFSET = 1;

        /// <summary>
        /// Settable from outside but read only here, when the overview directory is added.
        /// </summary>
        public bool ResizeOverview { private get; set; }
        /// <summary>
        /// Byte total from the last ComputeExpectedSize call, used to pick the open mode of the
        /// output file.
        /// </summary>
        private long m_expectedSize;
        /// <summary>
        /// Replaced by each public Assemble call. Every builder must hold at least as many tiled
        /// levels as the first one, since CopyTiledLevels indexes all builders with the first
        /// builder's count.
        /// </summary>
        private List<IPelbeTorBuilder> m_builders = new List<IPelbeTorBuilder>();

        internal long GetExpectedSize() => m_expectedSize;

        private void SetExpectedSize(long value)
        {
            m_expectedSize = value;
        }

        /// <summary>
        /// Entry point for images on disk: the builder list replaces any earlier one before the
        /// path overload loads the images.
        /// </summary>
        public void Assemble(List<IPelbeTorBuilder> builders, string overviewPath, PelbeTorInfo overviewInfo, string labelPath, PelbeTorInfo labelInfo, string outPath)
        {
            this.m_builders = builders;
            Assemble(overviewPath, overviewInfo, labelPath, labelInfo, outPath);
        }

        /// <summary>
        /// Same as the path overload, but the overview and label are already in memory; either may
        /// be null to leave that directory out.
        /// </summary>
        public void Assemble(List<IPelbeTorBuilder> builders, byte[] overview, PelbeTorInfo overviewInfo, byte[] label, PelbeTorInfo labelInfo, string outPath)
        {
            this.m_builders = builders;
            Assemble(overview, overviewInfo, label, labelInfo, outPath);
        }

        private void Assemble(string overviewPath, PelbeTorInfo overviewInfo, string labelPath, PelbeTorInfo labelInfo, string outPath)
        {
            // A null or empty path yields null, which later skips that directory; otherwise the
            // file is loaded through Field and its Image bytes are used.
            byte[] overview = ((string.IsNullOrEmpty(overviewPath)) ? null : new Field(overviewPath, System.Drawing.Point.Empty, 0, TypeCode.Empty, null).Image);
            byte[] label = ((string.IsNullOrEmpty(labelPath)) ? null : new Field(labelPath, System.Drawing.Point.Empty, 0, TypeCode.Empty, null).Image);

            Assemble(overview, overviewInfo, label, labelInfo, outPath);
        }

        private void Assemble(byte[] overview, PelbeTorInfo overviewInfo, byte[] label, PelbeTorInfo labelInfo, string outPath)
        {
            // Must run before the mode is chosen, since it recomputes m_expectedSize from the
            // current inputs.
            ComputeExpectedSize(overview, label);

            // A total of 4,300,000,000 bytes reaches the limit and opens with "w8h", the same mode
            // the builders use for BigTIFF; 3,900,000,000 bytes opens with plain "w".
            long limit = 4200000000L;
            string mode = ((this.GetExpectedSize() >= limit) ? "w8h" : "w");
            using (var tiff = Tiff.Open(outPath, mode))
            {
                int dirCount;

                // Only the first builder is checked: if it produced tiled levels, every builder is
                // copied as a tiled pyramid, otherwise as strip levels. m_builders must not be
                // empty.
                if (this.m_builders[0].TiledPaths.Count > 0)
                {
                    dirCount = CopyTiledLevels(tiff);
                }
                else
                {
                    dirCount = CopyStripLevels(tiff);
                }

                // dirCount++ passes the current count as this directory's number and then advances
                // it, so the label gets the next number.
                if (overview != null)
                {
                    AddStripImage(overview, overviewInfo, tiff, ImageType.Overview, this.ResizeOverview, dirCount++);
                }

                if (label != null)
                {
                    AddStripImage(label, labelInfo, tiff, ImageType.Label, true, dirCount++);
                }
            }

            // Runs after the using block has closed the output file.
            PelbeTorHash.AddHash(outPath);
        }


        /// <summary>
        /// Sums the in-memory overview and label lengths and the on-disk size of every tiled and
        /// special temp file of every builder. Copy moves compressed data unchanged, so this sum
        /// tracks the size of the output.
        /// </summary>
        private void ComputeExpectedSize(byte[] overview, byte[] label)
        {
            this.SetExpectedSize(0L);
            if (overview != null)
            {
                this.SetExpectedSize(this.GetExpectedSize() + overview.Length);
            }

            if (label != null)
            {
                this.SetExpectedSize(this.GetExpectedSize() + label.Length);
            }

            foreach (var b in this.m_builders)
            {
                foreach (var t in b.TiledPaths)
                {
                    this.SetExpectedSize(this.GetExpectedSize() + new FileInfo(t.Path).Length);
                }

                foreach (var s in b.SpecialPaths)
                {
                    this.SetExpectedSize(this.GetExpectedSize() + new FileInfo(s.Path).Length);
                }
            }
        }

        /// <summary>
        /// Interleaves builders level by level: level i of every builder in turn, the composite
        /// right after all level-0 copies, then each builder's SpecialPaths[0] as a reduced
        /// subfile. With 2 builders and 3 tiled levels that gives 2 + 1 + 2 + 2 + 2 = 9
        /// directories, the count returned.
        /// </summary>
        private int CopyTiledLevels(Tiff outfile)
        {
            int levelCount = this.m_builders[0].TiledPaths.Count; 
            bool first = true;
            bool isPhotometric = false;
            int dirCount = 0;

            for (int i = 0; i < levelCount; i++)
            {
                foreach (var builder in this.m_builders)
                {
                    using (var tiff = Tiff.Open(builder.TiledPaths[i].Path, "r"))
                    {
                        // The RGB test looks only at the very first source; it decides whether the
                        // composite is copied or blended.
                        if (first)
                        {
                            isPhotometric = tiff.Photometric == LibTIFF.PhotometricType.RGB;
                        }

                        // Level 0 is written as a main image and later levels as reduced subfiles;
                        // only the very first directory keeps its scan profile.
                        Copy(tiff, outfile, i > 0, first);
                        first = false;
                        dirCount++;
                    }
                }

                if (i == 0)
                {
                    AddComposite(outfile, isPhotometric);
                    // Counts the composite directory that AddComposite just wrote.
                    dirCount++; //Can't put this in the for statement because of conflict with if the loop is not hit
                }
            }

            // Every builder's SpecialPaths[0] file is appended without its profile and marked as a
            // reduced image.
            foreach (var builder in (this.m_builders))
            {
                using (var tiff = Tiff.Open(builder.SpecialPaths[OVERVIEW_OFFSET].Path, "r"))
                {
                    Copy(tiff, outfile, isSubfile: true, includeProfile: false);
                }

                dirCount++;
            }

            return dirCount;
        }

        /// <summary>
        /// Strip-only case: each builder's SpecialPaths[0] becomes one full directory, the first
        /// keeping its scan profile, followed by the composite. Three builders give 3 + 1 = 4
        /// directories.
        /// </summary>
        private int CopyStripLevels(Tiff outFile)
        {
            int dirCount;
            bool isFirst = true;
            bool isPhotometric = false;
            dirCount = 0;

            foreach (var b in (this.m_builders)) //Might only be one result image, but get the event if there are many
            {
                using (var tiff = Tiff.Open(b.SpecialPaths[OVERVIEW_OFFSET].Path, "r"))
                {
                    if (isFirst)
                    {
                        isPhotometric = tiff.Photometric == LibTIFF.PhotometricType.RGB;
                    }

                    Copy(tiff, outFile, false, isFirst);
                    isFirst = false;
                    dirCount++;
                }
            }

            AddComposite(outFile, isPhotometric);
            dirCount++;

            return dirCount;
        }

        private void AddComposite(Tiff outfile, bool isPhotometric)
        {
            // For RGB input, only the first builder's SpecialPaths[1] is copied unchanged; any
            // other input gets a blended composite built from every builder.
            if (isPhotometric)
            {
                using (var tiff = Tiff.Open(this.m_builders[0].SpecialPaths[LABEL_OFFSET].Path, "r"))
                {
                    Copy(tiff, outfile, false, false);
                }
            }
            else
            {
                WriteComposite(outfile);
            }
        }

        /// <summary>
        /// Opens every builder's SpecialPaths[1] at once and checks that they share one strip
        /// layout. It then writes an 8-bit RGB directory strip by strip: each strip index is read
        /// from every source into its own buffer, and CompositorRadiant blends them using each
        /// source's colour and sample range. Sources are disposed in finally, even when the layout
        /// check throws.
        /// </summary>
        private void WriteComposite(Tiff composite)
        {
            //Make one value per input image, since it may be necessary to read a different number of pixels from each source strip
            var sources = new List<Tiff>();
            int srcLength = 0;
            var colorList = new List<System.Drawing.Color>();
            var minList = new List<double[]>();
            var maxList = new List<double[]>();
            System.Type pixelType = typeof(byte);
            try
            {
                foreach (var b in this.m_builders)
                {
                    var tiff = Tiff.Open(b.SpecialPaths[LABEL_OFFSET].Path, "r");
                    sources.Add(tiff);
                    var info = new PelbeTorInfo(tiff);
                    colorList.Add(info.Color);
                    minList.Add(info.SMinSampleValue);
                    maxList.Add(info.SMaxSampleValue);
                    // The pixel type of the last source is used for all. Colours and min/max lists
                    // stay in source order, matching the buffers passed to Compose.
                    pixelType = info.PixelType;
                }

                // Any tiled source, or differing strip counts or rows per strip, throws, because
                // strips are paired by index across sources.
                if (!sources.All(t => !t.IsTiled) ||
                    sources.Select(t => t.NumberOfStrips).Distinct().Count() != 1 ||
                    sources.Select(t => t.RowsPerStrip).Distinct().Count() != 1)
                {
                    throw new InvalidOperationException(Strings.GeneratorGenericFatalError);
                }

                Tiff src = sources.First();
                //Can client look for these?  Of course, but especially for RGB images, we're outright lying about the info.
                var synth = new PelbeTorInfo(src){BitsPerSample = 8, 
                    SampleFormat = LibTIFF.SampleFormatType.UINT,
                    SamplesPerPixel = 3, 
                    Photometric = LibTIFF.PhotometricType.RGB, 
                    CameraSettings = null, 
                    EmissionFilter = null, 
                    ExcitationFilter = null
                };
                // Placeholder validation is set on the synthesised tags, as Copy does for copied
                // directories, and the tags are pushed before any strip is written.
                Utilities.SetPlaceholderValidation(synth);
                synth.PushTo(composite);
                srcLength = src.StripSize;
                // One buffer per source, each of the first source's StripSize.
                var buffers = sources.Select(s => new byte[srcLength]).ToList();

                var comp = new CompositorRadiant(colorList, minList, maxList, pixelType);
                for (int stripIndex = 0; stripIndex < src.NumberOfStrips; stripIndex++)
                {
                    for (int i = 0; i < sources.Count; i++)
                    {
                        // srcLength ends as the byte count read from the last source, and
                        // pixelCount below is derived from it.
                        srcLength = sources[i].ReadEncodedStrip(stripIndex, buffers[i], buffers[i].Length);
                    }

                    int pixelCount = 0;

                    // Byte count over sample size: a 4096-byte strip gives 1024 float, 2048 UInt16
                    // or 4096 byte values; any other pixel type throws.
                    if (pixelType == typeof(float))
                    {
                        pixelCount = (srcLength / 4);
                    }
                    else if (pixelType == typeof(UInt16))
                    {
                        pixelCount = (srcLength / 2);
                    }
                    else if (pixelType == typeof(byte))
                    {
                        pixelCount = (srcLength);
                    }
                    else
                    {
                        throw new InvalidDataException(Strings.GeneratorGenericFatalError);
                    }

                    byte[] compBytes = comp.Compose(buffers, pixelCount);
                    composite.WriteEncodedStrip(stripIndex, compBytes, compBytes.Length);
                }


                // The compositor's result ranges are stored after all strips, so they cover the
                // whole composite.
                composite.SetField(LibTIFF.TiffTag.SMINSAMPLEVALUE, comp.ResultMins);
                composite.SetField(LibTIFF.TiffTag.SMAXSAMPLEVALUE, comp.ResultMaxs);
                composite.WriteDirectory();
            }
            finally
            {
                foreach (var source in sources)
                {
                    source.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes one in-memory image as a strip directory at dirNum, optionally downsampled by
        /// biggestLength / 500 with integer division. A 2400 by 1800 image gets factor 4, while any
        /// image whose longest edge is under 1000 keeps factor 1. Rows flow through TileRowSource
        /// and StripWriter while TileRowMinMax gathers sample ranges, which are stored on the
        /// directory afterwards. A null image or info writes nothing.
        /// </summary>
        private void AddStripImage(byte[] image, PelbeTorInfo info, Tiff output, ImageType imageType, bool resizeImage, int dirNum)
        {
            if ((image == null) || (info == null))
            {
                return;
            }

            var rect = new System.Drawing.Rectangle(0, 0, info.Width, info.Length);
            TypeCode code = Utilities.GetTypeCode(info);
            // Wraps the bytes as a single Field covering the whole image, with the sample size in
            // bytes taken from BitsPerSample / 8.
            var rows = new Field(image, rect, rect, info.SamplesPerPixel, info.BitsPerSample / 8, code, null);

            //Need a clone for each directory, because we start dropping pertinent fields below.
            var newInfo = info.Clone();

            newInfo.ImageType = imageType;
            int biggestLength = Math.Max(newInfo.Width, newInfo.Length);
            int resizeFactor = (resizeImage) ? biggestLength / 500 : 1;

            // Always strips of ROWS_PER_STRIP rows, with placeholders set and no scan profile.
            newInfo.IsTiled = false;
            newInfo.RowsPerStrip = PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP;
            Utilities.SetPlaceholders(newInfo);
            newInfo.ScanProfile = null;

            IEnumerable<FieldRow> stream = new RowSourceFromFields(new List<Field>(){rows},
                System.Drawing.Point.Empty, 1);

            // The info and the row source are reduced by the same factor.
            if (resizeFactor > 1)
            {
                newInfo.DownSampleBy(resizeFactor);
                stream = new TileRowSource(stream, 
                new System.Drawing.Size(newInfo.Width, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), resizeFactor);
            }
            else
            {
                stream = new TileRowSource(stream, 
                new System.Drawing.Size(newInfo.Width, PelbeTorBuilderBase<TileRowMinMax, FieldRowSource>.ROWS_PER_STRIP), 1);
            }

            stream = new StripWriter(stream, output, dirNum);
            //emits header first (pushed, not written)
            var minmaxer = new TileRowMinMax(stream, newInfo.PixelType);
            // Goes back to directory dirNum - 1 and writes it before this directory's tags are
            // pushed.
            output.SetDirectory(dirNum - 1);
            output.WriteDirectory();

            Utilities.PushAndCheckpoint(newInfo, output);
            // Sink pulls every row through the chain; the minima and maxima are only complete
            // after it returns.
            minmaxer.Sink();
            var mins = minmaxer.MinVals;
            var maxs = minmaxer.MaxVals;

            // Returns to the new directory to store the gathered sample ranges.
            output.SetDirectory(dirNum);
            output.SetField(LibTIFF.TiffTag.SMINSAMPLEVALUE, mins);
            output.SetField(LibTIFF.TiffTag.SMAXSAMPLEVALUE, maxs);
            Utilities.CheckpointAndWriteDirectory(output);
        }

        /// <summary>
        /// Copies the compressed data raw, with no decode. Tags come from the source info, changed
        /// only by the subfile and profile flags and the placeholder validation code.
        /// </summary>
        public static void Copy(Tiff source, Tiff dest, bool isSubfile, bool includeProfile)
        {
            var info = new PelbeTorInfo(source);
            // Reading drops the placeholder note that AddHash replaces, so it is set again.
            Utilities.SetPlaceholderValidation(info);
            // Reduced-resolution copies get REDUCEDIMAGE; otherwise the source's subfile type
            // stays.
            if (isSubfile)
            {
                info.SubfileType = LibTIFF.SubfileType.REDUCEDIMAGE;
            }

            if (!includeProfile)
            {
                info.ScanProfile = null;
            }

            info.PushTo(dest);

            // Tiled sources are copied tile by tile and others strip by strip, keeping the
            // source's layout and compression.
            if (source.IsTiled)
            {
                CopyTiled(source, dest);
            }
            else
            {
                CopyByStrip(source, dest);
            }

            // Closes this directory, so the next Copy or AddStripImage starts a new one.
            dest.WriteDirectory();
        }

        static void CopyTiled(Tiff input, Tiff output)
        {
            // The buffer is twice the decoded tile size; each raw read returns its byte count, and
            // exactly that many bytes are written to the same tile index.
            var buffer = new byte[input.TileSize * 2];
            for (int tile = 0; tile < input.NumberOfTiles; tile++)
            {
                int nread = input.ReadRawTile(tile, buffer, buffer.Length);
                output.WriteRawTile(tile, buffer, nread);
            }
        }

        internal static void CopyByStrip(Tiff input, Tiff output)
        {
            int stripCount = input.NumberOfStrips;
            // Same scheme as CopyTiled: the buffer is twice the decoded strip size, and each raw
            // strip is written with the byte count just read.
            var buffer = new byte[input.StripSize * 2];
            for (int i = 0; i < stripCount; i++)
            {
                int amount = input.ReadRawStrip(i, buffer, buffer.Length);
                output.WriteRawStrip(i, buffer, amount);
            }
        }
    }
}
