using System.Collections.Generic;
using FenteRia;

namespace PelbeTor
{
    /// <summary>
    /// Passes each row through unchanged; the output file and directory appear only in Description.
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
        yield return row;
      }
    }
  }
}
