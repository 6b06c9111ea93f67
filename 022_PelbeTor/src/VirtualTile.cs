using System;
using System.Collections.Generic;
using System.Drawing;
using FenteRia;

namespace PelbeTor
{
   /// <summary>
   /// Models a location in our simple virtual tile pyramid scheme.
   /// </summary>
   public struct VirtualTileLocation
   {
      /// <summary>
      /// The pyramid layer.  Base layer is zero.
      /// </summary>
      public readonly int PyramidLayer;

      /// <summary>
      /// The index relative to the given pyramid layer's extents.
      /// </summary>
      public readonly int TileIndex;

      /// <summary>
      /// The tile extents.
      /// </summary>
      public readonly Rectangle TilePixelExtent;

      /// <summary>
      /// Construct this tile location struct.
      /// </summary>
      /// <param name="pyramidLayer"></param>
      /// <param name="tileIndex"></param>
      /// <param name="pixelExtent"></param>
      public VirtualTileLocation(int pyramidLayer, int tileIndex, Rectangle pixelExtent)
      {
         PyramidLayer = pyramidLayer;
         TileIndex = tileIndex;
         TilePixelExtent = pixelExtent;
      }
   }

   /// <summary>
   /// Translate a 'tile location' in virtualized space to zero-based
   /// virtual map tile (XYZ) coordinates (x, y, z).  Go from a tile location
   /// to a tile coordinate, and back.
   /// </summary>
   public class VirtualTileLocator
   {
      private readonly DRALARENSlideInfo _info;
      private List<TileGridInfo> _tileGridInfo;

      public VirtualTileLocator(DRALARENSlideInfo info)
      {
         _info = info;
         MakeTileExtents();
      }

      /// <summary>
      /// Get the tile location given the specified X,Y,Z virtual tile coordinates.
      /// </summary>
      /// <param name="x">Zero-base X index of the tile.</param>
      /// <param name="y">Zero-base Y index of the tile.</param>
      /// <param name="z">Zero-base Z index of the tile.</param>
      /// <returns></returns>
      public VirtualTileLocation GetTileLocation(int x, int y, int z)
      {
         // Virtual tiles always use the base layer's tile size, whatever layer is finally chosen.
         var tileSizePixels = _info.FrameInfo[0].TileSize;
         var pixelExtent = CalculateExtentFromXYZ(tileSizePixels, x, y, z);
         return GetTileLocation(tileSizePixels, pixelExtent);
      }

      /// <summary>
      /// Get the tile location given the virtual tile pixel extent.
      /// </summary>
      /// <param name="tileSizePixels">Assumed tile size in pixels.</param>
      /// <param name="pixelExtent">The pixel extent.</param>
      /// <returns>A virtual tile location.</returns>
      private VirtualTileLocation GetTileLocation(Size tileSizePixels, Rectangle pixelExtent)
      {
         var destination = new Rectangle(Point.Empty, tileSizePixels);
         // The layer comes from the ratio of the requested extent to a single output tile. The
         // location's tile index is the first tile that extent touches on that layer.
         var pyramidLayerNdx = GetPyramidLayerNdx(pixelExtent, destination);
         var regions = GetVirtualTileRegions(pixelExtent, destination, pyramidLayerNdx);
         return new VirtualTileLocation(pyramidLayerNdx,
            regions[0].lowResTileNdx, pixelExtent);
      }

      /// <summary>
      /// Get the optimal tile size for the given pyramid layer index.
      /// </summary>
      /// <param name="pyramidLayerNdx">The zero-based pyramid layer to get the
      /// optimal extraction tile size for.</param>
      /// <returns>The optimal extraction tile size for the given pyramid layer
      /// zero-based index.</returns>
      public Size GetPyramidStripOrTileSize(int pyramidLayerNdx)
      {
         return _tileGridInfo[pyramidLayerNdx].TileSizePixels;
      }

