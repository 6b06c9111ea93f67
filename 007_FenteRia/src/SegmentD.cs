using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FenteRia
{
  /// <summary>
  /// A segment made by two vertices of type <typeparamref name="T"/>
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public partial struct SegmentD<T> : IEquatable<SegmentD<T>>
    where T : IHaveXY<double>, IEquatable<T>
  {
    private T[] vertices;

    /// <summary>
    /// Create segment from sequence of the vertices
    /// </summary>
    /// <param name="vertices"></param>
    public SegmentD(IEnumerable<T> vertices)
    {
      // Exactly two vertices are required; any other count, including an empty sequence, throws.
      // Count() walks the sequence once and ToArray walks it a second time.
      if (vertices.Count() != 2)
      {
        throw new ArgumentException(StringResources.GetString(-2074092644));
      }

      // Copying into a new array keeps later changes to the caller's collection out of the
      // segment.
      this.vertices = vertices.ToArray();
    }

    /// <summary>
    /// Get vertices of the segment
    /// </summary>
    public IReadOnlyList<T> Vertices { get { return new List<T>(this.vertices); } }

    #region Overrides and equality
    /// <summary>
    /// Check if two segments are equal
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator ==(SegmentD<T> a, SegmentD<T> b) => a.Equals(b);

    /// <summary>
    /// Check if two segments are not equal
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator !=(SegmentD<T> a, SegmentD<T> b) => !a.Equals(b);

    /// <summary>
    /// Check if the segment is equal to the other object
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public override bool Equals(object a)
    {
      if (a is SegmentD<T>)
      {
        // Unboxes and defers to the typed Equals, so both overloads give the same answer.
        return this.Equals((SegmentD<T>)a);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Get hash code of the segment
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode() => this.vertices[0].GetHashCode() ^ this.vertices[1].GetHashCode();
    #endregion
  }
}
