/*
 * Validates an ordered list of per-frame TIFF descriptors for one slide and derives the slide's
 * layout from it. The constructor requires frames in rank order: full-resolution bands, then
 * thumbnail, reduced-resolution layers, overview and label. It counts bands and pyramid
 * reductions, records where the single thumbnail, overview and label frames sit, and classifies
 * the slide type from the base frame's photometric setting and which of those frames exist. It
 * also computes the base frame's tile grid and zoom range. GetFrameIndex and GetPixelScale then
 * use these properties to map a pyramid layer and band to a frame position and a pixel size.
 */
using System;
using System.Collections.Generic;
using Mango.Tiff;
using LibTIFF;
using System.Drawing;
using FenteRia;
using System.IO;
using Newtonsoft.Json;

namespace PelbeTor
{
    public partial class DRALARENSlideInfo
    {
        #region Constructors

        private DRALARENFileType type;

        private int numberOfBands;

        private double baselineResolution;

        /// <summary>
        /// Number of reduced-resolution pyramid layers below full resolution; each layer holds one
        /// frame per band.
        /// </summary>
        private int numberOfReductions;

        private List<PelbeTorInfo> frameInfo;

        private RectangleD imageExtent;

        /// <summary>
        /// Position of the thumbnail frame in FrameInfo, or -1 when there is none; the overview and
        /// label indexes follow the same convention.
        /// </summary>
        private int thumbnailFrameIndex;

        private int overviewFrameIndex;

        private int labelFrameIndex;

        private string protocolName;

        /// <summary>
        /// Zoom range of the tile pyramid; both this and maxTileZ are -1 when the base frame is not
        /// tiled.
        /// </summary>
        private int minTileZ;

        private int maxTileZ;

        private Size tileExtent;

