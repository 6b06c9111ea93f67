/*
 * Builds a 2D Delaunay triangulation of a point set by growing a triangle fan outward from a seed
 * triangle and then flipping edges. The constructor picks three seed points near the centroid and
 * orders the rest by distance from the seed circumcircle's center. setUpDelanuaryTriangles then
 * adds each point against the current hull and links neighbors by triangle index. flipToDelaunay
 * repairs triangles whose circumcircle holds the opposite point and maps the index triangles back
 * to point triangles. All stages share the RadiusPoint list, whose Index fields must equal list
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
    /// <summary>
    /// Performs 2D delaunay triangulation.
    /// </summary>
    public partial class DelaunayTriangulation<T> where T : IHaveXY<double>, IEquatable<T>
    {
        /// <summary>
        /// The triangles resulted from triangulation.
        /// </summary>
        private List<Triangle<T>> _triangles;

        public DelaunayTriangulation(IEnumerable<T> points)
        {
            // Counted once so that the size checks and the three-point shortcut below agree.
            var pointCount = points.Count();

            if (pointCount < 3)
                throw new ArgumentException("Cannot triangulate fewer than 3 points.");

            // Points are grouped by coordinates only, so two distinct T values at the same X and Y
            // also make this throw.
            if (points.GroupBy(x => new PointD(x.X, x.Y)).Any(x => x.Count() > 1))
                throw new InvalidOperationException("Duplicate points are not yet supported.");

            // Exactly three points form the whole result as one triangle, with no hull growth and
            // no flipping.
            if (pointCount == 3)
            {
                _triangles = new List<Triangle<T>>
                {
                    new Triangle<T>(points)
                };

                return;
            }
            else
            {
                // Seed vertex one is the input point nearest the arithmetic mean, not the mean
                // itself.
                var closest = mean(points);

                // Seed vertex two is the point nearest seed vertex one.
                var start = points.Except(closest).OrderBy(o => o.DistanceToXY(closest)).First();

                // Seed vertex three is chosen to give the smallest circumcircle with the first two
                // seed vertices.
                var end = getClosestLinePoint(closest, start, points);

                // Reorders the seeds so they turn right-handed, which gives the seed hull edges
                // the orientation IsAhead relies on.
                var supertriangle = getSuperTriangle(closest, start, end);

                // The remaining points are sorted ascending by distance from the seed
                // circumcircle's center, so the hull grows outward in that order.
                var circles = points.Except(new[] { closest, start, end }) // no other points allowed on structural triangle.
                                    .Select(o => new RadiusPoint(o, o.DistanceToXY(supertriangle.CircumscribeCenter)))
                                    .OrderBy(o => o.Radius)
                                    .ToList();

                // Inserting the reversed vertices one by one at position 0 leaves the seeds at
                // positions 0, 1 and 2 in their right-handed order; their Radius is distance from
                // the third seed and is never re-sorted.
                foreach (var m in supertriangle.Vertices.Reverse())
                {
                    circles.Insert(0, new RadiusPoint(m, end.DistanceToXY(m)));
                }

                {
                    // Index must equal list position, because edges and IndexTriangle store these
                    // numbers and flipToDelaunay reads circles[index].Point.
                    var index = 0;

                    foreach (var circle in circles)
                        circle.Index = index++;
                }

                var triangles = setUpDelanuaryTriangles(circles);

                _triangles = flipToDelaunay(circles, triangles);
            }
        }
        /// <summary>
        /// The triangles resulted from the triangulation.
        /// </summary>
        public IReadOnlyCollection<Triangle<T>> Triangles
        {
            get { return _triangles; }
        }
        /// <summary>
        /// Finds the arithmetic mean with MeanXY, then returns whichever input point lies nearest
        /// it, so the result is always one of the inputs.
        /// </summary>
        internal static T mean(IEnumerable<T> points)
        {
            var meanPoint = points.MeanXY();

            return
                  points.OrderBy(o => o.DistanceTo(meanPoint))
                        .First();
        }

        /// <summary>
        /// Scans candidates nearest-first and keeps the one whose triangle with center and
        /// startPoint has the smallest circumradius; the first candidate is the fallback.
        /// </summary>
        internal static T getClosestLinePoint(T center, T startPoint, IEnumerable<T> points)
        {
            var usedPoints = new[] { center, startPoint };

            var minRadius = double.MaxValue;

            var checkPoints = points.Except(usedPoints)
                .Select(o => new KeyValuePair<T, double>(o, o.DistanceToXY(center)))
                    .OrderBy(o => o.Value)
                    .ToList();

            var newPoint = checkPoints.First().Key;

            foreach (var checkPoint in checkPoints) {
                // A circle through center and a candidate at distance d has radius at least d/2,
                // so once d exceeds twice the best radius no later, farther candidate can win.
                // Example: best radius 3, candidate at distance 7 gives radius at least 3.5. On
                // the first pass 2 * MaxValue overflows to infinity, so no break happens.
                if (checkPoint.Value > 2 * minRadius)
                    break;

                var r = new Triangle<T>(usedPoints.Concat(checkPoint.Key));

                if (r.CircumscribeRadius < minRadius) {
                    newPoint = checkPoint.Key;
                    minRadius = r.CircumscribeRadius;
                }
            }

            return newPoint;
        }

        /// <summary>
        /// Swaps b and c when a, b, c is not right-handed under the 1e-09 tolerance, so the
        /// returned triangle always has the right-handed order.
        /// </summary>
        internal static Triangle<T> getSuperTriangle(T a, T b, T c)
        {
            return a.GetCirculation(b, c, 1e-09) == Circulation.RightHanded
                             ? new Triangle<T>(new[] { a, b, c })
                             : new Triangle<T>(new[] { a, c, b });
        }

        /// <summary>
        /// Keeps edges as the current hull in cyclic order; each Edge holds its start point, its
        /// direction and the index of the triangle just inside it. In every IndexTriangle,
        /// NeighborX is the triangle across the edge running from vertex X to the next vertex in A,
        /// B, C order, and -1 marks a hull edge.
        /// </summary>
        internal List<IndexTriangle> setUpDelanuaryTriangles(IReadOnlyList<RadiusPoint> circles)
        {
            var triangles = new List<IndexTriangle>();
            var edges = new List<Edge>();

            // The seed triangle is index 0 and is the only triangle that is not part of a fan.
            triangles.Add(new IndexTriangle(circles[0], circles[1], circles[2]));

            // Edge i runs from circles[i] to circles[(i + 1) % 3], and all three border triangle
            // 0.
            for (var i = 0; i < 3; i++)    // seed structure edges.
                edges.Add(new Edge(circles[i], circles[(i + 1) % 3].Point, 0));

            foreach (var circle in circles.Skip(3))
            {
                // Scans forward from edges[0] past edges the point can see, stopping at the first
                // edge it cannot see.
                var index = -1;
                while (IsAhead(circle.Point, edges[++index]))
                    ;

                // Advances, wrapping around, to the first visible edge after a hidden one, so
                // index starts the visible run even when that run wraps past the end of the list.
                while (!IsAhead(circle.Point, edges[index]))
                    index = (index + 1) % edges.Count;

                Edge
                  deleteCloseEdge = null,
                  deleteFarEgde = null;

                var deleteRange = new List<int>();

                // Each visible edge gets one fan triangle (new point, edge end, edge start);
                // edges[nextIndex] starts where edges[index] ends, so its point is the end vertex.
                while (IsAhead(circle.Point, edges[index]))
                {
                    var nextIndex = (index + 1) % edges.Count;

                    var triangle = new IndexTriangle(circle, edges[nextIndex], edges[index]);
                    // Edge B to C of the new triangle is the old hull edge, so its neighbor is the
                    // triangle already inside that edge.
                    triangle.NeighborB = edges[index].NextIndex;

                    triangles.Add(triangle);
                    var tempTriangleIndex = triangles.Count - 1;

                    // Points the inner triangle's matching neighbor slot back at the new triangle.
                    linkTriangle(edges[index], triangles, tempTriangleIndex);

                    if (deleteCloseEdge == null)
                    {
                        // The close edge runs from the first visible edge's start to the new point
                        // and is set only once; the far edge is rewritten on every step, so it
                        // ends at the end vertex of the last visible edge.
                        deleteCloseEdge = new Edge(edges[index], circle.Point, tempTriangleIndex);
                        deleteFarEgde = new Edge(circle, edges[nextIndex].Point, tempTriangleIndex);
                    }
                    else
                    {
                        deleteFarEgde = new Edge(circle, edges[nextIndex].Point, tempTriangleIndex);
                        // Consecutive fan triangles share the edge from the new point to their
                        // common vertex: it is C to A here and A to B in the previous triangle.
                        triangle.NeighborC = tempTriangleIndex - 1;

                        triangles[tempTriangleIndex - 1].NeighborA = tempTriangleIndex;
                    }

                    deleteRange.Add(index);

                    index = (index + 1) % edges.Count;
                }

                // Removes from the highest index down so the smaller stored indexes stay valid.
                foreach (var del in deleteRange.OrderByDescending(x => x))
                    edges.RemoveAt(del);

                // The two new edges replace the run at its lowest index, close before far.
                // Example: visible indexes 5 and 0 in six edges leave old edges 1 to 4; the insert
                // at 0 gives close, far, 1, 2, 3, 4, which is the old cyclic order 4, close, far,
                // 1.
                var insert = deleteRange.Min();

                edges.Insert(insert, deleteFarEgde);
                edges.Insert(insert, deleteCloseEdge);
            }

            return triangles;
        }

        internal List<Triangle<T>> flipToDelaunay(List<RadiusPoint> circles, List<IndexTriangle> triangles)
        {
            // Starts with every triangle, then rechecks only the triangles the previous pass
            // changed.
            var changed = flipAllEdges(circles, triangles);

            var iterations = 0;
            // One counter caps both phases together: at most 49 ordinary rounds here, and then
            // rounds up to a total of 99.
            while (changed.Count > 0 && (++iterations < 50))
            {
                changed = flipEdges(circles, triangles, changed);
            }

            // This pass examines only triangles with a hull edge and lets flips through that the
            // ordinary passes skip.
            changed = flipAllEdgesFinal(circles, triangles); // second pass with more less strict math

            while (changed.Count > 0 && (++iterations < 100))
            {
                changed = flipEdges(circles, triangles, changed);
            }

            // Maps each vertex index back to its point through circles, which relies on Index
            // matching list position.
            return triangles.Select(dt => // translate back to relateable triangles.
                new Triangle<T>(new[] { circles[dt.A].Point, circles[dt.B].Point, circles[dt.C].Point }))
                .ToList();
        }

        internal List<int> flipAllEdges(List<RadiusPoint> circles, List<IndexTriangle> triangles)
        {
            return flipEdges(circles, triangles, Enumerable.Range(0, triangles.Count), false);
        }

        internal List<int> flipEdges(List<RadiusPoint> circles, List<IndexTriangle> triangles, List<int> indexes)
        {
            return flipEdges(circles, triangles, indexes, false);
        }

        internal List<int> flipAllEdgesFinal(List<RadiusPoint> circles, List<IndexTriangle> triangles)
        {
            return flipEdges(circles, triangles, Enumerable.Range(0, triangles.Count), true);
        }

        /// <summary>
        /// Examines the edges of each listed triangle in the order B, A, C and does at most one
        /// flip per triangle. A flip replaces the triangle and its neighbor in place with two new
        /// triangles and returns both indexes for the next round, so the list can hold repeats. The
        /// triangle was read before any flip, so later flips in the same pass do not change the
        /// branches taken for it.
        /// </summary>
        internal List<int> flipEdges(List<RadiusPoint> circles, List<IndexTriangle> triangles, IEnumerable<int> indexes, bool bFinal)
        {
            var result = new List<int>();

            foreach (var thisIndex in indexes)
            {
                var triangle = triangles[thisIndex];
                var flipped = false;

                int neighborIndex;
                int oppositePoint;
                int outerNeighbor1;
                int outerNeighbor2;
                int innerNeighbor1;
                int innerNeighbor2;

                // In the final pass an edge is examined only when one of the triangle's other two
                // edges has no neighbor.
                if (triangle.NeighborB >= 0 && (!bFinal || triangle.NeighborC < 0 || triangle.NeighborA < 0))
                {
                    neighborIndex = triangle.NeighborB;
                    var neighbor = triangles[neighborIndex];

                    // Finds which of the neighbor's edges is shared; the shared edge runs the
                    // other way there, so the matching vertex check guards the neighbor links. The
                    // opposite point and the neighbor's two outer edges follow from that slot.
                    if (neighbor.NeighborA == thisIndex)
                    {
                        oppositePoint = neighbor.C;
                        if (triangle.B != neighbor.B)
                            throw new InvalidOperationException("edge and flippable triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborC;
                        outerNeighbor2 = neighbor.NeighborB;
                    }
                    else if (neighbor.NeighborC == thisIndex)
                    {
                        oppositePoint = neighbor.B;
                        if (triangle.B != neighbor.A)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborB;
                        outerNeighbor2 = neighbor.NeighborA;
                    }
                    else if (neighbor.NeighborB == thisIndex)
                    {
                        oppositePoint = neighbor.A;
                        if (triangle.B != neighbor.C)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborA;
                        outerNeighbor2 = neighbor.NeighborC;
                    }
                    else
                        throw new InvalidOperationException("neighboring triangle not connected");

                    // Vertices are rotated so the shared edge B to C comes last; a flip happens
                    // when CircumCircleContains, with its small negative tolerance, reports that
                    // the opposite point lies in the circle.
                    if (arbitrateShareEdge(circles[triangle.A], circles[triangle.B], circles[triangle.C], circles[oppositePoint].Point))
                    {
                        innerNeighbor1 = triangle.NeighborC;
                        innerNeighbor2 = triangle.NeighborA;

                        // Outside the final pass, a flip is skipped when a new triangle would get
                        // the same neighbor, including -1 for two hull edges, on two of its edges.
                        if (bFinal || (innerNeighbor1 != outerNeighbor1 && innerNeighbor2 != outerNeighbor2))
                        {
                            // The new diagonal runs from A to the opposite point: first keeps C,
                            // second keeps B, and the two point at each other across that
                            // diagonal.
                            var first = new IndexTriangle(triangle.A, oppositePoint, triangle.C);
                            first.NeighborA = neighborIndex;
                            first.NeighborB = outerNeighbor1;
                            first.NeighborC = innerNeighbor1;

                            var second = new IndexTriangle(triangle.A, triangle.B, oppositePoint);
                            second.NeighborA = innerNeighbor2;
                            second.NeighborB = outerNeighbor2;
                            second.NeighborC = thisIndex;

                            result.Add(thisIndex);
                            result.Add(neighborIndex);

                            // first takes this triangle's slot and second takes the neighbor's
                            // slot, so only the two outer triangles that moved need their
                            // back-links changed.
                            triangles[thisIndex] = first;
                            triangles[neighborIndex] = second;

                            flipped = true;

                            // Reconnect neighboring triangle data.
                            if (outerNeighbor1 >= 0)
                                swapNeighbor(triangles[outerNeighbor1], neighborIndex, thisIndex);

                            // The triangle across A to B now borders second, which sits at
                            // neighborIndex.
                            if (innerNeighbor2 >= 0)
                                swapNeighbor(triangles[innerNeighbor2], thisIndex, neighborIndex);
                        }
                    }
                }

                // The same flip across edge A to B, with vertices rotated one step (C, A, B) so
                // the same pattern applies.
                if (!flipped && triangle.NeighborA >= 0 && (!bFinal || triangle.NeighborB < 0 || triangle.NeighborC < 0))
                {
                    neighborIndex = triangle.NeighborA;
                    var neighbor = triangles[neighborIndex];

                    if (neighbor.NeighborA == thisIndex)
                    {
                        oppositePoint = neighbor.C;
                        if (triangle.A != neighbor.B)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborC;
                        outerNeighbor2 = neighbor.NeighborB;
                    }
                    else if (neighbor.NeighborC == thisIndex)
                    {
                        oppositePoint = neighbor.B;
                        if (triangle.A != neighbor.A)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborB;
                        outerNeighbor2 = neighbor.NeighborA;
                    }
                    else if (neighbor.NeighborB == thisIndex)
                    {
                        oppositePoint = neighbor.A;
                        if (triangle.A != neighbor.C)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborA;
                        outerNeighbor2 = neighbor.NeighborC;
                    }
                    else
                        throw new InvalidOperationException("This should not happen");

                    // Shared edge A to B comes last in this rotation.
                    if (arbitrateShareEdge(circles[triangle.C], circles[triangle.A], circles[triangle.B], circles[oppositePoint].Point))
                    {
                        innerNeighbor1 = triangle.NeighborB;
                        innerNeighbor2 = triangle.NeighborC;

                        if (bFinal || (innerNeighbor1 != outerNeighbor1 && innerNeighbor2 != outerNeighbor2))
                        {
                            var first = new IndexTriangle(triangle.C, oppositePoint, triangle.B);
                            first.NeighborA = neighborIndex;
                            first.NeighborB = outerNeighbor1;
                            first.NeighborC = innerNeighbor1;

                            var second = new IndexTriangle(triangle.C, triangle.A, oppositePoint);
                            second.NeighborA = innerNeighbor2;
                            second.NeighborB = outerNeighbor2;
                            second.NeighborC = thisIndex;

                            result.Add(thisIndex);
                            result.Add(neighborIndex);

                            triangles[thisIndex] = first;
                            triangles[neighborIndex] = second;

                            flipped = true;

                            if (outerNeighbor1 >= 0)
                                swapNeighbor(triangles[outerNeighbor1], neighborIndex, thisIndex);

                            if (innerNeighbor2 >= 0)
                                swapNeighbor(triangles[innerNeighbor2], thisIndex, neighborIndex);
                        }
                    }
                }

                // The same flip across edge C to A, with vertices rotated as B, C, A.
                if (!flipped && triangle.NeighborC >= 0 && (!bFinal || triangle.NeighborA < 0 || triangle.NeighborB < 0))
                {
                    neighborIndex = triangle.NeighborC;
                    var neighbor = triangles[neighborIndex];

                    if (neighbor.NeighborA == thisIndex)
                    {
                        oppositePoint = neighbor.C;
                        if (triangle.A != neighbor.A)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborC;
                        outerNeighbor2 = neighbor.NeighborB;
                    }
                    else if (neighbor.NeighborC == thisIndex)
                    {
                        oppositePoint = neighbor.B;
                        if (triangle.A != neighbor.C)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborB;
                        outerNeighbor2 = neighbor.NeighborA;
                    }
                    else if (neighbor.NeighborB == thisIndex)
                    {
                        oppositePoint = neighbor.A;
                        if (triangle.A != neighbor.B)
                            throw new InvalidOperationException("edge and neighboring triangle are not on the same edge");

                        outerNeighbor1 = neighbor.NeighborA;
                        outerNeighbor2 = neighbor.NeighborC;
                    }
                    else
                        throw new InvalidOperationException("This should not happen");

                    // Shared edge C to A comes last in this rotation.
                    if (arbitrateShareEdge(circles[triangle.B], circles[triangle.C], circles[triangle.A], circles[oppositePoint].Point))
                    {
                        innerNeighbor1 = triangle.NeighborA;
                        innerNeighbor2 = triangle.NeighborB;

                        if (bFinal || (innerNeighbor1 != outerNeighbor1 && innerNeighbor2 != outerNeighbor2))
                        {
                            var first = new IndexTriangle(triangle.B, oppositePoint, triangle.A);
                            first.NeighborA = neighborIndex;
                            first.NeighborB = outerNeighbor1;
                            first.NeighborC = innerNeighbor1;

                            var second = new IndexTriangle(triangle.B, triangle.C, oppositePoint);
                            second.NeighborA = innerNeighbor2;
                            second.NeighborB = outerNeighbor2;
                            second.NeighborC = thisIndex;

                            result.Add(thisIndex);
                            result.Add(neighborIndex);

                            triangles[thisIndex] = first;
                            triangles[neighborIndex] = second;

                            // Reconnect neighboring triangle data
                            if (outerNeighbor1 >= 0)
                                swapNeighbor(triangles[outerNeighbor1], neighborIndex, thisIndex);

                            // The triangle across B to C now borders second at neighborIndex.
                            if (innerNeighbor2 >= 0)
                                swapNeighbor(triangles[innerNeighbor2], thisIndex, neighborIndex);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Computes the 2D cross product of (edge start minus point) with the edge direction; a
        /// positive value means the point sees the edge. Example: edge from (0,0) with direction
        /// (1,0) and point (0,1) gives c1 = (0,-1) and c2 = 0*0 - (-1)*1 = 1, so it is ahead; the
        /// point (0,-1) gives -1.
        /// </summary>
        internal static bool IsAhead(T point, Edge edge)
        {
            var c1 = new PointD(edge.Point) - new PointD(point);
            var c2 = c1.Width * edge.Slope.Height - c1.Height * edge.Slope.Width;

            return c2 > 0;
        }

        /// <summary>
        /// Finds the vertex of the inner triangle equal to the edge's start and sets that slot,
        /// which under the neighbor rule is the slot for the edge that starts there.
        /// </summary>
        internal static void linkTriangle(Edge edge, List<IndexTriangle> triangles, int triangle)
        {
            var checkTri = triangles[edge.NextIndex];
            var start = edge.Index;

            if (checkTri.A == start)
                checkTri.NeighborA = triangle;
            else if (checkTri.B == start)
                checkTri.NeighborB = triangle;
            else
                checkTri.NeighborC = triangle;
        }

        /// <summary>
        /// Builds the triangle from the three points in the given order and asks whether test lies
        /// inside its circumcircle under the small negative tolerance.
        /// </summary>
        internal static bool arbitrateShareEdge(RadiusPoint point1, RadiusPoint point2, RadiusPoint point3, T test)
        {
            var points = new T[3];
            points[0] = point1.Point;
            points[1] = point2.Point;
            points[2] = point3.Point;

            var check = new Triangle<T>(points);

            return check.CircumCircleContains(test, -0.0000000001);
        }

        /// <summary>
        /// Changes only the first slot that matches pre; the triangle is left as it is if no slot
        /// matches.
        /// </summary>
        internal static void swapNeighbor(IndexTriangle triangle, int pre, int post)
        {
            if (triangle.NeighborA == pre)
                triangle.NeighborA = post;
            else if (triangle.NeighborB == pre)
                triangle.NeighborB = post;
            else if (triangle.NeighborC == pre)
                triangle.NeighborC = post;
        }

        internal partial class RadiusPoint
        {
            /// <summary>
            /// The input point that this entry wraps.
            /// </summary>
            public T Point;
            /// <summary>
            /// Position in the circles list; triangles and edges refer to points through it.
            /// </summary>
            public int Index;
            /// <summary>
            /// Sort key: distance from the seed circumcircle's center, and for the seeds, distance
            /// from the third seed.
            /// </summary>
            public double Radius;

            public RadiusPoint(T point, int index, double radius)
            {
                Point = point;
                Index = index;
                Radius = radius;
            }
        }

        /// <summary>
        /// A hull edge whose inherited Point and Index are its start vertex.
        /// </summary>
        internal sealed class Edge : RadiusPoint
        {
            /// <summary>
            /// Direction vector from the start point to the end point, as read by IsAhead.
            /// </summary>
            public IHaveWidthHeight<double> Slope;
            /// <summary>
            /// Index of the triangle just inside this hull edge.
            /// </summary>
            public int NextIndex;

            public Edge(RadiusPoint point, T end, int nextIndex) : base(point)
            {
                Slope = (IHaveWidthHeight<double>)(new PointD(end) - new PointD(Point));
                NextIndex = nextIndex;
            }

            public Edge(Edge val) : base(val)
            {
                NextIndex = val.NextIndex;
            }
        }

        internal sealed partial class IndexTriangle
        {
            /// <summary>
            /// A, B and C are positions in the circles list, not coordinates.
            /// </summary>
            public int A;
            public int B;
            public int C;
            /// <summary>
            /// Neighbor indexes into the triangle list, where -1 marks a hull edge; each new
            /// triangle starts with all three at -1.
            /// </summary>
            public int NeighborA;
            public int NeighborB;
            public int NeighborC;

            public IndexTriangle(int a, int b, int c)
            {
                A = a;
                B = b;
                C = c;
                NeighborA = -1;
                NeighborB = -1;
                NeighborC = -1;
            }
        }
    }
}
