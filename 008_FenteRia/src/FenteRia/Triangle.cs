/*
 * Represents a triangle over any point type with X and Y, and caches its bounding box, area and
 * circumscribed circle after first use; nothing clears these caches, so the vertices are treated
 * as fixed after construction. Contains filters by bounding box, then by exact vertex match, then
 * by an angle sum around the point. TriangleWithZ adds a height for any X and Y position by
 * finding the tilt of the plane through its three 3D vertices once and reusing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
    public class Triangle<T> : ITriangle<T> where T : IHaveXY<double>, IEquatable<T>
    {
        protected T[] m_vertices;
        
        protected RectangleD? m_bounds = null;
        private double? m_area = null;
        private PointD? m_circumscribeCenter = null;
        /// <summary>
        /// Set only as a side effect of CalculateCircumscribeCircle, so it holds the radius only
        /// after CircumscribeCenter has been read once.
        /// </summary>
        private double m_circumscribeRadius;

        /// <summary>
        /// Tolerance, in radians, for the angle sum in Contains.
        /// </summary>
        const double THRESHOLD = 0.0001;

        public double Area => (m_area ?? (m_area = CalculateArea())).Value;
        
        public RectangleD Extent => (m_bounds ?? (m_bounds = m_vertices.BoundsRect())).Value;
        
        /// <summary>
        /// The first read computes and stores both the center and the radius.
        /// </summary>
        public PointD CircumscribeCenter => m_circumscribeCenter ?? CalculateCircumscribeCircle();

        public IReadOnlyList<T> Vertices => new List<T>(m_vertices);
        
        public SegmentD<T>[] Segments
        {
            get
            {
                var segments = new SegmentD<T>[3];
                for(int i = 0; i < 3; i++)
                {
                    segments[i] = new SegmentD<T>(m_vertices[i], m_vertices[(i+1)%3]);
                }
                return segments;
            }
        }

        public Triangle(IEnumerable<T> vertices)
        {
            if(vertices.Count() != 3) throw new ArgumentException("Vertices collection must contain 3 points.");
            m_vertices = vertices.ToArray();
        }
        
        public bool Contains(IHaveXY<double> p)
        {
            // Closed bounds admit points on the right and bottom edges, which the half-open
            // Contains would reject.
            if(!Extent.ContainsClosedRight(p)) return false;
            if(m_vertices.Any(v => v.X == p.X && v.Y == p.Y)) return true;
            double angleSum = 0.0d;
            for(int i = 0; i != 3; i++)
                angleSum += GeometryExtensions.IncludedAngle(m_vertices[i], p, m_vertices[(i+1)%3]);
            // The three angles at p, one for each edge, must add up to a full turn of 2π within
            // THRESHOLD for p to count as inside.
            return Math.Abs(angleSum-2.0*Math.PI) < THRESHOLD;
        }

        public bool CircumCircleContains(IHaveXY<double> v, double eps = 1e-9)
        {
            // CircumscribeCenter is evaluated before m_circumscribeRadius in this expression,
            // which fills in the radius on the first call; eps widens the radius by a relative
            // margin, 1e-9 of it by default.
            return CircumscribeCenter.DistanceTo(v) <= m_circumscribeRadius*(1+eps);
        }

        public bool IncludesVertex(T v)
        {
            return m_vertices.Any(tv => v.Equals(tv));
        }

        private PointD CalculateCircumscribeCircle()
        {
            T a = m_vertices[0];
            T b = m_vertices[1];
            T c = m_vertices[2];

			// Proportional to the signed area, so it is zero for collinear vertices and the
			// divisions below then give an infinite or NaN center. For (0,0), (2,0) and (0,2), dd
			// is 8 and the center comes out as (1, 1), with radius √2.
			double dd = 2.0 * (a.X * (b.Y - c.Y) +
							   b.X * (c.Y - a.Y) +
							   c.X * (a.Y - b.Y));

			double aSq = Math.Pow(a.X, 2) + Math.Pow(a.Y, 2);
			double bSq = Math.Pow(b.X, 2) + Math.Pow(b.Y, 2);
			double cSq = Math.Pow(c.X, 2) + Math.Pow(c.Y, 2);

			double x = 1.0 / dd * (aSq * (b.Y - c.Y) +
								   bSq * (c.Y - a.Y) +
								   cSq * (a.Y - b.Y));

			double y = 1.0 / dd * (aSq * (c.X - b.X) +
								   bSq * (a.X - c.X) +
								   cSq * (b.X - a.X));

            m_circumscribeCenter = new PointD(x, y);

            SizeD d = m_circumscribeCenter.Value - new PointD(a);
            m_circumscribeRadius = d.Distance;

			return m_circumscribeCenter.Value;
        }
        
        private double CalculateArea()
        {
            // Translates the vertices so the first one sits at the origin, then applies the
            // shoelace formula, which keeps the products small for far-off coordinates; (0,0),
            // (2,0) and (0,2) give |0+4+0|/2 = 2.
            var verts = m_vertices.Select(p => new PointD(p) - new SizeD(m_vertices[0])).ToArray();
            return Math.Abs(verts[0].X*(verts[1].Y-verts[2].Y) + verts[1].X*(verts[2].Y-verts[0].Y) + verts[2].X*(verts[0].Y-verts[1].Y))/2.0;
        }
    }

    public class TriangleWithZ<T> : Triangle<T>, ITriangle<T> where T : IHaveXYZ<double>, IEquatable<T>
    {
        private SizeD_3D? m_tiltGradient = null;

        public TriangleWithZ(IEnumerable<T> vertices) : base(vertices)
        { }

        /// <summary>
        /// The tilt is computed on the first call and cached; the result is what ProjectAlongLine
        /// returns for p's X and Y and the line from the first vertex along the tilt gradient.
        /// </summary>
        public double PlaceOnPlane(IHaveXY<double> p)
        {
            if(!m_tiltGradient.HasValue) FindPlaneNormal();
            var pAsC = new PointD(p);
            var baseP = new PointD_3D(Vertices[0]);
            return CoordinateExtensions.ProjectAlongLine<PointD_3D>(new PointD_3D[] {baseP, baseP + m_tiltGradient.Value}, pAsC);
        }

        private void FindPlaneNormal()
        {
            var v = new PointD_3D(Vertices[1]) - new SizeD_3D(Vertices[0]);
            var w = new PointD_3D(Vertices[2]) - new SizeD_3D(Vertices[0]);
            
            // Normal of the plane through the three vertices, scaled to unit length next;
            // collinear vertices give a zero normal, and the division then makes every component
            // NaN.
            var vCw = v.Cross(w);
            double vCwMag = PointD_3D.Empty.DistanceTo(vCw);
            var vCwNormalized = vCw * (1.0/vCwMag);
            
            var vCwXY = vCwNormalized.XY;
            double vCwXYMag = PointD.Empty.DistanceTo(vCwXY);

            // One unit along the normal's horizontal lean changes the height by -|XY| / Z, the
            // plane's slope, which falls when the normal's Z is positive.
            double zGrad = -1.0 * vCwXYMag / vCwNormalized.Z;
            
            // A normal with almost no horizontal part means a flat plane, so any horizontal
            // direction works and X is used. Otherwise the gradient is the normal's unit
            // horizontal direction, with zGrad as its height change: a unit normal of (-0.707, 0,
            // 0.707) gives direction (-1, 0) and zGrad -1, so a unit step toward smaller X lowers
            // the height by 1.
            if(vCwXYMag < 0.000001)
                m_tiltGradient = new SizeD_3D(1.0, 0.0, 0.0);
            else
                m_tiltGradient = new SizeD_3D(vCwXY.ToSizeD/vCwXYMag, zGrad);
        }
    }
}