        public DRALARENSlideInfo(List<PelbeTorInfo> infoList)
        {
            // Every later step reads element 0 as the base frame, so an empty list is rejected
            // first.
            if (infoList.Count == 0)
            {
                throw new FileFormatException(d.cq(55875177));
            }

            // -1 marks "not seen yet"; ValidateSingleRgbFrame relies on it to reject a second
            // thumbnail, overview or label.
            this.ThumbnailFrameIndex = -1;
            this.OverviewFrameIndex = -1;
            this.LabelFrameIndex = -1;
            this.NumberOfReductions = 0;
            // FrameInfo must be assigned before the next two calls, because both read its first
            // element.
            this.FrameInfo = infoList;
            this.ProtocolName = this.GetProtocolName();
            this.BaselineResolution = this.ComputeBaselineResolution();
            //First - validate the parent PelbeTorInfo object
            PelbeTorInfo tmpInfo = infoList[0];

            // The base frame must be full resolution, must not carry the reduced-image subfile
            // bit, and must have a scan profile, which extra bands are forbidden to carry.
            ValidateBaseFrame(tmpInfo);
            this.NumberOfBands = 1;
            // Counts reduced-resolution frames across all bands; after the loop it is divided by
            // NumberOfBands to give the layer count.
            int reductionCounter = 0;
            // Ranks may never decrease, so extra bands, thumbnail, reduced layers, overview and
            // label must appear in that order; a type ranked 0 falls below this starting rank and
            // is rejected.
            int previousRank = GetImageTypeRank(ImageType.FullResolution);
            PelbeTorInfo tiffInfo;
            for (int frameIndex = 1; frameIndex < infoList.Count; frameIndex++)
            {
                tiffInfo = infoList[frameIndex];
                var imageType = tiffInfo.ImageType;
                int rank = GetImageTypeRank(imageType);
                if (rank < previousRank)
                {
                    throw new FileFormatException(d.cq(55875146));
                }

                previousRank = rank;
                switch (imageType)
                {
                    default:
                        continue;
                    case ImageType.FullResolution:
                        ValidateAdditionalBand(frameIndex, tiffInfo, tmpInfo, reductionCounter);
                        var tmpFld = NumberOfBands;
                        int bandCount = tmpFld + 1;
                        NumberOfBands = bandCount;
                        continue;
                    case ImageType.Thumbnail:
                        // Passing the current index, still -1 on first sight, makes a second
                        // thumbnail throw.
                        ValidateSingleRgbFrame(tiffInfo, ThumbnailFrameIndex);
                        this.ThumbnailFrameIndex = frameIndex;
                        continue;
                    case ImageType.ReducedResolution:
                        // The level comes from how many reduced frames came before: with 3 bands,
                        // counters 0–2 check level 1 (half the base resolution) and counters 3–5
                        // check level 2 (a quarter). NumberOfBands is already final here because
                        // no band may follow a reduction.
                        ValidateReducedResolution(tmpInfo.Resolution, frameIndex, tiffInfo, 1 + reductionCounter / this.NumberOfBands);
                        reductionCounter++;
                        continue;
                    case ImageType.Overview:
                        ValidateSingleRgbFrame(tiffInfo, OverviewFrameIndex);
                        this.OverviewFrameIndex = frameIndex;
                        continue;
                    case ImageType.Label:
                        ValidateSingleRgbFrame(tiffInfo, LabelFrameIndex);
                        this.LabelFrameIndex = frameIndex;
                        continue;
                }
            }

            // Every reduced layer needs one frame per band; for example, 3 bands with 7 reduced
            // frames leaves remainder 1 and fails.
            if (reductionCounter % NumberOfBands != 0)
            {
                throw new FileFormatException(d.cq(55875108));
            }

            this.NumberOfReductions = reductionCounter / this.NumberOfBands;
            // An overview marks a whole-slide scan: brightfield when the base is RGB, otherwise
            // fluorescence or unmixed. Without a thumbnail, only a grayscale base is classified,
            // as a mask. With a thumbnail but no overview, the slide is simple RGB or must be
            // unmixed.
            if (OverviewFrameIndex > 0)
            {
                if (tmpInfo.Photometric == PhotometricType.RGB)
                {
                    this.Type = DRALARENFileType.pft_wholeSlideBF;
                }
                else
                {
                    this.Type = tmpInfo.IsUnmixedComponent ? DRALARENFileType.pft_unmixedMSI : DRALARENFileType.pft_wholeSlideFL;
                }
            }
            else if (ThumbnailFrameIndex == -1)
            {
                if (tmpInfo.Photometric == PhotometricType.MINISBLACK)
                {
                    this.Type = DRALARENFileType.pft_wholeSlideMemMask;
                }
            }
            else if (tmpInfo.Photometric == PhotometricType.RGB)
            {
                this.Type = DRALARENFileType.pft_simpleRGB;
            }
            else
            {
                if (!tmpInfo.IsUnmixedComponent)
                {
                    throw new FileFormatException(d.cq(55875309));
                }

                this.Type = DRALARENFileType.pft_unmixedMSI;
            }

            if (FrameInfo[0].IsTiled)
            {
                // TileLength is used for both axes, so tiles are treated as square. The divisions
                // round up: a width of 10000 with 512-pixel tiles gives (10000 + 511) / 512 = 20
                // tiles across.
                int tileSize = FrameInfo[0].TileLength;
                int tilesAcross = (FrameInfo[0].Width + tileSize - 1) / tileSize;
                int tilesDown = (FrameInfo[0].Length + tileSize - 1) / tileSize;
                TileExtent = new Size(tilesAcross, tilesDown);
                int maxTiles = Math.Max(tilesAcross, tilesDown);
                // With 40 by 30 tiles, the larger count 40 rounds up to 2^6, so MaxTileZ is 6;
                // with 3 reductions MinTileZ is 3.
                MaxTileZ = maxTiles.CeilingLog2();
                // The coarsest layer sits NumberOfReductions zoom levels below MaxTileZ.
                MinTileZ = MaxTileZ - NumberOfReductions;
            }
            else
            {
                MaxTileZ = MinTileZ = -1;
                TileExtent = new Size(-1, -1);
            }

            // Only mask slides may lack a thumbnail.
            if (Type != DRALARENFileType.pft_wholeSlideMemMask && ThumbnailFrameIndex == -1)
            {
                throw new FileFormatException(d.cq(55874914));
            }

            // Brightfield and simple RGB slides carry their colour in a single RGB frame, so extra
            // bands are rejected.
            if (Type == DRALARENFileType.pft_simpleRGB || Type == DRALARENFileType.pft_wholeSlideBF)
            {
                if (NumberOfBands != 1)
                {
                    throw new FileFormatException(String.Format(d.cq(55874892), NumberOfBands));
                }
            }

            ImageExtent = tmpInfo.Extent;
        }
        #endregion

