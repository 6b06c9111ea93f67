using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Cyvirel.ImageMath;
using System.IO;
using LibTIFF;
using Mango.Tiff;

namespace PelbeTor
{
    /// <summary>
    /// Class for reading tiff images and associated meta data from a DRALAREN file
    /// </summary>
    public class PelbeTorReader : IPelbeTorImageProvider, IDisposable
    {
        /// <summary>
        /// Built from the open TIFF in the constructor and never replaced, so later property reads
        /// of it need no null guard.
        /// </summary>
        readonly DRALARENSlideInfo m_slideInfo;
        Tiff m_reader;
        TileCache m_cache;
        protected PlaneUnmixer m_planeUnmixer;
        protected VirtualTileLocator m_virtualLocator;
        UnmixingDescription m_unmixInfo;

        /// <summary>
        /// Creates a new PelbeTorReader for reading tiff data
        /// </summary>
        /// <param name="path">Path to the DRALAREN file</param>
        /// <param name="cacheDepth">Number of tiles to store in the cache during reads</param>
        public PelbeTorReader(string path, int cacheDepth = 200)
        {
            // Opening comes before everything else because the slide info, cache and virtual
            // locator all read from this handle.
            m_reader = Tiff.Open(path, "r");

            m_slideInfo = new DRALARENSlideInfo(m_reader);
            m_cache = new TileCache(cacheDepth);
            m_virtualLocator = new VirtualTileLocator(m_slideInfo);
        }

        /// <summary>
        /// Get the tiff metadata for the slide
        /// </summary>
        public DRALARENSlideInfo SlideInfo { get { return m_slideInfo; } }

        /// <summary>
        /// Get the number of directories in this tiff
        /// </summary>
        public int NumberOfDirectories { get { return m_reader.NumberOfDirectories; } }

        /// <summary>
        /// Gets baseline bit depth of the tiff
        /// </summary>
        public int BaselineBitDepth
        {
            get
            {
                // Band 0 of the first frame is taken as the baseline; an empty band list or
                // missing frame table throws instead of returning a depth.
                if (m_slideInfo != null && m_slideInfo.NumberOfBands>0 && m_slideInfo.FrameInfo!=null)
                    if (m_slideInfo.FrameInfo[0]!=null)
                        return m_slideInfo.FrameInfo[0].BitsPerSample;

                throw new InvalidOperationException("Invalid Tiff file");
            }
        }

        /// <summary>
        /// Set unmixing parameters for the reader
        /// </summary>
        public UnmixingDescription UnmixingParameters
        {
            set
            {
                // Setting the same description again keeps the current unmixer and its cached
                // tiles.
                if (m_unmixInfo == value)
                    return;

                if (value == null)
                {
                    m_planeUnmixer = null;
                }
                else
                {
                    // Both lambdas read from the file directly, so the unmixer gets raw bands and
                    // never reaches back into its own output.
                    Func<int, int, int, byte[]> retrieveRawTileFunc = (pyramidLayerNdx, tileNdx, bandNdx) => ReadRawTile(pyramidLayerNdx, tileNdx, bandNdx);
                    Func<int, int, byte[]> retrieveRawStripedFunc = (pyrmaidLayerNdx, bandNdx) => FillStripedImage(pyrmaidLayerNdx, bandNdx);
                    m_planeUnmixer = new PlaneUnmixer(value, m_cache, m_slideInfo, retrieveRawTileFunc, retrieveRawStripedFunc);
                }

                // The shared cache holds either raw or unmixed tiles under the same keys, so it
                // must be emptied whenever the mode changes or stale data would be returned.
                m_cache.Clear();
                m_unmixInfo = value;
            }
        }

        /// <summary>
        /// Returns true if the reader has been set up for unmixing
        /// </summary>
        public bool IsUnmixing { get { return m_planeUnmixer != null; } }

        /// <summary>
        /// Dispose of the tiff reader
        /// </summary>
        public void Dispose()
        {
            if (m_reader != null)
                m_reader.Dispose();
            m_reader = null;
        }

