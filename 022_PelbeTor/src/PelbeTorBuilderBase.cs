using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Tiff;


namespace PelbeTor
{
    /// <summary>
    /// Builds the chain of writers for every level of one image. Infos holds the tiled levels from
    /// largest to smallest, and its last entry is the full strip level. The thumbnail is kept
    /// apart.
    /// </summary>
    public abstract class PelbeTorBuilderBase<TMinMaxer, TPipeline> : IPelbeTorBuilder, IDisposable 
        where TMinMaxer : IHaveMinMaxVals
        where TPipeline : ISink
    {
        protected const int USE_TILED_FORMAT_SIZE = 2048; //Edge length, like a square
        private List<PelbeTorInfo> m_infos;
        private PelbeTorInfo m_thumbnailInfo;
        private List<FenteRia.TempFile> m_tiledPaths;
        private List<FenteRia.TempFile> m_specialPaths;

        protected Mango.Tiff.Tiff m_tiff;
        protected List<int> m_dirNums;
        protected TMinMaxer m_minMaxer;
        protected TPipeline m_pipeline;
        public abstract void Initialize(Mango.Tiff.Tiff output, List<int> dirNums);
        protected List<Mango.Tiff.Tiff> m_tempTiffs = new List<Mango.Tiff.Tiff>();

        protected PelbeTorBuilderBase(PelbeTorInfo info)
        {
            this.TiledPaths = new List<TempFile>();
            this.SpecialPaths = new List<TempFile>();

            if (info == null)
            {
                throw new ArgumentNullException(Strings.GeneratorNeedInfoToGetLength);
            }

            MakeTiffInfos(info);
        }

        /// <summary>
        /// Not const, so changing it at runtime alters every pipeline built afterwards.
        /// </summary>
        public static int ROWS_PER_STRIP = 16; //sets size of minimum chunk on a pipeline.

        public int LevelCount
        {
            get { return Infos.Count; }
        }

        public List<PelbeTorInfo> Infos
        {
            get { return this.m_infos; }
            protected set { this.m_infos = value; }
        }

        public PelbeTorInfo ThumbnailInfo
        {
            get { return this.m_thumbnailInfo; }
            protected set { this.m_thumbnailInfo = value; }
        }

        public List<TempFile> TiledPaths
        {
            get { return this.m_tiledPaths; }
            protected set { this.m_tiledPaths = value; }
        }

        public List<TempFile> SpecialPaths
        {
            get { return this.m_specialPaths; }
            protected set { this.m_specialPaths = value; }
        }

        public void Build(Mango.Tiff.Tiff output = null, List<int> dirNums = null)
        {
            Initialize(output, dirNums);
            Run();
        }

        public void Run()
        {
            // The min and max values are known only once the whole pipeline has been sunk. They
            // are then written back into the directories, and only after that are the files
            // closed.
            this.m_pipeline.Sink();
            PostProcess(this.m_minMaxer);
            CloseFiles();
        }

        /// <summary>
        /// Levels keep halving while the longer edge is above 2048. The first level at 2048 or
        /// below becomes the strip level, and the thumbnail is a quarter of that.
        /// </summary>
        protected void MakeTiffInfos(PelbeTorInfo info)
        {
            this.Infos = new List<PelbeTorInfo>();

            //Modify so the values in the scan profile don't get modified
            info = info.Clone();
            info.ImageType = ImageType.FullResolution;
            Utilities.SetPlaceholders(info);

            int biggestLength = Math.Max(info.Length, info.Width);

            while (biggestLength > USE_TILED_FORMAT_SIZE)
            {
                this.Infos.Add(info.Clone()); //Should be tiled and still have scan profile.
                biggestLength /= 2;
                info.DownSampleBy(2);
                info.ScanProfile = null;
                info.ImageType = ImageType.ReducedResolution;
                info.SubfileType = LibTIFF.SubfileType.REDUCEDIMAGE;
            }

            //Final level should always be written as strips, so assert that.
            //Final level should also have a full size separate from the thumbnail, so append that.
            info.IsTiled = false;
            info.RowsPerStrip = ROWS_PER_STRIP;

            this.Infos.Add(info.Clone()); //Should not be tiled and still have scan profile.

            //Thumbnail is writtend as a strip regardless, and it is irreducible.
            info.DownSampleBy(4);
            info.ScanProfile = null;
            info.ImageType = ImageType.Thumbnail;

            info.SubfileType = LibTIFF.SubfileType.DEFAULT;
            // The JPEG setting of the source info is not carried over to the thumbnail, which gets
            // LZW instead.
            if (info.Compression == LibTIFF.CompressionType.JPEG)
            {
                info.Compression = LibTIFF.CompressionType.LZW;
            }

            info.CalibrationResponse = null;
            info.CameraSettings = null;
            info.EmissionFilter = null;
            info.ExcitationFilter = null;

            this.ThumbnailInfo = info;
        }

        protected FieldRowSource AddTileWriterToPipeline(TiffInfo info, FieldRowSource tileSource, int dirNum)
        {
            Tiff tiff = null;

            //known temp file mode
            if (m_tiff == null)
            {
                var tempFile = new TempFile();
                TiledPaths.Add(tempFile);
                // Bytes per sample times samples per pixel times pixels. Above 4 GiB,
                // BigTIFF is used.
                var mode = (((long)info.Width * (long)info.Length * (info.BitsPerSample / 8) * (long)info.SamplesPerPixel) >
                    4294967296L) ? "w8h" : "w";
                tiff = InitTempFile(info, tempFile, mode);
            }
            else //output mode - direct on outfile.  Can't *read* it later, but can write all we want
            {
                tiff = m_tiff;
            }

            return new TileWriter(tileSource, tiff, dirNum);
        }

        protected FieldRowSource AddSpecialWriterToPipeline(Mango.Tiff.Tiff tiff, TiffInfo info, FieldRowSource tileSource, int dirNum)
        {
            //Indicated by a null tiff => needs file
            if (tiff == null)
            {
                var tempFile = new TempFile();
                SpecialPaths.Add(tempFile);
                tiff = InitTempFile(info, tempFile, "w");
            }

            //pipeline appending
            return new StripWriter(tileSource, tiff, dirNum);
        }


        protected Mango.Tiff.Tiff InitTempFile(TiffInfo info, TempFile tempPath, string mode)
        {
            Tiff tiff = Tiff.Open(tempPath.Path, mode);
            // Every temp file gets the JPEG post-action at quality 75 when a directory is set.
            tiff.SetDirectoryPostAction = PelbeTorDirectToFileAssembler.MakeJPEGPostAction(75);
            Utilities.PushAndCheckpoint(info, tiff);

            m_tempTiffs.Add(tiff);
            return tiff;
        }

        /// <summary>
        /// Closes the open temp TIFFs before deleting their files. After this the path lists are
        /// null.
        /// </summary>
        public void Dispose()
        {
            CloseFiles();

            if (this.TiledPaths != null)
            {
                foreach (var tile in (this.TiledPaths))
                {
                    tile.Dispose();
                }
            }

            if (this.SpecialPaths != null)
            {
                foreach (var ss in (this.SpecialPaths))
                {
                    ss.Dispose();
                }
            }

            this.TiledPaths = null;
            this.SpecialPaths = null;
        }

        protected void CloseFiles()
        {
            if (m_tempTiffs != null)
            {
                foreach (var tiff in m_tempTiffs)
                {
                    tiff.Dispose();
                }

                // Set to null so that a second call, from Run and then from Dispose, does not
                // dispose twice.
                m_tempTiffs = null;
            }
        }

        protected void PostProcess(TMinMaxer minMaxer)
        {
            var minVals = minMaxer.MinVals;
            var maxVals = minMaxer.MaxVals;

            // Both null means the min/max stage reported nothing, so no tags are written.
            if (minVals == null && maxVals == null)
            {
                return;
            }

            //Only need to report the stats once, and the final dir is that holder.
            //May not be there - as in the case of the user supplying the tiff
            if (m_tiff != null)
            {
                // Locked because several builders may share one output file.
                lock (m_tiff)
                {
                    if (m_tiff.IsOpen)
                    {
                        foreach (var dirNum in m_dirNums)
                        {
                            m_tiff.SetDirectory(dirNum);
                            m_tiff.SetField(LibTIFF.TiffTag.SMINSAMPLEVALUE, minVals);
                            m_tiff.SetField(LibTIFF.TiffTag.SMAXSAMPLEVALUE, maxVals);
                            Utilities.CheckpointAndWriteDirectory(m_tiff);
                        }
                    }
                }
            }

            //Otherwise, some temp files got written, and we are just now being allowed access.  Write them.
            if (m_tempTiffs != null)
            {
                foreach (var tiff in m_tempTiffs)
                {
                    // Each temp file has a single image, so directory 0 is the one that takes the
                    // tags.
                    tiff.SetDirectory(0);
                    tiff.SetField(LibTIFF.TiffTag.SMINSAMPLEVALUE, minVals);
                    tiff.SetField(LibTIFF.TiffTag.SMAXSAMPLEVALUE, maxVals);
                    tiff.WriteDirectory();
                }
            }
        }
    }
}