        #region Propertys
        /// <summary>
        /// All properties have private setters, so their values are fixed by the constructor;
        /// JsonProperty includes each of them in Json.NET serialization.
        /// </summary>
        [JsonProperty]
        public DRALARENFileType Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;
            }
        }

        [JsonProperty]
        public int NumberOfBands
        {
            get
            {
                return numberOfBands;
            }
            private set
            {
                numberOfBands = value;
            }
        }

        [JsonProperty]
        public double BaselineResolution
        {
            get
            {
                return baselineResolution;
            }
            private set
            {
                baselineResolution = value;
            }
        }

        [JsonProperty]
        public int NumberOfReductions
        {
            get
            {
                return numberOfReductions;
            }
            private set
            {
                numberOfReductions = value;
            }
        }

        [JsonProperty]
        public List<PelbeTorInfo> FrameInfo
        {
            get
            {
                return frameInfo;
            }
            private set
            {
                frameInfo = value;
            }
        }

        [JsonProperty]
        public RectangleD ImageExtent
        {
            get
            {
                return imageExtent;
            }
            private set
            {
                imageExtent = value;
            }
        }

        [JsonProperty]
        public int ThumbnailFrameIndex
        {
            get
            {
                return thumbnailFrameIndex;
            }
            private set
            {
                thumbnailFrameIndex = value;
            }
        }

        [JsonProperty]
        public int OverviewFrameIndex
        {
            get
            {
                return overviewFrameIndex;
            }
            private set
            {
                overviewFrameIndex = value;
            }
        }

        [JsonProperty]
        public int LabelFrameIndex
        {
            get
            {
                return labelFrameIndex;
            }
            private set
            {
                labelFrameIndex = value;
            }
        }

        [JsonProperty]
        public string ProtocolName
        {
            get
            {
                return protocolName;
            }
            private set
            {
                protocolName = value;
            }
        }

        [JsonProperty]
        public int MinTileZ
        {
            get
            {
                return minTileZ;
            }
            private set
            {
                minTileZ = value;
            }
        }

        [JsonProperty]
        public int MaxTileZ
        {
            get
            {
                return maxTileZ;
            }
            private set
            {
                maxTileZ = value;
            }
        }

        [JsonProperty]
        public Size TileExtent
        {
            get
            {
                return tileExtent;
            }
            private set
            {
                tileExtent = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rewinds to the first directory and adds one descriptor per directory until the last one,
        /// so the list order matches the directory order that the constructor validates.
        /// </summary>
        private static List<PelbeTorInfo> ReadFrameInfo(Tiff tiff)
        {
            List<PelbeTorInfo> infoList = new List<PelbeTorInfo>();
            tiff.SetDirectory(0);
            infoList.Add(new PelbeTorInfo(tiff));
            while (!tiff.LastDirectory)
            {
                tiff.ReadDirectory();
                infoList.Add(new PelbeTorInfo(tiff));
            }

            return infoList;
        }

        /// <summary>
        /// Full-resolution bands occupy indexes 0 to NumberOfBands-1. Reduced layers follow band by
        /// band, shifted one place when a thumbnail sits between them. For example, with 3 bands
        /// and a thumbnail, layer 2 band 1 gives 2*3+1 = 7, plus 1 = 8.
        /// </summary>
        public int GetFrameIndex(int pyramidLayerNdx, int bandNdx)
        {
            if (pyramidLayerNdx > NumberOfReductions)
            {
                // The second argument is the layer count including full resolution.
                throw new InvalidDataException(String.Format(d.cq(55874825), pyramidLayerNdx, NumberOfReductions + 1));
            }

            if (bandNdx >= NumberOfBands)
            {
                throw new InvalidDataException(String.Format(d.cq(55875009), bandNdx, NumberOfBands));
            }

            int frameIndex = pyramidLayerNdx == 0 ? bandNdx : pyramidLayerNdx * NumberOfBands + bandNdx;
            if (pyramidLayerNdx != 0 && ThumbnailFrameIndex != -1)
            {
                frameIndex++;
            }

            return frameIndex;
        }

        /// <summary>
        /// Each layer doubles the pixel size: a baseline of 0.5 at layer 3 gives 0.5 * 8 = 4.0.
        /// </summary>
        public double GetPixelScale(int pyramidLayerNdx)
        {
            ValidatePyramidLayer(pyramidLayerNdx);
            return BaselineResolution * (1 << pyramidLayerNdx);
        }

        public void ValidatePyramidLayer(int pyramidLayerNdx)
        {
            if (pyramidLayerNdx >= 0 && pyramidLayerNdx <= NumberOfReductions)
            {
                return;
            }

            throw new ArgumentException(String.Format(d.cq(55874681), pyramidLayerNdx));
        }

        /// <summary>
        /// Prefers the base frame's own protocol name and falls back to one derived from its scan
        /// profile; a missing or empty list gives an empty string.
        /// </summary>
        private string GetProtocolName()
        {
            if (FrameInfo != null && FrameInfo.Count >= 1)
            {
                if (!String.IsNullOrEmpty(FrameInfo[0].ProtocolName))
                {
                    return FrameInfo[0].ProtocolName;
                }

                return FrameInfo[0].GetProtocolNameFromScanProfile();
            }

            return String.Empty;
        }

        /// <summary>
        /// Divides 10000 by the base frame's resolution, treating it as pixels per centimetre: a
        /// resolution of 20000 yields 0.5 microns per pixel.
        /// </summary>
        private double ComputeBaselineResolution()
        {
            double micronsPerCentimeter = 10000;
            return micronsPerCentimeter / FrameInfo[0].Resolution;
        }

        /// <summary>
        /// Tests bit 0 of the TIFF NewSubfileType value, which flags a reduced-resolution image.
        /// </summary>
        private static bool IsReducedImage(SubfileType subfileType)
        {
            return ((int)subfileType & 1) != 0;
        }

        private static void ValidateBaseFrame(PelbeTorInfo info)
        {
            if (info.ImageType != ImageType.FullResolution || IsReducedImage(info.SubfileType))
            {
                throw new FileFormatException(d.cq(55874639));
            }

            if (info.ScanProfile == null)
            {
                throw new FileFormatException(d.cq(55874577));
            }
        }

        /// <summary>
        /// Each extra full-resolution band must be single-channel, carry no scan profile, match the
        /// base frame's unmixed flag, resolution and position, and appear before any reduced frame.
        /// </summary>
        private static void ValidateAdditionalBand(int frameIndex, PelbeTorInfo info, PelbeTorInfo baseInfo, int reductionCount)
        {
            if (reductionCount > 0)
            {
                throw new FileFormatException(d.cq(55874761));
            }

            if (info.Photometric == PhotometricType.RGB)
            {
                throw new FileFormatException(String.Format(d.cq(55874701), frameIndex));
            }

            if (info.ScanProfile != null)
            {
                throw new FileFormatException(String.Format(d.cq(55872309), frameIndex));
            }

            if (info.IsUnmixedComponent != baseInfo.IsUnmixedComponent)
            {
                throw new FileFormatException(String.Format(d.cq(55872456), frameIndex, info.IsUnmixedComponent));
            }

            if (info.Resolution != baseInfo.Resolution)
            {
                throw new FileFormatException(String.Format(d.cq(55872125), frameIndex, info.Resolution, baseInfo.Resolution));
            }

            if (info.XPosition != baseInfo.XPosition || info.YPosition != baseInfo.YPosition)
            {
                throw new FileFormatException(String.Format(d.cq(55872046), frameIndex, info.XPosition, info.YPosition, baseInfo.XPosition, baseInfo.YPosition));
            }
        }

        private static void ValidateSingleRgbFrame(PelbeTorInfo info, int existingFrameIndex)
        {
            if (existingFrameIndex != -1)
            {
                throw new FileFormatException(String.Format(d.cq(55872221), info.ImageType));
            }

            if (info.Photometric != PhotometricType.RGB)
            {
                throw new FileFormatException(String.Format(d.cq(55872146), info.ImageType));
            }
        }

        /// <summary>
        /// Compares the two resolutions by their difference relative to their mean and allows 1%.
        /// Expected 10000 against actual 10060 gives 120/20060 ≈ 0.006 and passes; 10200 gives
        /// 400/20200 ≈ 0.020 and fails.
        /// </summary>
        private static void ValidateReducedResolution(float baseResolution, int frameIndex, PelbeTorInfo info, int level)
        {
            double expectedResolution = baseResolution / (1 << level);
            if (Math.Abs(expectedResolution - info.Resolution) * 2 / (expectedResolution + info.Resolution) > 0.01f)
            {
                throw new FileFormatException(String.Format(d.cq(55871863), frameIndex, info.Resolution, expectedResolution));
            }
        }

        /// <summary>
        /// The ranks define the required frame order; any other type gets 0, which is below every
        /// listed type.
        /// </summary>
        private static int GetImageTypeRank(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.Label:
                    return 5;
                case ImageType.Overview:
                    return 4;
                case ImageType.ReducedResolution:
                    return 3;
                case ImageType.Thumbnail:
                    return 2;
                case ImageType.FullResolution:
                    return 1;
            }

            return 0;
        }
        #endregion
    }
}
