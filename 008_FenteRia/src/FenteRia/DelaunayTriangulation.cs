using System;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
  /// <summary>
  /// Triangulate a set of points
  /// </summary>
  public class DelaunayTriangulation<T> where T : IHaveXY<double>, IEquatable<T>
  {
    /// <summary>
    /// List of Triangles in the mesh.
    /// </summary>
    public IReadOnlyList<Triangle<T>> Triangles
    {
      get
      {
        return m_triangles;
      }
    }

    /// <summary>
    /// Initialize and run the algorithm
    /// </summary>
    /// <param name="vertices"></param>
    /// <param name="makeObjectFunctor">Allows us to create new T objects</param>
    /// <param name="calculationEps">This is the tolerance for the circumcircle points calculated by the Triangle class methods</param>
    public DelaunayTriangulation(IEnumerable<T> vertices, Func<PointD, T> makeObjectFunctor, double calculationEps = 1e-9)
    {
      m_vertices.AddRange(vertices);

      // Needs at least one vertex, since Min and Max throw on an empty sequence.
      var superVertices = MakeSuperTriangleVertices(makeObjectFunctor);
      m_superTriangle = new Triangle<T>(superVertices);
      m_triangles.Add(m_superTriangle);

      // The loop inside reads m_vertices, so the vertices argument is enumerated only once, by
      // AddRange.
      AddPoints(vertices, calculationEps);

      RemoveSuperTriangleVertices();
    }

    /// <summary>
    /// The super triangle vertices are a made up set of vertices that contain all the input points.  After the
    /// triangulation is complete, we remove those vertices leaving only our input points, but potentially leaving edge
    /// segments to be created on the edges of the polygon
    /// </summary>
    /// <returns></returns>
    private IEnumerable<T> MakeSuperTriangleVertices(Func<PointD, T> makeObject)
    {
      var xSpan = new Range<double>(m_vertices.Min(v => v.X), m_vertices.Max(v => v.X));
      var ySpan = new Range<double>(m_vertices.Min(v => v.Y), m_vertices.Max(v => v.Y));
      var bb = new RectangleD(xSpan.Min, ySpan.Min, xSpan.Max - xSpan.Min, ySpan.Max - ySpan.Min);

      // The vertices sit 1.01 times the box size out from the centre line or the top edge, so the
      // triangle encloses every input point.
      double halfHeight = bb.Height * 1.01;
      double halfWidth = bb.Width * 1.01;

      return new T[]
      {
          makeObject(new PointD(bb.Center.X, bb.Top - halfHeight)),
          makeObject(new PointD(bb.Center.X - halfWidth, bb.Top + halfHeight)),
          makeObject(new PointD(bb.Center.X + halfWidth, bb.Top + halfHeight))
      };
    }

    /// <summary>
    /// Adds the vertices from the input list to the mesh in turn
    /// </summary>
    /// <param name="vertices"></param>
    private void AddPoints(IEnumerable<T> vertices, double calculationEps)
    {
      foreach (var vertex in m_vertices)
      {
        // identify all our triangles whose circumcircle contains the current input vertex
        // generate the list of segments from those triangles that are not shared

        var segments = new List<SegmentD<T>>();
        var modifiedTriangles = new List<Triangle<T>>();

        // Bowyer–Watson step: every triangle whose circumcircle holds the new point is taken out,
        // leaving a polygonal hole.
        foreach (var triangle in m_triangles)
        {
          if (triangle.CircumCircleContains(vertex, calculationEps))
          {
            modifiedTriangles.Add(triangle);
            var verts = triangle.Vertices;

            segments.Add(new SegmentD<T>(new T[] { verts[0], verts[1] }));
            segments.Add(new SegmentD<T>(new T[] { verts[1], verts[2] }));
            segments.Add(new SegmentD<T>(new T[] { verts[2], verts[0] }));
          }
        }

        foreach (var tri in modifiedTriangles)
        {
          m_triangles.Remove(tri);
        }

        // Removes duplicates from polygon edges
        var positionsToRemove = new List<int>();
        for (int j = 0; j < segments.Count - 1; j++)
        {
          for (int k = j + 1; k < segments.Count; k++)
          {
            // An edge shared by two removed triangles lies inside the hole, so both copies are
            // dropped; this relies on SegmentD's == operator.
            if (segments[j] == segments[k])
            {
              positionsToRemove.Add(j);
              positionsToRemove.Add(k);
            }
          }
        }

        // Indexes are removed from highest to lowest so earlier positions do not shift.
        positionsToRemove.Sort();
        positionsToRemove.Reverse();
        foreach (var pos in positionsToRemove)
        {
          segments.RemoveAt(pos);
        }

        // now form the edge polygons into the triangles by adding the point to an edge
        // since this is a "polygon" we're tacking a vertex onto each to create our new triangles
        foreach (var segment in segments)
        {
          // Joining each boundary edge to the new point fills the hole again with triangles.
          m_triangles.Add(new Triangle<T>(segment.Vertices.Concat(new T[] { vertex })));
        }
      }
    }

    /// <summary>
    /// Identifies and removes triangles that contain vertices belonging to our artificial super triangle
    /// </summary>
    private void RemoveSuperTriangleVertices()
    {
      var superVertices = m_superTriangle.Vertices;
      // Any triangle touching a super-triangle vertex is dropped, so the hull may end up with gaps
      // along its edges.
      var deadTriangles = m_triangles.Where(t => superVertices.Any(v => t.IncludesVertex(v))).ToArray();
      foreach (var deadTri in deadTriangles)
      {
        m_triangles.Remove(deadTri);
      }
    }

    Triangle<T> m_superTriangle;
    List<Triangle<T>> m_triangles = new List<Triangle<T>>();
    List<SegmentD<T>> m_segments = new List<SegmentD<T>>();
    List<T> m_vertices = new List<T>();
    List<T> m_superVertices = new List<T>();
  }
}
