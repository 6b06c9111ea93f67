/*
 * Immutable value bundling a tile's size as SizeD, its size in pixels, and the image grid
 * dimensions; the constructor only assigns them.
 */
using System.Drawing;
using FenteRia;

namespace PelbeTor
{
    public struct TileGridInfo
    {
        public readonly SizeD TileSize;

        public readonly Size TileSizePixels;

        public readonly Size ImageGrid;

        public TileGridInfo(SizeD tileSize, Size tileSizePixels, Size imageGrid) {
            TileSize = tileSize;
            TileSizePixels = tileSizePixels;
            ImageGrid = imageGrid;
        }
    }
}