      /// <summary>
      /// Convert XYZ coordinates to pixel extent.
      /// </summary>
      /// <param name="tileSizePixels">The tile pixel dimensions.</param>
      /// <param name="x">Zero-based X index of the tile.</param>
      /// <param name="y">Zero-based Y index of the tile.</param>
      /// <param name="z">Zero-based Z index of the tile.</param>
      /// <returns></returns>
      public Rectangle CalculateExtentFromXYZ(Size tileSizePixels, int x, int y, int z)
      {
         var unscaled = (GetExtendedInfo(_info, tileSizePixels.Width));
         // The world is a square on the larger side, so every zoom level splits it evenly into 2^z
         // by 2^z tiles.
         var worldSize = Math.Max(unscaled.Width, unscaled.Height);
         var worldSizeSquare = new Size(worldSize, worldSize);
         return ComputeZoomedLocation(worldSizeSquare, x, y, z);
      }

      /// <summary>
      /// Map the given tile pixel extent to the screen.
      /// </summary>
      /// <param name="pixelExtent">The tile extents.</param>
      /// <param name="dest">The assumed screen target.</param>
      /// <returns>A Rectangle containing the mapped tile rects.</returns>
      public Rectangle MapTilesToScreen(Rectangle pixelExtent,
                                        Rectangle dest)
      {
         var topLeft = Point.Empty;
         var bottomRight = new Point(
             _info.FrameInfo[0].Width, _info.FrameInfo[0].Length);
         // Pixels of extent per screen pixel. Image corners outside the extent map beyond dest, so
         // the result can exceed dest.
         var scale = pixelExtent.Size.DivideBy(dest.Size);

         var firstOffset =
            (new SizeD(topLeft.Subtract(pixelExtent.Location)) / scale).Floor;
         var first = dest.Location + firstOffset.ToSize;
         var lastOffset =
            (new
               SizeD(bottomRight.Subtract(pixelExtent.Corner())) / scale).Floor;
         var last = dest.Corner() + lastOffset.ToSize;

         return new Rectangle(first, last.Subtract(first));
      }

      /// <summary>
      /// Make a rectangle based on the XYZ coordinates and tile side length.
      /// </summary>
      /// <param name="size">The world dimensions.</param>
      /// <param name="x">Zero-based X index of the tile.</param>
      /// <param name="y">Zero-based Y index of the tile.</param>
      /// <param name="z">Zero-based Z index of the tile.</param>
      /// <returns>A Rectangle containing the mapped tile rects.</returns>
      private static Rectangle ComputeZoomedLocation(Size size, int x, int y, int z)
      {
         // Integer division: with a world of 4096 and z = 2, each tile side is 1024, and tile (1,
         // 3) starts at (1024, 3072). A z that makes 2^z larger than the world gives zero-sized
         // tiles.
         var tileSideLength = size.Width / (int)Math.Pow(2, z);
         var total =
             new Rectangle(new Point(0, 0) + new Size(x * tileSideLength, y * tileSideLength),
                 new Size(tileSideLength, tileSideLength));
         return total;
      }

      /// <summary>
      /// Get the extended info, which describes the repetition necessary to
      /// have a virtual slide level of detail reach down pixel-per-pixel in all
      /// directions.
      /// </summary>
      /// <param name="info">The DRALAREN slide info to base the extended info off of.</param>
      /// <param name="tilePixelSize">The virtual tile size.</param>
      /// <returns>Size in pixels to use for virtual tiling</returns>
      private static Size GetExtendedInfo(DRALARENSlideInfo info,
                                          int tilePixelSize)
      {
         // Tile counts are rounded up and then padded to the next power of two, e.g. 2600 by 1500
         // with 256-pixel tiles gives 11 and 6 tiles, padded to 16, making a world of 4096 pixels.
         var yTiles = (info.FrameInfo[0].Width + tilePixelSize - 1) / tilePixelSize;
         var xTiles = (info.FrameInfo[0].Length + tilePixelSize - 1) / tilePixelSize;
         var maxTiles = Math.Max(xTiles, yTiles);
         var virtualLevels = maxTiles.CeilingLog2();
         var virtualTiles = 1 << virtualLevels;
         return new Size(virtualTiles, virtualTiles).MultiplyBy(tilePixelSize);
      }

