/*
 * Writes the fields of each column passing through as tiles into one directory of a Tiff output,
 * then yields the column unchanged so later stages can keep consuming it.
 */
using FenteRia;
using System.Collections.Generic;
using System.Drawing;

namespace PelbeTor
{
  public class TileWriterColumnar : FieldColumnSource
  {
    private Mango.Tiff.Tiff m_output;
    private bool m_firstTime;
    private int m_dirNum;
    private Size m_dims;
    /// <summary>
    /// Turns a column-major index over the tile grid into a row-major one; e.g. a 3x2 grid with ndx
    /// 3 gives column 1, row 1, so 1 * 3 + 1 = 4.
    /// </summary>
    private int WriteNdx(int ndx)
    {
      var srcCol = ndx / m_dims.Height;
      var srcRow = ndx % m_dims.Height;
      return srcRow * m_dims.Width + srcCol;
    }

    public TileWriterColumnar(TiffInfo info, IEnumerable<FieldColumn> source, Mango.Tiff.Tiff output, int dirNum = 0)
      : base(source)
    {
      m_output = output;
      m_dirNum = dirNum;
      // m_dims is the tile grid in tiles across and down, from the image size and tile size.
      m_dims = new Size(info.Width, info.Length).DivideUp(info.TileSize);
    }

    public override string Description
    {
      get
      {
        return string.Format("Sending data to output file {0}, directory {1}.",
          m_output.FileName, m_dirNum);
      }
    }

    /// <summary>
    /// Writes each field of a column as the tile at its corner, then passes the column on.
    /// </summary>
    public override IEnumerator<FieldColumn> GetEnumerator()
    {
      foreach (var col in m_source)
      {
        // The lock keeps the directory switch, writes and checkpoint together against other code
        // locking the same output object.
        lock (m_output)
        {
          m_output.SetDirectory(m_dirNum);
          foreach (var field in col)
            m_output.WriteTile(field.Image, field.FullExtent.X, field.FullExtent.Y, 0, 0);
          m_output.CheckpointDirectory();
        }
        // Yields only after the lock is released.
        yield return col;
      }
    }
  }
}
