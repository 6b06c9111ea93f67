/*
 * Groups fields that share a top edge and height into one row and tracks the row's full and valid
 * bounding rectangles. Extraction and intersection tests are passed on to each field. A row is
 * built by loading fields from paths laid side by side, or from existing fields that pass
 * alignment checks. The row owns its fields and disposes them in Dispose. FieldRowLogger passes
 * rows through and traces each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using FenteRia;

namespace PelbeTor
{
  public class FieldRow : IEnumerable<Field>, IDisposable
  {
    /// <summary>
    /// Loads one field per path and lays them left to right, stepping each by the first field's
    /// width. paths must not be empty, since paths[0] is read. Three 100x50 fields at X=0 give a
    /// row spanning X=0..299, sized 300x50.
    /// </summary>
    public FieldRow(List<string> paths, Point origin, IArrayPool<byte> arrayPool = null)
    {
      m_full = new Rectangle(origin, Size.Empty);
      m_fields = new List<Field>(paths.Count);

      Field field = new Field(paths[0], origin, 0, TypeCode.Empty, arrayPool);
      m_fields.Add(field);

      Size modal = field.FullExtent.Size;

      for (int i = 1; i < paths.Count; i++)
      {
        origin.X += modal.Width;
        field = new Field(paths[i], origin, 0, TypeCode.Empty, arrayPool);
        if (field.FullExtent.Size != modal)
        {
          throw new Exception(string.Format("Mismatch of sizes within the field row; expected {0} but got {1}",
            modal, field.FullExtent.Size));
        }
        m_fields.Add(field);
      }

      m_full.Size = new Size(modal.Width * m_fields.Count, modal.Height);
      m_valid = m_full;
    } // FieldRow

    /// <summary>
    /// Takes ownership of fields that are already built. They must share a full-extent top and a
    /// valid-extent height. The list is copied, and the extents become the bounds of the fields'
    /// extents.
    /// </summary>
    public FieldRow(List<Field> fields)
    {
      if (fields.GroupBy(a => a.FullExtent.Top).Count() > 1)
      {
        throw new ArgumentException("Fields are not aligned within this row");
      }

      if (fields.GroupBy(a => a.ValidExtent.Height).Count() > 1)
      {
        throw new ArgumentException("Fields have mismatched heights within this row");
      }

      m_fields = new List<Field>(fields);
      m_full = DrawingUtil.BoundsRect(m_fields.Select(a => a.FullExtent));
      m_valid = DrawingUtil.BoundsRect(m_fields.Select(a => a.ValidExtent));
    } // FieldRow

    public Rectangle FullExtent { get { return m_full; } }

    public Rectangle ValidExtent { get { return m_valid; } }

    /// <summary>
    /// The samples per pixel of the fields in the row
    /// </summary>
    public int Spp { get { return m_fields[0].Spp; } }

    /// <summary>
    /// The bytes per sample of the fields in the row
    /// </summary>
    public int Bps { get { return m_fields[0].Bps; } }

    public TypeCode TypeCode { get { return m_fields[0].TypeCode; } }

    /// <summary>
    /// Returns a dummy pool when the row is empty or disposed, since Dispose sets the list to null.
    /// </summary>
    internal IArrayPool<byte> GetArrayPool()
    {
      if (m_fields == null || m_fields.Count <= 0)
      {
        return new DummyArrayPool<byte>();
      }
      return m_fields[0].ArrayPool;
    }

    public override string ToString()
    {
      return "VX:" + ValidExtent;
    }

    /// <summary>
    /// The result is the bounding rectangle of the areas that the fields report writing into dest.
    /// </summary>
    public Rectangle ExtractTo(byte[] dest, Rectangle window)
    {
      return DrawingUtil.BoundsRect(m_fields.Select(a => a.ExtractTo(dest, window)));
    }

    public bool IntersectsWith(Rectangle rect)
    {
      return m_fields.Any(a => a.IntersectsWith(rect));
    }

    public IEnumerator<Field> GetEnumerator()
    {
      return m_fields.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void Dispose()
    {
      foreach (var f in m_fields)
      {
        f.Dispose();
      }
      m_fields = null;
    }

    private List<Field> m_fields;

    private Rectangle m_full, m_valid;
  } // class FieldRow

  public class FieldRowLogger : FieldRowSource
  {
    public FieldRowLogger(IEnumerable<FieldRow> source, string tag)
      : base(source)
    {
      m_tag = tag;
    }

    /// <summary>
    /// Lazy: each row is logged with its running index and its fields' valid extents just before it
    /// is yielded.
    /// </summary>
    public override IEnumerator<FieldRow> GetEnumerator()
    {
      int count = 0;
      foreach (var fr in m_source)
      {
        Log.TraceDebug("{0} emitting {1}: {2}", m_tag, count++, StringUtil.ConcatenateEnglish(fr.Select(a => a.ValidExtent.ToString()), false));
        yield return fr;
      }
    }

    private string m_tag;
  } // class FieldRowLogger
}