        /// <summary>
        /// Get the rendered tile at the given layer, tile index and band index
        /// The tile will be unmixed if unmixing is enabled
        /// </summary>
        /// <param name="pyramidLayerNdx">Index of the pyramid layer</param>
        /// <param name="tileNdx">Index of the tile in the layer</param>
        /// <param name="bandNdx">Index of the band to be read</param>
        /// <returns>A byte array containing the image data</returns>
        public byte[] GetTile(int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            if (pyramidLayerNdx < 0 || tileNdx < 0 || bandNdx < 0)
                throw new ArgumentOutOfRangeException("Invalid value for index");

            // A cache hit is returned as is; the cache is cleared when unmixing changes, so a hit
            // matches the current mode.
            byte[] data = m_cache.Retrieve(pyramidLayerNdx, tileNdx, bandNdx);
            if (data != null) return data;
            if (m_planeUnmixer!=null)
            {
                return m_planeUnmixer.ReadAndCacheTile(pyramidLayerNdx, tileNdx, bandNdx);
            }

            return ReadAndCacheRawTile(pyramidLayerNdx, tileNdx, bandNdx);
        }

        /// <summary>
        /// Get the unrendered tile at the given layer, tile index and band index
        /// The tile will not be unmixed even if unmixing is enabled
        /// </summary>
        /// <param name="pyramidLayerNdx">Index of the pyramid layer</param>
        /// <param name="tileNdx">Index of the tile in the layer</param>
        /// <param name="bandNdx">Index of the band to be read</param>
        /// <returns>A byte array containing the image data</returns>
        public byte[] GetRawTile(int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            if (pyramidLayerNdx < 0 || tileNdx < 0 || bandNdx<0)
                throw new ArgumentOutOfRangeException("Invalid value for index");

            // Do not unmix
            return ReadRawTile(pyramidLayerNdx, tileNdx, bandNdx);
        }

        /// <summary>
        /// Gets the rendered image of the band with the given layer index and band index.
        /// The image will be unmixed if unmixing is enabled
        /// </summary>
        /// <param name="pyramidLayerNdx"></param>
        /// <param name="bandNdx"></param>
        /// <returns>Data array of the band that contains the image. Format is the same as the tiled files</returns>
        public virtual byte[] GetImage(int pyramidLayerNdx, int bandNdx)
        {
            return FillImage(pyramidLayerNdx, bandNdx, false);
        }

        /// <summary>
        /// Gets the unrendered image of the band with the given layer index and band index.
        /// The image will not be unmixed even if unmixing is enabled
        /// </summary>
        /// <param name="pyramidLayerNdx"></param>
        /// <param name="bandNdx"></param>
        /// <returns>Data array of the band that contains the image. Format is the same as the tiled files</returns>
        public byte[] GetRawImage(int pyramidLayerNdx, int bandNdx)
        {
            // Do not unmix
            return FillImage(pyramidLayerNdx, bandNdx, true);
        }

        /// <summary>
        /// Get the image data for a given plane. If tiled, assembles the image
        /// from the tiles. Unless raw data is requested or unmixing is disabled,
        /// a striped plane is returned unmixed.
        /// </summary>
        /// <param name="pyramidLayerNdx"></param>
        /// <param name="bandNdx"></param>
        /// <param name="raw"></param>
        /// <returns>Byte array</returns>
        byte[] FillImage(int pyramidLayerNdx, int bandNdx, bool raw)
        {
            if (pyramidLayerNdx < 0 || bandNdx < 0)
                throw new ArgumentOutOfRangeException("Invalid value for index");

            int frameNumber = m_slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];
            // The byte count per pixel here is rounded down, e.g. 3 samples at 8 bits gives 3
            // bytes.
            int samplesSizeInBytes = checked(frameInfo.SamplesPerPixel * frameInfo.BitsPerSample) / 8;
            byte[] data = new byte[checked(frameInfo.Length * frameInfo.Width * samplesSizeInBytes)];

            // If there is no unmixing then just fill the image and return 
            if (m_planeUnmixer == null || raw)
            {
                FillImage(frameNumber, frameInfo, data);
            }
            else
            {
                // Unmixing whole planes is only supported for striped frames; tiled frames must be
                // unmixed one tile at a time through GetTile.
                if (frameInfo.IsTiled)
                    throw new NotImplementedException("Why would anyone want to fetch a tiled image without not getting back a single tile?");

                // The buffer allocated above is discarded here; the unmixer returns its own plane.
                data = m_planeUnmixer.FillStripedImage(pyramidLayerNdx, bandNdx);
            }
            return data;
        }

        /// <summary>
        /// Gets the thumbnail image, if present, from the tiff file
        /// </summary>
        /// <returns>Array of thumbnail image data</returns>
        public byte[,,] GetThumbnail()
        {
            return ReadFrameAsRgbImage(m_slideInfo.ThumbnailFrameIndex);
        }

        /// <summary>
        /// Gets the overview image, if present, from the tiff file
        /// </summary>
        /// <returns>Array of overview image data</returns>
        public byte[,,] GetOverviewImage()
        {
            // Index 0 is treated as absent, since an index of zero or less yields null rather than
            // a read.
            if (m_slideInfo.OverviewFrameIndex <= 0)
                return null;
            return ReadFrameAsRgbImage(m_slideInfo.OverviewFrameIndex);
        }

