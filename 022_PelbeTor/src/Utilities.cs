/*
 * Extension helpers that map slide regions onto pyramid tile grids, read the covered tiles into
 * rows of fields, and turn those rows into new single-band builders or per-sample value ranges.
 * ExtractImage drives the main path: for each band it calls ExtractBuilder, which gets its rows
 * from ExtractImageRows, which in turn uses MakeTileGridInfo and TileGridExtentForPixels to find
 * the tiles. The builders are then handed, with any overview and label frames, to an assembler
 * that writes one output file. The remaining helpers write placeholder min/max and validation
 * tags, close TIFF directories, and choose the .NET type code for pixel samples.
 */
using FenteRia;
using PelbeTor.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelbeTor
{
   public static class Utilities
   {
      /// <summary>
      /// Pushes the info's tags into the tiff and then closes out the directory, so the tags land
      /// in the directory that gets written.
      /// </summary>
      public static void PushAndCheckpoint(
          this TiffInfo info,
          Mango.Tiff.Tiff tiff)
      {
         info.PushTo(tiff);
         CheckpointAndWriteDirectory(tiff);
      }

      /// <summary>
      /// Checkpoints the current directory before writing it; the two calls always run in this
      /// order.
      /// </summary>
      public static void CheckpointAndWriteDirectory(this Mango.Tiff.Tiff tiff)
      {
         tiff.CheckpointDirectory();
         tiff.WriteDirectory();
      }

      /// <summary>
      /// Sets placeholder min/max sample values first, then the placeholder validation code.
      /// </summary>
      public static void SetPlaceholders(
          this PelbeTorInfo info)
      {
         SetPlaceholderMinMax(info);
         SetPlaceholderValidation(info);
      }

      public static void SetPlaceholderValidation(
          this PelbeTorInfo info)
      {
         info.ValidationCode = Resources.v30haykta3;
      }

      /// <summary>
      /// Each sample gets the same fixed range: with three samples per pixel, SMinSampleValue is
      /// [10, 10, 10] and SMaxSampleValue is [200, 200, 200].
      /// </summary>
      public static void SetPlaceholderMinMax(
          this TiffInfo info)
      {
         var minValues = new double[info.SamplesPerPixel];
         minValues.AssignAll(10.0);
         var maxValues = new double[info.SamplesPerPixel];
         maxValues.AssignAll(200.0);
         info.SMinSampleValue = minValues;
         info.SMaxSampleValue = maxValues;
      }

      /// <summary>
      /// Finds the frame for band 0 of a layer: layer 0 is always frame 0; other layers step by
      /// NumberOfBands, plus one unless the slide is a memory-mask type. With 3 bands at layer 2, a
      /// memory mask gives frame 6, any other type frame 7.
      /// </summary>
      public static PelbeTorInfo FrameInfoForFirstBand(
          this DRALARENSlideInfo slideInfo,
          int pyramidLayer)
      {
         return pyramidLayer == 0 ?
             slideInfo.FrameInfo[0] :
             slideInfo.FrameInfo[
                slideInfo.Type == DRALARENFileType.pft_wholeSlideMemMask ?
                    pyramidLayer * slideInfo.NumberOfBands :
                    pyramidLayer * slideInfo.NumberOfBands + 1];
      }

      /// <summary>
      /// Builds the grid from band 0's frame at the given layer; the first size is a tile's extent
      /// in sample units, which is its pixel size times the layer's pixel scale.
      /// </summary>
      public static TileGridInfo MakeTileGridInfo(
          this DRALARENSlideInfo slideInfo,
          int pyramidLayerNdx)
      {
         var frameInfo =
             slideInfo.FrameInfo[slideInfo.GetFrameIndex(pyramidLayerNdx, 0)];
         var scale = slideInfo.GetPixelScale(pyramidLayerNdx);
         var size = frameInfo.PixelSize;
         // A tiled frame gets a grid of tile counts rounded up, so partial edge tiles are
         // included.
         if (frameInfo.IsTiled)
         {
            var tileSize = frameInfo.TileSize;
            return new TileGridInfo(new SizeD(tileSize) * scale, tileSize,
                       size.DivideUp(tileSize));
         }
         // An untiled frame is treated as a single tile covering the whole image.
         return new TileGridInfo(new SizeD(size) * scale, size, new Size(1, 1));
      }

      /// <summary>
      /// Converts a sample-space extent into tile indices, measured from the slide's ImageExtent
      /// origin, and bounds the result to the grid.
      /// </summary>
      public static Rectangle TileGridExtentForSample(this TileGridInfo tileInfo,
                                                      DRALARENSlideInfo slideInfo,
                                                      RectangleD extent)
      {
         // validate bounds and clip to fit.
         var area = slideInfo.ImageExtent;
         var topLeft = (extent.Location - area.Location) / tileInfo.TileSize;
         var bottomRight = (extent.Corner - area.Location) / tileInfo.TileSize;

         var imageBounds = new Range<int>(0, tileInfo.ImageGrid.Height);
         var tileBounds = new Range<int>(0, tileInfo.ImageGrid.Width);

         // Start edges are cast to int, end edges use Math.Ceiling, so any tile the extent only
         // partly covers is still included.
         var left = tileBounds.Bound((int)topLeft.ToPointD.X);
         var top = imageBounds.Bound((int)topLeft.ToPointD.Y);
         var right = tileBounds.Bound((int)Math.Ceiling(bottomRight.ToPointD.X));
         var bottom = imageBounds.Bound((int)Math.Ceiling(bottomRight.ToPointD.Y));

         return new Rectangle(left, top, right - left, bottom - top);
      }

      /// <summary>
      /// Same tile selection as TileGridExtentForSample, but the extent is already in layer pixels,
      /// so no origin shift or scaling is applied.
      /// </summary>
      public static Rectangle TileGridExtentForPixels(this TileGridInfo tileInfo,
                                                      Rectangle extent)
      {
         var topLeft = extent.Location.DivideBy(tileInfo.TileSizePixels);
         var bottomRight =
            extent.Corner().DivideUp(tileInfo.TileSizePixels);

         var imageBounds = new Range<int>(0, tileInfo.ImageGrid.Height);
         var tileBounds = new Range<int>(0, tileInfo.ImageGrid.Width);

         var left = tileBounds.Bound(topLeft.X);
         var top = imageBounds.Bound(topLeft.Y);
         var right = tileBounds.Bound(bottomRight.X);
         var bottom = imageBounds.Bound(bottomRight.Y);

         return new Rectangle(left, top, right - left, bottom - top);
      }

      /// <summary>
      /// Converts a sample-space rectangle into layer pixels: with an ImageExtent origin of 1000, a
      /// request location of 5000 and a pixel scale of 4, the pixel location is 1000.
      /// </summary>
      public static Rectangle GetImageExtent(this PelbeTorReader reader,
                                             RectangleD requestSampleRect,
                                             int pyramidLayerNdx)
      {
         var slideInfo = reader.SlideInfo;
         var scale = slideInfo.GetPixelScale(pyramidLayerNdx);

         var area = slideInfo.ImageExtent;

         var roi = ((requestSampleRect.Location - area.Location) / scale).ToPointD.ToPoint;
         var roiSize = (requestSampleRect.Size / scale).ToSize;

         return new Rectangle(roi, roiSize);
      }

      /// <summary>
      /// Same conversion as the reader overload, taking the slide info directly.
      /// </summary>
      public static Rectangle GetImageExtent(this DRALARENSlideInfo slideInfo,
                                             RectangleD requestSampleRect,
                                             int pyramidLayerNdx)
      {
         var scale = slideInfo.GetPixelScale(pyramidLayerNdx);

         var area = slideInfo.ImageExtent;

         var roi = ((requestSampleRect.Location - area.Location) / scale).ToPointD.ToPoint;
         var roiSize = (requestSampleRect.Size / scale).ToSize;

         return new Rectangle(roi, roiSize);
      }

      /// <summary>
      /// Converts the sample-space request into layer pixels, using the same math as
      /// GetImageExtent, then delegates to the pixel-rectangle overload.
      /// </summary>
      public static void ExtractImage(this PelbeTorReader reader,
                                      int pyramidLayerNdx,
                                      RectangleD requestSampleRect,
                                      string path)
      {
         var slideInfo = reader.SlideInfo;
         var scale = slideInfo.GetPixelScale(pyramidLayerNdx);

         var area = slideInfo.ImageExtent;

         var roi = ((requestSampleRect.Location - area.Location) / scale).ToPointD.ToPoint;
         var roiSize = (requestSampleRect.Size / scale).ToSize;

         ExtractImage(reader, pyramidLayerNdx, new Rectangle(roi, roiSize), path);
      }

      /// <summary>
      /// Writes every band of the requested pixel region at one pyramid layer, together with any
      /// overview and label frames, into a single file at path.
      /// </summary>
      public static void ExtractImage(this PelbeTorReader reader,
                                      int pyramidLayerNdx,
                                      Rectangle requestSampleRect,
                                      string path)
      {
         var slideInfo = reader.SlideInfo;
         var bands = slideInfo.NumberOfBands;
         var builders = new List<IPelbeTorBuilder>();
         try
         {
            for (var bandNdx = 0; bandNdx < bands; bandNdx++)
            {
               var builder =
                  reader.ExtractBuilder(pyramidLayerNdx, bandNdx, requestSampleRect);
               // ExtractBuilder has already called Build, so each band's output exists before
               // assembly.
               builders.Add(builder); // writing starts immediately
            }

            // Overview and label images
            byte[] overviewData = null;
            byte[] labelData = null;
            PelbeTorInfo overviewInfo = null;
            PelbeTorInfo labelInfo = null;

            // A frame index of 0 or less is treated as absent; the null data and info then go on
            // to the assembler.
            if (slideInfo.OverviewFrameIndex > 0)
            {
               overviewData = reader.ReadFrame(slideInfo.OverviewFrameIndex);
               overviewInfo = slideInfo.FrameInfo[slideInfo.OverviewFrameIndex];
            }

            if (slideInfo.LabelFrameIndex > 0)
            {
               labelData = reader.ReadFrame(slideInfo.LabelFrameIndex);
               labelInfo = slideInfo.FrameInfo[slideInfo.LabelFrameIndex];
            }

            var assembler = new PelbeTorAssembler {ResizeOverview = true};
            assembler.Assemble(builders, overviewData, overviewInfo, labelData, labelInfo, path);
         }
         finally
         {
            // Runs even if a later band or the assembler throws, so builders created for earlier
            // bands are still disposed.
            foreach (var builder in builders)
            {
               builder.Dispose();
            }
         }
      }

      /// <summary>
      /// Reads the tiles covering the request for one band and builds a standalone image from them;
      /// the returned builder is already built, and the caller owns and must dispose it.
      /// </summary>
      public static PelbeTorBuilder ExtractBuilder(this PelbeTorReader reader,
                                                  int pyramidLayerNdx,
                                                  int bandNdx,
                                                  Rectangle requestSampleRect)
      {
         var slideInfo = reader.SlideInfo;
         var frameInfo = slideInfo.FrameInfo[
             slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx)];

         var rows = reader.ExtractImageRows(pyramidLayerNdx, bandNdx, requestSampleRect);

         // We need a modified frame info to create our reannotated tile.
         var info = frameInfo.Clone();

         // The scan profile always comes from frame 0, whatever layer or band is extracted.
         info.ScanProfile = slideInfo.FrameInfo[0].ScanProfile;

         // no overview reduced image, we just need this with an image of its
         // own.  Tile dimensions, etc., will be the same.
         info.SubfileType = LibTIFF.SubfileType.DEFAULT;

         // make sure the image assembly math works - they should be the
         // same as was computed in the extraction of the individual tiles.
         info.XPosition = requestSampleRect.Location.X / 1.0e4f;
         // Positions are the pixel location divided by 10000, so a left edge of 25000 gives an
         // XPosition of 2.5.
         info.YPosition = requestSampleRect.Location.Y / 1.0e4f;

         // The output size is the bounding box of the fields' valid extents, not of the whole
         // tiles, so partial edge tiles add only their covered pixels.
         var dimensions = rows.Select(a => a.ValidExtent).BoundsRect();
         info.Width = dimensions.Width;
         info.Length = dimensions.Height;
         // The rows are placed in layer pixels; the extracted image starts at its own origin.
         rows = rows.Select(r => new FieldRow(r.Select(f => { f.MoveTo(f.FullExtent.Location - (Size)dimensions.Location); return f; }).ToList())).ToList();

         // The constructor needs the rows shifted above, whose coordinates are relative to the
         // extracted image's own origin.
         var builder = new PelbeTorBuilder(info, rows);
         builder.Build();
         return builder;
      }

      /// <summary>
      /// Returns one range per sample, pairing each minimum with the matching maximum; the rows
      /// must be sunk first, because that fills in the min and max values.
      /// </summary>
      public static List<Range<double>> ExtractRanges(this PelbeTorReader reader,
                                                      int pyramidLayerNdx,
                                                      int bandNdx,
                                                      Rectangle requestSampleRect)
      {
         var slideInfo = reader.SlideInfo;
         var frameInfo =
             slideInfo.FrameInfo[slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx)];
         var rows = reader.ExtractImageRows(pyramidLayerNdx, bandNdx, requestSampleRect);
         ISink tileRowMinMax = new TileRowMinMax(rows, frameInfo.PixelType);
         tileRowMinMax.Sink();
         return ((IHaveMinMaxVals)tileRowMinMax).MinVals
             .Zip(((IHaveMinMaxVals)tileRowMinMax).MaxVals, (a, b) => new Range<double>(a, b))
             .ToList();
      }

      /// <summary>
      /// Returns one FieldRow per tile row, ordered top to bottom and left to right, or a single
      /// field for an untiled frame; each field keeps its whole tile plus the part of it inside the
      /// request.
      /// </summary>
      public static List<FieldRow> ExtractImageRows(this PelbeTorReader reader,
                                                    int pyramidLayerNdx,
                                                    int bandNdx,
                                                    Rectangle requestSampleRect)
      {
         var slideInfo = reader.SlideInfo;
         var frameInfo = slideInfo.FrameInfo[
             slideInfo.GetFrameIndex(pyramidLayerNdx, bandNdx)];

         var typeCode = PixelTypeCode(slideInfo);

         // The request must lie fully inside the frame's pixel extent; otherwise an
         // ArgumentException reports both rectangles.
         if (!frameInfo.PixelExtent.Contains(requestSampleRect))
         {
            throw new ArgumentException(string.Format(Resources.reqPixels,
                                                      requestSampleRect, frameInfo.PixelExtent));
         }
         var tileInfo = MakeTileGridInfo(slideInfo, pyramidLayerNdx);

         // Get the intersection of request rect with tiles.
         var tiles = TileGridExtentForPixels(tileInfo, requestSampleRect);

         var rows = new List<FieldRow>();
         if (frameInfo.IsTiled)
         {
            // Collect each of the tiles.
            for (var tileY = tiles.Top; tileY < tiles.Bottom; tileY++)
            {
               var row = new List<Field>();
               for (var tileX = tiles.Left; tileX < tiles.Right; tileX++)
               {
                  var topLeft =
                     new Point(tileX, tileY).MultiplyBy(tileInfo.TileSizePixels);
                  var rawTileRect = new Rectangle(topLeft, tileInfo.TileSizePixels);
                  var validRect = rawTileRect;
                  validRect.Intersect(requestSampleRect);

                  // Tiles are numbered row by row: in a grid 4 tiles wide, tile (2, 1) is index 6.
                  var tileNdx = tileY * tileInfo.ImageGrid.Width + tileX;
                  var tileData = reader.GetTile(pyramidLayerNdx, tileNdx, bandNdx);

                  // The sample byte size is BitsPerSample / 8, so 16-bit samples give 2.
                  row.Add(new Field(tileData, rawTileRect,
                             validRect, frameInfo.SamplesPerPixel,
                             frameInfo.BitsPerSample / 8, typeCode));
               }

               rows.Add(new FieldRow(row));
            }
         }
         else
         {
            // For an untiled frame, TileSizePixels is the whole image size, so this rectangle is
            // the full image at the origin.
            var rawImageSize = new Rectangle(Point.Empty, tileInfo.TileSizePixels);
            var validImageSize = rawImageSize;
            validImageSize.Intersect(requestSampleRect);
            var field = new Field(
               reader.GetImage(pyramidLayerNdx, bandNdx), rawImageSize, validImageSize,
               frameInfo.SamplesPerPixel, frameInfo.BitsPerSample / 8, typeCode);
            rows.Add(new FieldRow(new List<Field> {field}));
         }
         return rows;
      }

      /// <summary>
      /// This routine makes an assumption that the given DRALAREN slide
      /// has only those types for bits per sample: 8, 16, or 32.
      /// Especially with 32, there is an assumption made about how
      /// that was encoded both for MSI and for WSI (not NGI Memory Mask);
      /// WSI assumes IntMath=false and MSI assumes IntMath=true.
      /// </summary>
      /// <param name="slideInfo">The DRALAREN slide info to evaluate assumptions against.</param>
      /// <returns>The type code corresponding to the fields of this DRALAREN slide.</returns>
      private static TypeCode PixelTypeCode(DRALARENSlideInfo slideInfo)
      {
         // The type is decided from frame 0 only and applied to every frame of the slide.
         var frameInfo = slideInfo.FrameInfo[0];
         if (frameInfo.BitsPerSample == 32)
         {
            return slideInfo.Type == DRALARENFileType.pft_wholeSlideMemMask ?
                TypeCode.UInt32 : // These are rank scores, and not randoms.
                TypeCode.Single; // Normally these are scaled 0-1
         }

         return GetTypeCode(frameInfo);
      }

      /// <summary>
      /// Maps 8 bits to Byte; 16 bits to UInt16 for an unsigned format, otherwise Int16; 32 bits to
      /// Single for IEEE float, otherwise UInt32. Any other bit depth throws an ArgumentException.
      /// </summary>
      public static TypeCode GetTypeCode(TiffInfo info)
      {
         switch (info.BitsPerSample)
         {
            case 8:
               return TypeCode.Byte;
            case 16:
               return info.SampleFormat ==
                      LibTIFF.SampleFormatType.UINT ?
                   TypeCode.UInt16 : TypeCode.Int16;
            case 32:
               return info.SampleFormat ==
                      LibTIFF.SampleFormatType.IEEEFP ?
                   TypeCode.Single : TypeCode.UInt32;
         }
         throw new ArgumentException(Resources.bPiSample);
      }
   }
}
