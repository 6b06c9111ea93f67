using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Scanner.Data
{
    public static partial class DataExtensionHelper
    {
        /// <summary>A convex polygon: its corners in counter-clockwise order.</summary>
        public class ConvexPolygon
        {
            public ConvexPolygon(IReadOnlyList<PointD> vertices)
            {
                Vertices = vertices;
            }

            public IReadOnlyList<PointD> Vertices { get; private set; }

            /// <summary>Enclosed area (shoelace formula); zero for fewer than three corners.</summary>
            public double Area
            {
                get
                {
                    double twice = 0;
                    for (int i = 0; i < Vertices.Count; i++)
                    {
                        var a = Vertices[i];
                        var b = Vertices[(i + 1) % Vertices.Count];
                        twice += a.X * b.Y - b.X * a.Y;
                    }
                    return System.Math.Abs(twice) / 2;
                }
            }
        }

        /// <summary>
        /// The smallest convex polygon holding all the points (monotone chain).
        /// </summary>
        public static ConvexPolygon ConvexHull(IEnumerable<PointD> points)
        {
            var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
                return new ConvexPolygon(sorted);

            var hull = new List<PointD>();
            // Lower chain left to right, then upper chain right to left; each drops points that
            // do not make a left turn.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in pass == 0 ? sorted : Enumerable.Reverse(sorted))
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return new ConvexPolygon(hull);
        }

        private static double Cross(PointD o, PointD a, PointD b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
