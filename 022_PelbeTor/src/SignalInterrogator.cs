/*
 * Reads the raw sample values at one slide location from the first frame of a PelbeTorReader and
 * flags which samples reach the camera's saturation level. The constructor takes the sample count,
 * pixel type and saturation limit from the first frame and its camera settings, and sets up a tile
 * cache. Both public methods first map the location to a tile index and an in-tile pixel, then
 * copy samples out of raw tile or whole-image buffers that GetTile and GetImage pull through the
 * cache. When the reader is unmixing, a second read from the reader's own GetTile or GetImage
 * replaces each sample value.
 */
using System;
using System.Drawing;
using System.Linq;

using Mango.Tiff;
using Newtonsoft.Json;

namespace PelbeTor
{
    public class SignalInterrogator
    {
        //--- Member variables
        private TileCache m_tileCache;
        private TileGridInfo m_gridInfo;
        private readonly double m_pixelSize;
        private readonly int m_samplesPerPixel;
        protected readonly bool m_isRGB;
        protected readonly bool m_isTiled;
        protected readonly TypeCode m_pixelDataType;
        protected readonly byte m_cameraBitDepth;
        protected readonly int m_binnedCamSaturation;
        private readonly PelbeTorReader m_rdr;

        public SignalInterrogator(PelbeTorReader reader, int cacheDepth = 16)
        {
            m_rdr = reader;
            m_isRGB = (reader.SlideInfo.FrameInfo[0].Photometric == LibTIFF.PhotometricType.RGB);
            var si = reader.SlideInfo;
            m_samplesPerPixel = (m_isRGB ? 3 : si.NumberOfBands);
            var fi = si.FrameInfo[0];
            m_isTiled = fi.IsTiled;
            m_pixelDataType = Type.GetTypeCode(fi.PixelType);
            m_cameraBitDepth = (fi.CameraSettings == null ? (byte)8 : (byte)fi.CameraSettings.BitDepth);
            int binning = (fi.CameraSettings == null ? 1 : fi.CameraSettings.Binning);
            int binning2 = binning * binning;
            // Saturation is the largest sum of binning² pixels at the camera bit depth, minus one.
            // For example, 12 bits with binning 2 gives 4096 * 4 - 1 = 16383; with no camera
            // settings it is 256 * 1 - 1 = 255.
            m_binnedCamSaturation = (1 << m_cameraBitDepth) * binning2 - 1;
            // RGB samples are read from plane 0 only, while other images read one plane per band,
            // so the cache depth is scaled by the band count to hold the same number of tiles.
            m_tileCache = (m_isRGB ? new TileCache(cacheDepth) : new TileCache(cacheDepth * m_samplesPerPixel));
            m_pixelSize = si.BaselineResolution;
            m_gridInfo = Utilities.MakeTileGridInfo(si, 0);
        }

        //--- Properties
        protected Byte ByteSatValue { get { return 0xff; } }
        protected UInt16 WordSatValue { get { return (UInt16)m_binnedCamSaturation; } }
        protected Int16 ShortSatValue { get { return (Int16)m_binnedCamSaturation; } }
        /// <summary>
        /// Virtual, so a derived class can return a nominal full scale different from saturation;
        /// by default it equals the saturation limit, so aboveNominal and saturated agree for
        /// UInt16 data.
        /// </summary>
        protected virtual UInt16 TargetFsValue { get { return (UInt16)m_binnedCamSaturation; } }
        protected DRALARENSlideInfo SlideInfo { get { return m_rdr.SlideInfo; } }

        //--- Public methods
        public Byte[] GetPixelSignals(FenteRia.PointD samplePos, out bool[] saturated)
        {
            int imageIndex;
            Point pixelXY;
            ConvertToImageCoords(samplePos, out imageIndex, out pixelXY);
            return m_isRGB ? GetPixelSignals_RGB(imageIndex, pixelXY, out saturated) : GetPixelSignals_BW(imageIndex, pixelXY, out saturated);
        }

