/*
 * Regroups a stream of vertical pixel strips into columns of fixed-size tiles, optionally
 * downsampled. GetEnumerator buffers strips until one reaches past the current tile's right edge.
 * CreateTileColumn then copies each buffered strip's overlap into stacked tile buffers and, when
 * the factor exceeds one, downsamples and repositions them. The enumerator then advances one tile
 * width and disposes strips left behind, and any strips still buffered at the end produce a final
 * column.
 */
using System.Collections.Generic;
using System.Drawing;
using FenteRia;
using System.Linq;

namespace PelbeTor
{
    public class TileColumnSource : FieldColumnSource
    {
        /// <summary>
        /// Tile size in source pixels (tile size times factor); tiles are cut at this size before
        /// downsampling.
        /// </summary>
        private Size m_targetTileSize;
        private Size m_tileSize;
        private int m_factor;

        public TileColumnSource(IEnumerable<FieldColumn> rows, Size tileSize, int factor = 1)
        : base(rows) {
            m_targetTileSize = tileSize.MultiplyBy(factor);
            m_tileSize = tileSize;
            m_factor = factor;
        }

        // Downsampling factor.

        // Enlarged version of original tile size

        // Original tile size

        /// <summary>
        ///     You supply this function - it returns a Source that is then enumerated.
        /// </summary>
        /// <returns> Source of rectangular areas of pixels.</returns>
        public override IEnumerator<FieldColumn> GetEnumerator() {
            var rows = new List<FieldColumn>();
            var initialized = false;
            var srcLocation = Point.Empty;
            var dstLocation = Point.Empty;
            var rows2CreateWith = 0;

            foreach (var row in m_source) {
                if (!initialized) {
                    srcLocation = row.ValidExtent.Location;
                    dstLocation = srcLocation.DivideBy(m_factor);

                    // Tiles per column is a ceiling division of the downsampled strip height,
                    // taken from the first strip only; e.g. height 1000, factor 2, tile height 256
                    // gives (500+255)/256 = 2.
                    var capturedRowHeight = row.ValidExtent.Height / m_factor;

                    rows2CreateWith = (capturedRowHeight + m_tileSize.Height - 1) / m_tileSize.Height;
                    initialized = true;
                }

                rows.Add(row);

                // A tile column is cut only once the newest strip extends strictly past its right
                // edge; a strip ending exactly on that edge waits for the next strip or the final
                // flush.
                while (rows.Count > 0 && LastRight(rows) > srcLocation.X + m_targetTileSize.Width) {
                    var currentRow = CreateTileColumn(rows, srcLocation, dstLocation, rows2CreateWith);
                    srcLocation.X += m_targetTileSize.Width;
                    dstLocation.X += m_tileSize.Width;

                    // Strips ending before the new left edge can no longer contribute and are
                    // disposed; the strict comparison keeps a strip ending exactly on it.
                    while (rows.Count > 0 && rows[0].ValidExtent.Right < srcLocation.X) {
                        var disposeRow = rows[0];
                        rows.RemoveAt(0);
                        disposeRow.Dispose();
                    }

                    // Columns whose combined valid extent is empty are not yielded.
                    if (currentRow.ValidExtent.Size.Area() > 0) {
                        yield return currentRow;
                    }
                }
            }

            // finish off whatever's left

            if (rows.Count > 0 && LastRight(rows) > srcLocation.X) {
                var winnerBoy = CreateTileColumn(rows, srcLocation, dstLocation, rows2CreateWith);

                if (winnerBoy.ValidExtent.Size.Area() > 0) {
                    yield return winnerBoy;
                }
            }

            // cleanup allocated buffers

            foreach (var row in rows) {
                // Strips still buffered are disposed only after the last yield.
                row.Dispose();
            }
        }

        public override string Description {
            get {
                string retVal;
                if (m_factor == 1) {
                    retVal = "DecimatorTileColumnSource. TileSize =" + m_tileSize.ToString();
                }
                else {
                    retVal = string.Format("Tile source - target: {0} src: {1} dsfact: {2}",
                        m_targetTileSize, m_tileSize, m_factor);
                }

                return retVal;
            }
        }

        private int LastRight(List<FieldColumn> rows) {
            return rows.Last().ValidExtent.Right;
        }

        private FieldColumn CreateTileColumn(List<FieldColumn> rows, Point srcLocation, Point dstLocation, int tileCount) {
            var spp = rows[0].Spp;
            var bps = rows[0].Bps;
            var pool = rows[0].ArrayPool();
            var typeCode = rows[0].TypeCode;

            byte[] imageBuffer = null;

            // Byte size of one tile buffer, using the sample format of the first strip for all
            // tiles.
            var areaT = m_targetTileSize.Area() * spp * bps;

            var rawFList = Enumerable.Range(0, tileCount).Select((int d1) => {
                var extent = new Rectangle(srcLocation.X, srcLocation.Y + d1 * m_targetTileSize.Height,
                    m_targetTileSize.Width, m_targetTileSize.Height);

                imageBuffer = pool.Alloc(areaT);

                // Each strip copies its overlap with the tile extent into the shared buffer, and
                // the union of the returned rectangles becomes the field's valid extent.
                var sizeUnion = DrawingUtil.BoundsRect(
                    from d2 in rows
                    select d2.ExtractTo(imageBuffer, extent));

                var field = new Field(imageBuffer, extent, sizeUnion,
                    spp, bps, typeCode, pool);

                // After downsampling, the field is placed in destination coordinates, stepping
                // down by the unscaled tile height per tile.
                if (m_factor > 1) {
                    field.Downsample(m_factor);
                    field.MoveTo(new Point(dstLocation.X, dstLocation.Y + d1 * m_tileSize.Height));
                }

                return field;
            }).ToList();

            // Need to change from allowing 0 sized extend here because the HTiledCacheStitching
            // assumes that valid (!) tile objects passed to it will properly dispose themselves
            // based on position in rawFList
            var returnFList = rawFList.Where(d => d.ValidExtent.Size.Area() > 0).ToList();
            // Empty tiles are disposed here rather than returned, so the column holds only tiles
            // with pixels.
            foreach (var d in rawFList.Where(f => f.ValidExtent.Size.Area() == 0).ToList()) {
                d.Dispose();
            }

            return new FieldColumn(returnFList);
        }
    }
}
