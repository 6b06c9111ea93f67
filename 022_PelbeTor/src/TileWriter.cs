using System.Collections.Generic;
using FenteRia;

namespace PelbeTor
{
    /// <summary>
    /// Writes each field of a row as the tile at its corner in the output directory, then passes
    /// the row on.
    /// </summary>
    public class TileWriter : FieldRowSource
  {
    private Mango.Tiff.Tiff m_output;
    private bool m_firstTime;
    private int m_dirNum;

    public TileWriter(IEnumerable<FieldRow> source, Mango.Tiff.Tiff output, int dirNum = 0)
      : base(source)
    {
      m_output = output;
      m_dirNum = dirNum;
    }

    public override string Description
    {
      get
      {
        return string.Format("Sending data to output file {0}, directory {1}.",
          m_output.FileName, m_dirNum);
      }
    }

    public override IEnumerator<FieldRow> GetEnumerator()
    {
      foreach (var row in m_source)
      {
        lock (m_output)
        {
          m_output.SetDirectory(m_dirNum);
          foreach (var field in row)
          {
            m_output.WriteTile(field.Image, field.FullExtent.X, field.FullExtent.Y, 0, 0);
          }
          m_output.CheckpointDirectory();
        }
        yield return row;
      }
    }
  }
}