        /// <summary>
        /// Always takes the 16-bit path, reading one plane per sample, and widens each value to
        /// int.
        /// </summary>
        public int[] GetPixelSignals16(FenteRia.PointD samplePos, out bool[] saturated, out bool[] aboveNominal)
        {
            int imageIndex;
            Point pixelXY;
            ConvertToImageCoords(samplePos, out imageIndex, out pixelXY);
            return GetPixelSignals16_RGB(imageIndex, pixelXY, out saturated, out aboveNominal);
        }


        //--- Private / protected methods
        private void ConvertToImageCoords(FenteRia.PointD samplePos, out int index, out Point xy)
        {
            var imageExtent = m_rdr.SlideInfo.ImageExtent;
            // A location outside the image extent throws ArgumentException instead of producing a
            // negative or out-of-grid tile index.
            if (!imageExtent.Contains(samplePos))
                throw new ArgumentException(String.Format("Location ({0}) is not within this image", samplePos));

            // Get index of relevant tile
            var tilePosition = imageExtent.Location;
            // Offset from the image origin is divided by the tile size and floored to get the tile
            // column and row. The remainder, divided by the pixel size and floored, gives the
            // pixel inside that tile. For example, with 100-unit tiles, a 0.5 pixel size and an
            // offset of (250, 130), this gives tile (2, 1) and pixel (100, 60).
            var dxy = samplePos - tilePosition;
            var txy = dxy / m_gridInfo.TileSize;
            var tsub = txy.Floor;
            var tindex = tsub.ToSize;

            // Compute pixel position within tile and return it
            var pxy = dxy - m_gridInfo.TileSize * tindex;
            var padj = pxy / m_pixelSize;
            xy = padj.ToPointD.Floor.ToPoint;
            // Row-major tile index: with a grid 4 tiles wide, tile (2, 1) gives 1 * 4 + 2 = 6.
            index = tindex.Height * m_gridInfo.ImageGrid.Width + tindex.Width;
        }

        private Byte[] GetPixelSignals_RGB(int index, Point xy, out bool[] saturated)
        {
            var tileSizeW = m_gridInfo.TileSizePixels.Width;
            // RGB samples are interleaved, so the byte offset is scaled by the sample count: pixel
            // (3, 2) in a 512-wide tile with 3 samples starts at (3 + 1024) * 3 = 3081.
            var p0 = ((xy.X + xy.Y * tileSizeW) * m_samplesPerPixel);
            var pixels = new Byte[m_samplesPerPixel];
            Buffer.BlockCopy(m_isTiled ? GetTile(index, 0) : GetImage(0), p0, pixels, 0, m_samplesPerPixel);
            saturated = pixels.Select(IsPixelSaturated).ToArray();
            return pixels;
        }

        private Byte[] GetPixelSignals_BW(int index, Point xy, out bool[] saturated)
        {
            var tileSizeW = m_gridInfo.TileSizePixels.Width;
            // Each band is its own plane of one byte per pixel, so the offset is not scaled.
            var p0 = (xy.X + xy.Y * tileSizeW);
            var pixels = new Byte[m_samplesPerPixel];
            saturated = new bool[m_samplesPerPixel];
            for (int i = 0; i < m_samplesPerPixel; i++)
            {
                Buffer.BlockCopy(m_isTiled ? GetTile(index, i) : GetImage(i), p0, pixels, i, 1);
                saturated[i] = (pixels[i] >= ByteSatValue);
                // The unmixed value overwrites the raw byte, but saturation is OR'd, so a band is
                // flagged if either value reaches 255.
                if (m_rdr.IsUnmixing)
                {
                    Buffer.BlockCopy(m_isTiled ? m_rdr.GetTile(0, index, i) : m_rdr.GetImage(0, i), p0, pixels, i, 1);
                    saturated[i] |= (pixels[i] >= ByteSatValue);
                }
            }
            return pixels;
        }

