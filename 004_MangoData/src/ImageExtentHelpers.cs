/*
 * Extension methods that read one band of a pyramid layer from a PelbeTorReader. Each returns the
 * pixels together with their physical extent, cropped to a requested rectangle. The byte method
 * checks the file type, a bit depth of at most 8, overlap with the image and the layer index. It
 * then either reads the whole frame or assembles just the tiles that cover the request. The word
 * method, for other bit depths, reads the whole frame and copies its raw bytes into a 16-bit
 * array. The point method reads a 2×2 area and returns its top-left sample.
 */
using System;
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;
using PelbeTor;

namespace Mango.Data
{
    public static class ImageExtentHelpers
    {
        public static MonoImageWithExtent<byte> GetImageBand(this PelbeTorReader reader,  int pyramidLayerNdx, int bandNdx, RectangleD requestSampleExtent)
        {
            DRALARENSlideInfo si = reader.SlideInfo;
            if (si.Type == DRALARENFileType.pft_simpleRGB || si.Type == DRALARENFileType.pft_wholeSlideBF)
                throw new InvalidOperationException("Reading band data is not allow for Rgb or Ise images");
            if (reader.BaselineBitDepth > 8)
                throw new InvalidOperationException("Reading band data is not allow image with bit depth greater than 8.");

            // Extents that lie entirely outside the image are rejected here, before any frame or
            // tile is read.
            if (!requestSampleExtent.IntersectsWith(si.ImageExtent))
                throw new ArgumentException("Request extent does not intersect with slide image extent.");

            si.ValidatePyramidLayer(pyramidLayerNdx);

            int frameNdx = si.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frame = si.FrameInfo[frameNdx];

            if (!frame.IsTiled)
                // the simple way.
                return getMonoImage(reader, pyramidLayerNdx, bandNdx, requestSampleExtent);
            else
                // this is where life gets tricky.
                return getMonoImageByTile(reader, pyramidLayerNdx, bandNdx, requestSampleExtent);
        }

        public static byte GetImageBandAtPoint(this PelbeTorReader reader, int pyramidLayerNdx, int bandNdx, PointD requestPoint)
        {
            // The 2×2 size is in extent units, not pixels; element [0, 0] of the cropped result is
            // the sample nearest the requested point's corner.
            return reader.GetImageBand(pyramidLayerNdx, bandNdx,
                new RectangleD(requestPoint, new SizeD(2, 2))).Image[0, 0];
        }

        static MonoImageWithExtent<byte> getMonoImage(PelbeTorReader reader, int pyramidLayerNdx, int bandNdx, RectangleD requestSampleExtent)
        {
            var si = reader.SlideInfo;
            int frameNdx = si.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frame = si.FrameInfo[frameNdx];
            double pixelScale = si.GetPixelScale(pyramidLayerNdx);

            // The whole frame is read even when the request is small; cropping happens afterwards.
            byte[,] img = reader.ReadFrameAsMonoImage(frameNdx);
            // The extent is the frame's pixel size times the layer's pixel scale, placed at the
            // image origin, e.g. a 1000×800 frame at scale 4 covers 4000×3200.
            var result = (new MonoImageWithExtent<byte>
            {
                Image = img,
                Extent = new RectangleD(si.ImageExtent.Location,
                                        new SizeD(frame.Width, frame.Length) * pixelScale)
            }).Crop(requestSampleExtent);

            return result;
        }

        static MonoImageWithExtent<byte> getMonoImageByTile(PelbeTorReader reader, int pyramidLayerNdx, int bandNdx, RectangleD requestSampleExtent)
        {
            var si = reader.SlideInfo;

            // Only the tiles that overlap the request are read, into one buffer that is then
            // cropped to the exact extent.
            var tileGrid = PelbeTor.Utilities.MakeTileGridInfo(si, pyramidLayerNdx);
            Size tileSize = tileGrid.TileSizePixels;
            Rectangle tileGridViewPortInfo = PelbeTor.Utilities.TileGridExtentForSample(tileGrid, si, requestSampleExtent);

            PointD loc = si.ImageExtent.Location; //upper left corner point of image

            // TileSize is a tile's size in extent units and TileSizePixels its size in pixels, so
            // the extent starts at the image origin plus the first covered tile's offset.
            RectangleD resultExtent = new RectangleD(loc + (tileGrid.TileSize * new Size(tileGridViewPortInfo.Location)), tileGrid.TileSize * tileGridViewPortInfo.Size);
            Size resultSize = tileSize.MultiplyBy(tileGridViewPortInfo.Size);

            byte[,] result = new byte[resultSize.Height, resultSize.Width];
            for (int  rowCount = 0; rowCount != tileGridViewPortInfo.Height; rowCount++)
                for (int colCount = 0; colCount != tileGridViewPortInfo.Width; colCount++)
                {
                    int rowIndex = rowCount + tileGridViewPortInfo.Top;
                    int colIndex = colCount + tileGridViewPortInfo.Left;
                    // Tiles are numbered row by row across the full image grid, e.g. with a grid
                    // 10 tiles wide, row 2 and column 3 give index 23.
                    int tileIndex = rowIndex * (tileGrid.ImageGrid.Width) + colIndex;

                    byte[] tileData = reader.GetTile(pyramidLayerNdx, tileIndex, bandNdx);

                    // Each tile goes at its pixel offset within the buffer, counted from the first
                    // covered tile.
                    Point offset = new Point(colCount * tileSize.Width, rowCount * tileSize.Height);
                    Insert.Region(result, tileData, new Rectangle(offset, tileSize));
                }

            var tileArrayResult = new MonoImageWithExtent<byte> { Image = result, Extent = resultExtent };
            return tileArrayResult.Crop(requestSampleExtent);
        }

        public static MonoImageWithExtent<ushort> GetImageBandWord(this PelbeTorReader reader, int pyramidLayerNdx, int bandNdx, RectangleD requestSampleExtent)
        {
            DRALARENSlideInfo si = reader.SlideInfo;
            if (si.Type == DRALARENFileType.pft_simpleRGB || si.Type == DRALARENFileType.pft_wholeSlideBF)
                throw new InvalidOperationException("Reading band data is not allow for Rgb or Ise images");
            // Only a depth of exactly 8 is rejected here; any other depth is read as 16-bit words.
            if (reader.BaselineBitDepth == 8)
                throw new InvalidOperationException("");

            if (!requestSampleExtent.IntersectsWith(si.ImageExtent))
                throw new ArgumentException("Request extent does not intersect with slide image extent.");

            si.ValidatePyramidLayer(pyramidLayerNdx);

            int frameNdx = si.GetFrameIndex(pyramidLayerNdx, bandNdx);
            PelbeTorInfo frame = si.FrameInfo[frameNdx];
            double pixelScale = si.GetPixelScale(pyramidLayerNdx);

            //  get raw word data and bitpack into a 16 bit image
            byte[] imgBytes = reader.ReadFrame(frameNdx);
            ushort[,] img16 = new ushort[frame.Length, frame.Width];
            // BlockCopy copies the bytes in the machine's byte order and throws if the frame holds
            // more bytes than Length × Width × 2.
            System.Buffer.BlockCopy(imgBytes, 0, img16, 0, imgBytes.Length);

            var result = (new MonoImageWithExtent<ushort>
            {
                Image = img16,
                Extent = new RectangleD(si.ImageExtent.Location,
                                        new SizeD(frame.Width, frame.Length) * pixelScale)
            }).Crop(requestSampleExtent);

            return result;
        }
    }
}