        /// <summary>
        /// Gets the label image, if present, from the tiff file
        /// </summary>
        /// <returns>Array of label image data</returns>
        public byte[,,] GetLabelImage()
        {
            if (m_slideInfo.LabelFrameIndex <= 0)
                return null;
            return ReadFrameAsRgbImage(m_slideInfo.LabelFrameIndex);
        }

        /// <summary>
        /// Get a raw tile from this tiff and store it in the cache
        /// </summary>
        /// <param name="pyramidLayerNdx"></param>
        /// <param name="tileNdx"></param>
        /// <param name="bandNdx"></param>
        /// <returns></returns>
        byte[] ReadAndCacheRawTile(int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            byte[] data = ReadRawTile(pyramidLayerNdx, tileNdx, bandNdx);
            m_cache.Store(pyramidLayerNdx, tileNdx, bandNdx, data);
            return data;
        }

        byte[] ReadRawTile(int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            byte[] result = null;
            ReadTileIntoBuffer(ref result, pyramidLayerNdx, tileNdx, bandNdx);
            return result;
        }

        /// <summary>
        /// Reads the contents of the given tile into the given buffer if supplied
        /// or if the buffer is not supplied allocates a buffer of the right size.
        /// </summary>
        public void ReadTileIntoBuffer(ref byte[] result, int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            int frameNumber = m_slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];
            if (!frameInfo.IsTiled)
                throw new InvalidOperationException("ReadTileIntoBuffer called on striped")
                    ;
            // Bits are rounded up to whole bytes, e.g. 12 bits per sample with 1 sample gives a
            // pixel depth of 2.
            int pixelDepth = checked(frameInfo.SamplesPerPixel * ((frameInfo.BitsPerSample + 7) / 8));
            int tileSize = checked(frameInfo.TileLength * frameInfo.TileWidth * pixelDepth);
            if (result == null)
                result = new byte[tileSize];
            // The size check compares against the computed tile size; the buffer is reused only
            // when it matches exactly.
            if (result.Length != tileSize)
                throw new ArgumentException(
                                    string.Format("Buffer is the wrong size: expected {0}, given {1}", result.Length, tileSize));
            // The directory must be selected before the tile read, because the reader keeps one
            // current directory shared by all calls.
            m_reader.SetDirectory(frameNumber);
            m_reader.ReadEncodedTile(tileNdx, result, tileSize);
            Size bufferSize = new Size(frameInfo.Width, frameInfo.Length);
            // the tiling structure will always be square at every layer. So there's 
            // no point in recalculating it for each tile
            Size tileSpan = frameInfo.TileSize;
            // dividing image size by tile size gives size of tile 'matrix'
            Size tileMatrixSize = bufferSize.DivideUp(tileSpan);
            // and we can determine where the bottom right of the tile should be.
            Size tileBottomRight = new Size(tileNdx % tileMatrixSize.Width, tileNdx / tileMatrixSize.Width).MultiplyBy(tileSpan) + tileSpan;
            // if the bottom right of this tile is outside the extent of the larger image
            if ((tileBottomRight.Width > bufferSize.Width || tileBottomRight.Height > bufferSize.Height))
            {
                // Duplicate the last row and column of the image where necessary at the edges to
                // make up the edges of the tile.
                // For this to work we need to assume that the tile is at least a full tile square and is
                // right adjacent to the correct row/column in the image.
                int lineDepth = pixelDepth * tileSpan.Width;
                if (tileBottomRight.Width > bufferSize.Width)
                {
                    // Byte offset of the first column past the image, e.g. (256 - 24) * pixelDepth
                    // for the example above.
                    int rightEdgeOfImageForThisTileOffset = (tileSpan.Width - (tileBottomRight.Width - bufferSize.Width)) * pixelDepth;
                    int bytesToCopyForEachRow = lineDepth - rightEdgeOfImageForThisTileOffset;
                    for (int y = 0; y < tileSpan.Height; y++)
                    {
                        int lineStart = (y * lineDepth) + rightEdgeOfImageForThisTileOffset;
                        // Copies cycle through the bytes of the last real pixel, so each padding
                        // pixel repeats it sample by sample.
                        int sourcePos = (lineStart - pixelDepth);
                        int pixelOffset = 0;
                        for (int x = 0; x < bytesToCopyForEachRow; x++)
                        {
                            result[lineStart + x] = result[sourcePos + pixelOffset];
                            pixelOffset = (pixelOffset + 1) % pixelDepth;
                        }
                    }
                }
                // Runs after the column padding so that padded rows copy an already widened last
                // line.
                if (tileBottomRight.Height > bufferSize.Height)
                {
                    int offLastLine = tileSpan.Height - (tileBottomRight.Height - bufferSize.Height);
                    for (int line = offLastLine; line < tileSpan.Height; line++)
                    {
                        // Every padding row copies the last real row, which sits at offLastLine -
                        // 1.
                        Buffer.BlockCopy(result, ((offLastLine - 1) * lineDepth), result, line * lineDepth, lineDepth);
                    }
                }
            }
        }

        byte[] FillStripedImage(int pyramidLayerNdx, int bandNdx)
        {
            int frameNumber = m_slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];
            if (frameInfo.IsTiled)
                throw new InvalidOperationException("BUG: Trying to fill a striped image incorrectly into a buffer");

            // Unlike the rendered plane size above, this rounds bits up to whole bytes per sample.
            int samplesSizeInBytes = checked(frameInfo.SamplesPerPixel * ((frameInfo.BitsPerSample + 7) / 8));
            byte[] bytes = new byte[checked(frameInfo.Length * frameInfo.Width * samplesSizeInBytes)];

            FillImage(frameNumber, frameInfo, bytes);
            return bytes;
        }

        /// <summary>
        /// Reads the given frame and converts it to image data array.
        /// Throws an exception if the frame is not suitable, that is, if
        /// the data is not RGB 8 bit data
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <returns></returns>
        public byte[,,] ReadFrameAsRgbImage(int frameNumber)
        {
            PelbeTorInfo frameInfo = checkForRgbData(frameNumber);
            byte[,,] result = new byte[frameInfo.Length, frameInfo.Width, 3];
            FillImage(frameNumber, frameInfo, result);
            return result;
        }

        /// <summary>
        /// Reads the given frame and converts it to image data array.
        /// Throws an exception if the frame is not suitable, that is, if
        /// the data is not 8 bit grayscale data
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <returns></returns>
        public byte[,] ReadFrameAsMonoImage(int frameNumber)
        {
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];

            if (frameInfo.Photometric != PhotometricType.MINISBLACK || frameInfo.SamplesPerPixel != 1 || frameInfo.BitsPerSample != 8)
                throw new InvalidDataException(string.Format("Data in directory {0} is not Grayscale (maybe an RGB image)", frameNumber));

            byte[,] result = new byte[frameInfo.Length, frameInfo.Width];
            FillImage(frameNumber, frameInfo, result);
            return result;
        }

        /// <summary>
        /// Returns an array with the contents of the specified frame.
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <returns></returns>
        public byte[] ReadFrame(int frameNumber)
        {
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];

            int samplesSizeInBytes = checked(frameInfo.SamplesPerPixel * frameInfo.BitsPerSample) / 8;
            byte[] result = new byte[checked(frameInfo.Length * frameInfo.Width * samplesSizeInBytes)];

            FillImage(frameNumber, frameInfo, result);
            return result;
        }

        PelbeTorInfo checkForRgbData(int frameNumber)
        {
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frameNumber];

            if (frameInfo.Photometric != PhotometricType.RGB || frameInfo.SamplesPerPixel != 3 || frameInfo.BitsPerSample != 8)
                throw new InvalidDataException(string.Format("Data in directory {0} is not RGB (maybe an Grayscale image).",
                                    frameNumber));
            return frameInfo;
        }

        protected void FillImage(int frameNumber, PelbeTorInfo frameInfo, Array image)
        {
            if (frameInfo.IsTiled)
            {
                FillTiledImage(frameNumber, frameInfo, image);
            }
            else {
                FillStripedImage(frameNumber, frameInfo, image);
            }
        }

        void FillTiledImage(int frameNumber, PelbeTorInfo frameInfo, Array image)
        {
            // All tile reads below use this directory and the reader's own tile geometry rather
            // than frameInfo.
            m_reader.SetDirectory(frameNumber);

            byte[] tile = new byte[m_reader.TileSize];

            Size tileSize = new Size(m_reader.TileWidth, m_reader.TileLength);
            // Tile count per axis, rounded up so partly covered edge tiles are included.
            Size tilesize = DrawingUtil.DivideUp(new Size(m_reader.ImageWidth, m_reader.ImageLength), tileSize);

            for (int y = 0; y < tilesize.Height; y++)
            {
                for (int x = 0; x < tilesize.Width; x++)
                {
                    int ndx = y * tilesize.Width + x;

                    m_reader.ReadEncodedTile(ndx, tile, m_reader.TileSize);

                    Point point = new Point(x * m_reader.TileLength, y * m_reader.TileWidth);
                    Rectangle rect = new Rectangle(point, tileSize);


                    var asByteArray = image as byte[];
                    if (asByteArray != null)
                    {
                        Size bufferSize = new Size(frameInfo.Width, frameInfo.Length);
                        // Samples of fewer than 8 bits still take a whole byte each in the
                        // destination.
                        int pixelDepth = (frameInfo.BitsPerSample + 7) / 8; // round up to bytes
                        Insert.Region(asByteArray, tile, bufferSize, pixelDepth * frameInfo.SamplesPerPixel, rect);
                    }
                    else if (image is byte[,])
                    {
                        Insert.Region((byte[,])image, tile, rect);
                    }
                    else
                    {
                        Insert.Region((byte[,,])image, tile, rect);
                    }
                }
            }
        }

        void FillStripedImage(int frameNumber, PelbeTorInfo frameInfo, Array image)
        {
            var rowsPerStrip = frameInfo.RowsPerStrip;
            // Rounds up so a final partial strip is counted, e.g. 1000 rows at 64 per strip gives
            // 16 strips.
            int totalStrips = (frameInfo.Length + rowsPerStrip - 1) / rowsPerStrip;

            int pixelDepth = frameInfo.BitsPerSample / 8;
            int lineDepth = checked(frameInfo.Width * frameInfo.SamplesPerPixel * pixelDepth);

            m_reader.SetDirectory(frameNumber);
            byte[] strip = new byte[checked(lineDepth * frameInfo.RowsPerStrip)];

            // Read each strip and copy into the large array
            for (int strip_i = 0; strip_i != totalStrips; ++strip_i)
            {
                // Only the last strip may be short; all others hold exactly rowsPerStrip lines.
                int numBytesInStrip = checked(((strip_i != totalStrips - 1) ? rowsPerStrip : frameInfo.Length - (strip_i * rowsPerStrip)) * lineDepth);
                if (numBytesInStrip < 0 || numBytesInStrip > strip.Length)
                    throw new InvalidDataException(string.Format("Strip {0} in directory {1} has an invalid size", strip_i, frameNumber));
                m_reader.ReadEncodedStrip(strip_i, strip, numBytesInStrip);

                // The offset uses the full strip buffer length, which works because every strip
                // before the last is full size.
                Buffer.BlockCopy(strip, 0, image, checked(strip_i * strip.Length), numBytesInStrip);
            }
        }
        public List<byte[]> GetStripOrTileByteData(VirtualTileLocation virtualTileLocation, IEnumerable<int> visibleBands)
        {
            int pyramidLayer = virtualTileLocation.PyramidLayer;
            Size expectedStripOrTileSize = m_virtualLocator.GetPyramidStripOrTileSize(pyramidLayer);
            return visibleBands.Select(j => GetTileOrStripDataAsByteArray(pyramidLayer, virtualTileLocation.TileIndex, j, expectedStripOrTileSize)).ToList();
        }

        private byte[] GetTileOrStripDataAsByteArray(int pyramidLayer, int tileIndex, int visibleBandIndex, Size expectedStripOrTileSize)
        {
            // Band 0 decides tiled versus striped for all bands of the layer.
            int frame = m_slideInfo.GetFrameIndex(pyramidLayer, 0);
            PelbeTorInfo frameInfo = m_slideInfo.FrameInfo[frame];

            byte[] tileOrStripImageData = frameInfo.IsTiled ? GetTile(pyramidLayer, tileIndex, visibleBandIndex) : GetImage(pyramidLayer, visibleBandIndex);
            AssertCorrectDimensions(tileOrStripImageData, frameInfo, expectedStripOrTileSize);
            return tileOrStripImageData;
        }

        private void AssertCorrectDimensions(byte[] tileOrStripImageData, PelbeTorInfo frameInfo, Size expectedStripOrTileSize)
        {
            // Byte depth here is rounded down, matching the plane size in FillImage.
            int depth = frameInfo.SamplesPerPixel * frameInfo.BitsPerSample / 8;
            if (tileOrStripImageData.Length != expectedStripOrTileSize.Width * expectedStripOrTileSize.Height * depth)
            {
                string message = $"Unexpected number of pixels got: {tileOrStripImageData.Length}, expected: {expectedStripOrTileSize.Width} {expectedStripOrTileSize.Height} based on the previously tested virtual tile size";
                throw new ArgumentException(message);
            }
        }
    }
}
