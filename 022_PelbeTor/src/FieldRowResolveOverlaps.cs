/*
 * Trims overlapping fields in each row so that each column inside the limits belongs to the field
 * whose center is nearest. Rows are processed lazily. The new extents are written back to the
 * fields in order. Fields left empty are disposed, and the remaining fields form a new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using FenteRia;

namespace PelbeTor
{
  public class FieldRowResolveOverlaps : FieldRowSource
    {
    public FieldRowResolveOverlaps(IEnumerable<FieldRow> source, Range<int> limits)
      : base(source)
    {
      m_limits = limits;
    }

    public override string Description
    {
      get { return "RowOverlap:" + m_limits; }
    }

    public override IEnumerator<FieldRow> GetEnumerator()
    {
      foreach (var fr in m_source)
      {
        List<Rectangle> sizes = fr.Select(a => a.ValidExtent).ToList();
        sizes = ResolveOverlaps(sizes, m_limits);
        int j = 0;
        foreach (Field f in fr)
        {
          f.ValidExtent = sizes[j++];
        }
        List<Field> kept = fr.Where(a => a.ValidExtent != Rectangle.Empty).ToList();
        foreach (Field f in fr.Where(a => a.ValidExtent == Rectangle.Empty).ToList())
        {
          f.Dispose();
        }
        yield return new FieldRow(kept);
      }
    }

    /// <summary>
    /// For each column of the combined bounds, the method computes each covering field's distance
    /// from that field's center and picks the nearest field. It then records the first and last
    /// column each field wins within the limits. Example: A covers 0..9 with center 5, and B covers
    /// 8..17 with center 13. At column 9 both are 4 away and the lower index wins, so A keeps 0..9
    /// and B becomes 10..17.
    /// </summary>
    public static List<Rectangle> ResolveOverlaps(List<Rectangle> fields, Range<int> limits)
    {
      Rectangle allRect = DrawingUtil.BoundsRect(fields);
      if (allRect.Equals(Rectangle.Empty))
      {
        return new List<Rectangle>();
      }
      // Calculate distance from each column to each field's center...
      int rectLeft = allRect.X;
      int width = allRect.Width;
      int n = fields.Count;
      int[][] distances = new int[width][];

      for (int w = 0; w < width; w++)
      {
        distances[w] = new int[n];
        distances[w].AssignAll(int.MaxValue);
      }

      for (int j = 0; j < n; j++)
      {
        Rectangle rect = fields[j];
        int center = DrawingUtil.Center(rect).X;
        for (int r = rect.X; r < rect.Right; r++)
        {
          distances[r - rectLeft][j] = Math.Abs(center - r);
        }
      }
      // ...then choose the closest center for each column
      int[] closest = distances.Select((a, column) => MinIndexChecked(a, column)).ToArray();
      int[] firstColumns = new int[n], lastColumns = new int[n];
      firstColumns.AssignAll(-1);
      lastColumns.AssignAll(-1);
      // The limits are turned into offsets from rectLeft and clamped to the column range.
      int min = Math.Max(0, limits.Min - rectLeft), max = Math.Min(closest.Length - 1, limits.Max - rectLeft);
      int current = closest[min];
      firstColumns[current] = min;
      lastColumns[current] = min;
      for (int j = min + 1; j <= max; j++)
      {
        int next = closest[j];
        if (next != current && firstColumns[next] == -1)
        {
          firstColumns[next] = j;
        }
        current = next;
        lastColumns[next] = j;
      }

      return fields.Select((a, j) =>
        {
          int firstCol = firstColumns[j], lastCol = lastColumns[j];
          // A field that never wins a column becomes Empty. Otherwise it spans its first to last
          // winning column and keeps its original Y and height.
          if (firstCol == -1 || lastCol == -1)
          {
            return Rectangle.Empty;
          }
          return new Rectangle(firstCol + rectLeft, a.Y, lastCol - firstCol + 1, a.Height);
        }).ToList();
    }

    /// <summary>
    /// Returns the first index of the smallest value, so ties go to the earlier field. If every
    /// value is int.MaxValue, no field covers the column, and the method throws.
    /// </summary>
    public static int MinIndexChecked(int[] a, int location)
    {
      int min = int.MaxValue, minIndex = 0;
      for (int i = a.Length, j = 0; j < i; j++)
      {
        if (a[j] < min)
        {
          min = a[j];
          minIndex = j;
        }
      }
      if (min == int.MaxValue)
      {
        throw new ArgumentException(string.Format("No fields covering or near {0}", location));
      }

      return minIndex;
    }

    private Range<int> m_limits;
  } // class FieldRowResolveOverlaps
}