      private void MakeTileExtents()
      {
         _tileGridInfo = new List<TileGridInfo>();
         // Inclusive bound: layer 0 plus one entry per reduction.
         for (var pyramidLayerNdx = 0;
             pyramidLayerNdx <= _info.NumberOfReductions; pyramidLayerNdx++)
         {
            _tileGridInfo.Add(_info.MakeTileGridInfo(pyramidLayerNdx));
         }
      }

      private struct virtTileRegion
      {
         public readonly int lowResTileNdx;
         public readonly Rectangle tileRegion;

         public virtTileRegion(int ndx, Rectangle region)
         {
            lowResTileNdx = ndx;
            tileRegion = region;
         }
      }

      private List<virtTileRegion> GetVirtualTileRegions(Rectangle extents,
                                                 Rectangle dest,
                                                 int pyramidLayerNdx)
      {
         var info = _tileGridInfo[pyramidLayerNdx];

         // the reduction factor of the chosen pyramid layer
         var levelCount = 1 << pyramidLayerNdx;

         // we're reducing a slice of this pyramid level to the size of one tile.
         var bounds = extents.Location.DivideBy(
             info.TileSizePixels.MultiplyBy(levelCount)
             );

         var tileExtents = extents.Corner().DivideUp(
             info.TileSizePixels.MultiplyBy(levelCount)
             );

         var rowBounds = new Range<int>(0, info.ImageGrid.Height);
         var columnBounds = new Range<int>(0, info.ImageGrid.Width);
         var left = columnBounds.Bound(bounds.X);
         var top = rowBounds.Bound(bounds.Y);
         var right = columnBounds.Bound(tileExtents.X);
         var bottom = rowBounds.Bound(tileExtents.Y);
         var rectsInView = new Rectangle(left, top, right - left, bottom - top);

         var screenTileRect = MapTilesToScreen(extents, dest);

         // Pixel size of the visible tile block, used to split the screen rectangle proportionally
         // among the tiles.
         var totalSize = new Size(rectsInView.Width * info.TileSizePixels.Width,
            rectsInView.Height * info.TileSizePixels.Height);

         var mappedFractions = new List<virtTileRegion>();
         for (var r = rectsInView.Top; r < rectsInView.Bottom; r++)
         {
            for (var c = rectsInView.Left;
                c < rectsInView.Right; c++)
            {
               var offset = new Size(c, r) - new Size(rectsInView.Location);

               // divide by the total size to remove the scale effects caused by
               // zooming in.
               var a = screenTileRect.Location +
                       info.TileSizePixels.
                           MultiplyBy(screenTileRect.Size).
                           MultiplyBy(offset).DivideBy(totalSize);
               var b = screenTileRect.Location +
                       info.TileSizePixels.
                           MultiplyBy(screenTileRect.Size).
                           MultiplyBy(offset + new Size(1, 1)).DivideBy(totalSize);
               // The index follows the same row-major scheme as the layer's own tiles.
               var mapped = new virtTileRegion(r * info.ImageGrid.Width + c,
                                               new Rectangle(a, b.Subtract(a)));
               mappedFractions.Add(mapped);
            }
         }

         return mappedFractions;
      }

      private int GetPyramidLayerNdx(Rectangle extent, Rectangle dest)
      {
         // For example, an 8192-pixel extent drawn into 256 pixels gives a ratio of 32 and layer
         // 5, clamped to the available reductions. Ratios below 1 give negative logs that clamp to
         // 0.
         var level = (int)Math.Floor(
             // we want log base 2, and whatever we get has
             // to be int so it can be used to index.
             Math.Log(
                 // we heuristically pick a zoom that is the ratio between
                 // the extents of the view and the screen, whichever is higher.
                 // This ensures that we don't downsample a dimension that has
                 // more pixels in the requested extent than we actually have
                 // in the target screenshot dimensions.  On the other
                 // hand, we don't go so far as to oversample any dimension
                 // either.
                 Math.Max(
                     (double)extent.Width / dest.Width, (double)extent.Height / dest.Height)
                 , 2));
         var range = new Range<int>(0, _info.NumberOfReductions);
         return range.Bound(level);
      }
   }
}
