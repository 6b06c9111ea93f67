/*
 * Regroups a stream of field rows into rows of fixed-size tiles, optionally shrinking each tile by
 * a fold factor. GetEnumerator buffers incoming rows until the newest reaches past the bottom of
 * the next cell band. It then has CreateNextTile fill every cell of that band from all buffered
 * rows and drops rows lying wholly above the next band. Rows left below the last full band become
 * one final band, and all still-buffered rows are disposed at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;

namespace PelbeTor
{
  public class TileRowSource : FieldRowSource
  {
    /// <summary>
    /// m_cellSize is the input-space cell, m_tileSize times the fold; e.g. tile 256x256 with fold 2
    /// gives 512x512 input cells, downsampled back to 256x256.
    /// </summary>
    private Size m_cellSize, m_tileSize;
    private int m_fold;

    public override string Description
    {
      get
      {
        return m_fold == 1
          ? "No fold, output tile is " + m_tileSize.ToString()
          : string.Format("Output cell has size {0}, output tile has size {1}, input fold is {2}",
          m_cellSize, m_tileSize, m_fold);
      }
    }

    public TileRowSource(IEnumerable<FieldRow> rows, Size tileSize, int factor = 1)
      : base(rows)
    {
      m_cellSize = tileSize.MultiplyBy(factor);
      m_tileSize = tileSize;
      m_fold = factor;
    }

    public override IEnumerator<FieldRow> GetEnumerator()
    {
      var active = new List<FieldRow>();
      var initialized = false;
      var corner = Point.Empty;
      var outCorner = Point.Empty;
      var numCells = 0;
      foreach (var row in m_source)
      {
        if (!initialized)
        {
          corner = row.ValidExtent.Location;
          outCorner = corner.DivideBy(m_fold);
          // Tiles across are ceil((width / fold) / tileWidth), with the division by fold
          // truncating first; e.g. width 1000, fold 2, tile 256 gives (500 + 255) / 256 = 2. Only
          // the first row sets the grid origin and width.
          numCells = (row.ValidExtent.Width / m_fold + m_tileSize.Width - 1) / m_tileSize.Width;
          initialized = true;
        }
        active.Add(row);
        // This is a loop because one tall input row can complete several bands at once.
        while (active.Count > 0 && AvailableBottom(active) > corner.Y + m_cellSize.Height)
        {
          var next = CreateNextTile(active, corner, outCorner, numCells);
          corner.Y += m_cellSize.Height;
          outCorner.Y += m_tileSize.Height;
          // Rows are dropped only after the band is built, since that band still needed them; a
          // row with Bottom equal to the new top is kept.
          while (active.Count > 0 && active[0].ValidExtent.Bottom < corner.Y)
          {
            var head = active[0];
            active.RemoveAt(0);
            head.Dispose();
          }
          if (next.ValidExtent.Size.Area() > 0)
          {
            yield return next;
          }
        }
      }

      // Emits the partial band left when input ends before a full cell height.
      if (active.Count > 0 && AvailableBottom(active) > corner.Y)
      {
        var final = CreateNextTile(active, corner, outCorner, numCells);
        if (final.ValidExtent.Size.Area() > 0)
        {
          yield return final;
        }
      }

      foreach (var row in active)
      {
        row.Dispose();
      }
    }

    /// <summary>
    /// The last buffered row is treated as the lowest one.
    /// </summary>
    private int AvailableBottom(List<FieldRow> items)
    {
      return items.Last().ValidExtent.Bottom;
    }

    private FieldRow CreateNextTile(List<FieldRow> active, Point corner, Point outCorner, int numCells)
    {
      var spp = active[0].Spp;
      var bps = active[0].Bps;
      var channelSource = active[0].GetArrayPool();
      var type = active[0].TypeCode;
      byte[] cell = null;
      // Bytes per cell are width * height * spp * bps; e.g. 512 * 512 * 3 * 1.
      var cellArea = m_cellSize.Area() * spp * bps;
      // ToList at the end runs this once; enumerating the lazy query again would allocate and fill
      // new cells.
      var fields = Enumerable.Range(0, numCells).Select(i =>
      {
        var cellToFill = new Rectangle(corner.X + (i * m_cellSize.Width), corner.Y, m_cellSize.Width, m_cellSize.Height);
        cell = channelSource.Alloc(cellArea);
        // The cell's valid extent is the bounding box of what the rows report extracting, not the
        // whole cell.
        var rect = active.Select(r => r.ExtractTo(cell, cellToFill)).BoundsRect();
        var cell_field = new Field(cell, cellToFill, rect, spp, bps, type, channelSource);
        if (m_fold > 1)
        {
          cell_field.Downsample(m_fold);
          // After downsampling, the cell moves into the reduced grid at outCorner, which is corner
          // divided by the fold.
          cell_field.MoveTo(new Point(
            outCorner.X + i * m_tileSize.Width,
            outCorner.Y));
        }
        return cell_field;
      }).ToList();
      // Cells with no valid area are disposed here, so the returned row holds only cells with
      // data.
      var nonEmpty = fields.Where(f_ => f_.ValidExtent.Size.Area() > 0).ToList();
      var empty = fields.Where(f_ => f_.ValidExtent.Size.Area() == 0).ToList();
      foreach (var field in empty)
      {
        field.Dispose();
      }
      return new FieldRow(nonEmpty);
    }
  }
}
