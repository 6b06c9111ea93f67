using FenteRia;
using Mango.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	/// <summary>
	/// species a Region of Interest as summa a free form rectangle with possibly some fields and some other stuff in it.
	/// </summary>
	[MangoSerialization(SerializeAs = "ROIAnnotation")]
	public partial class ROIAnnotation : AnnotationBase, IAnnotationCollection, IValueEqualityComparable<ROIAnnotation>
	{
		private List<RectangleAnnotation> m_fields;

		private List<PointD> m_perimeter;

		public ROIAnnotation(List<PointD> perimeter, List<RectangleAnnotation> fields, double resolution, string createdBy)
			: base(perimeter.BoundsRect(), resolution, createdBy)
		{
			if (fields != null)
			{
				// Every field must share the ROI's resolution so their bounds are in the same
				// units.
				if (fields.Any(f => f.Resolution != this.Resolution))
					throw new ArgumentException("fields needs to have homogenous resolution with the ROI it belongs to");
				// Only overlap with the ROI's bounding rectangle is checked, so a field may extend
				// past it or lie outside the polygon itself.
				if (fields.Any(f => !Bounds.IntersectsWith(f.Bounds)))
					throw new ArgumentException("no field can be outside of the enclosing RectArea of this ROI");
			}

			m_fields = fields;
			m_perimeter = perimeter;
		}

		public IList<RectangleAnnotation> Fields
		{
			get { return (m_fields == null) ? null : m_fields.AsReadOnly(); }
		}

		public IList<PointD> Perimeter
		{
			get { return (m_perimeter == null) ? null : m_perimeter.AsReadOnly(); }
		}

		public override bool Contains(PointD point)
		{
			// Cheap bounding-box rejection before the per-edge polygon test.
			if (!Bounds.Contains(point))
				return false;

			return PointInPolygon(m_perimeter.ToArray(), point);
		}

		/// <summary>
		/// Determine whether the specified point is contained by the specified polygon.
		/// </summary>
		/// <param name="polygon">The vertices of the polygon to use in the calculation.</param>
		/// <param name="testPoint">The point to test.</param>
		/// <returns>True if the polygon contains the point, false if not.</returns>
		/// <remarks>
		/// This hit test is based upon the crossing number algorithm.
		/// </remarks>
		public static bool PointInPolygon(PointD[] polygon, PointD testPoint)
		{
			int i, j;
			bool inside = false;
			double pointX = testPoint.X, pointY = testPoint.Y;
			for (i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				// The first condition selects edges that straddle the horizontal line through the
				// point, which also keeps the division below from hitting a zero height.
				if (((polygon[i].Y > pointY) != (polygon[j].Y > pointY)) &&
					(pointX < (polygon[j].X - polygon[i].X) * (pointY - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) + polygon[i].X))
				{
					// Each edge crossed to the right of the point toggles the state; an odd count
					// means inside. With fewer than two vertices no edge straddles, so the result
					// is false.
					inside = !inside;
				}
			}

			return inside;
		}

		/// <summary>
		/// Visits the Annotation tree.
		/// </summary>
		/// <returns>Tree-visiting collection</returns>
		public IEnumerable<AnnotationBase> Visit()
		{
			// Yields only the direct fields, not the ROI itself; with no fields the sequence is
			// empty.
			if (m_fields != null)
			{
				foreach (var field in m_fields)
				{
					yield return field;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("ROI: {0} (perimeter: {1} points, fields: {2})", Bounds, m_perimeter.Count, (m_fields == null) ? 0 : m_fields.Count);
		}

		public bool ValueEquals(ROIAnnotation b)
		{
			if (!base.ValueEquals(b)) return false;
			if (!m_perimeter.SequenceEqualSafe(b.m_perimeter)) return false;
			return m_fields.ValueEqualsSafe(b.m_fields);
		}

		/// <summary>
		/// Serialize the object
		/// </summary>
		/// <param name="ser">serializer object</param>
		public override void Serialize(Serializer ser)
		{
			// The version is written first because Deserialize reads it before anything else to
			// pick the layout.
			ser.Serialize(1, "ser_version");
			base.Serialize(ser);
			ser.Serialize(m_fields, "m_fields");
			ser.Serialize(m_perimeter, "m_perimeter");
		}

		/// <summary>
		/// Deserialize the object
		/// </summary>
		/// <param name="ser">serializer object</param>
		public override void Deserialize(Serializer ser)
		{
			// Only version 1 is understood; any other version throws after the base data has been
			// read.
			int ser_version = ser.Deserialize<int>("ser_version");
			base.Deserialize(ser);
			if (ser_version == 1)
			{
				m_fields = ser.Deserialize<List<RectangleAnnotation>>("m_fields");
				m_perimeter = ser.Deserialize<List<PointD>>("m_perimeter");
			}
			else
			{
				throw SerializerUtilities.MakeBadVersionException(this, ser_version, "ROIAnnotation.Deserialize");
			}
		}
	}
}