        private int[] GetPixelSignals16_RGB(int index, Point xy, out bool[] saturated, out bool[] aboveNominal)
        {
            var tileSizeW = m_gridInfo.TileSizePixels.Width;
            // Planes hold one 16-bit value per pixel, so the offset is doubled but not scaled by
            // the sample count.
            var pf = ((xy.X + xy.Y * tileSizeW) * sizeof(UInt16));
            saturated = new bool[m_samplesPerPixel];
            aboveNominal = new bool[m_samplesPerPixel];
            var retVal = new int[m_samplesPerPixel];
            for (int i = 0; i < m_samplesPerPixel; i++)
            {
                var bytes = m_isTiled ? GetTile(index, i) : GetImage(i);
                if (m_pixelDataType == TypeCode.UInt16)
                {
                    var pixels = new UInt16[1];
                    Buffer.BlockCopy(bytes, pf, pixels, 0, sizeof(UInt16));
                    saturated[i] = (pixels[0] >= WordSatValue);
                    aboveNominal[i] = (pixels[0] >= TargetFsValue);
                    retVal[i] = pixels[0];
                }
                else  // Int16
                {
                    var pixels = new Int16[1];
                    // The same two bytes are reinterpreted as signed and compared with the signed
                    // saturation limit.
                    Buffer.BlockCopy(bytes, pf, pixels, 0, sizeof(UInt16));
                    saturated[i] = (pixels[0] >= ShortSatValue);
                    aboveNominal[i] = (pixels[0] >= TargetFsValue);
                    retVal[i] = pixels[0];
                }

                // When unmixing, the value and both flags below replace the raw results entirely
                // rather than being combined with them.
                if (!m_rdr.IsUnmixing)
                    continue;

                // Get "unmixed" pixel value if this image is unmixed (typically not the case)
                bytes = m_isTiled ? m_rdr.GetTile(0, index, i) : m_rdr.GetImage(0, i);
                if (m_pixelDataType == TypeCode.UInt16)
                {
                    var pixels = new UInt16[1];
                    Buffer.BlockCopy(bytes, pf, pixels, 0, sizeof(UInt16));
                    saturated[i] = (pixels[0] >= WordSatValue);
                    aboveNominal[i] = (pixels[0] >= TargetFsValue);
                    retVal[i] = pixels[0];
                }
                else  // Int16
                {
                    var pixels = new Int16[1];
                    Buffer.BlockCopy(bytes, pf, pixels, 0, sizeof(UInt16));
                    saturated[i] = (pixels[0] >= ShortSatValue);
                    aboveNominal[i] = (pixels[0] >= TargetFsValue);
                    retVal[i] = pixels[0];
                }
            }
            return retVal;
        }

        /// <summary>
        /// Cache keys always use frame 0. On a miss, the raw tile is read and stored, so later
        /// queries within the same tile come from the cache.
        /// </summary>
        private Byte[] GetTile(int index, int plane)
        {
            // Get raw pixel data, from the cache if possible
            var buf = m_tileCache.Retrieve(0, index, plane);
            if (buf == null)
            {
                // Get data from file
                buf = m_rdr.GetRawTile(0, index, plane);
                m_tileCache.Store(0, index, plane, buf);
            }
            return buf;
        }

        /// <summary>
        /// An untiled image is cached as one whole plane under tile index 0.
        /// </summary>
        private Byte[] GetImage(int plane)
        {
            var buf = m_tileCache.Retrieve(0, 0, plane);
            if (buf == null)
            {
                buf = m_rdr.GetRawImage(0, plane);
                m_tileCache.Store(0, 0, plane, buf);
            }
            return buf;
        }
        
        /// <summary>
        /// Used by the RGB path; an 8-bit sample counts as saturated only at 255.
        /// </summary>
        private bool IsPixelSaturated(Byte p)
        {
            return (p >= ByteSatValue);
        }
    }
}
