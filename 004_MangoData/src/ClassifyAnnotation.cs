/*
 * Defines two serializable annotations: a classification annotation that holds a list of field
 * annotations, and the field annotation, which stores a per-category coverage table. The parent
 * exposes its fields as a read-only view, yields them one by one through Visit, and summarises
 * them in ToString by status. Both classes write a version number first, then their base data,
 * then their own field. Reading follows the same order and accepts only version 1.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
	[MangoSerializationAttribute (SerializeAs = "ClassifyAnnotation")]
	public partial class ClassifyAnnotation: AnnotationBase, IAnnotationCollection, IValueEqualityComparable<ClassifyAnnotation>
	{
		/// <summary>
		/// Child field annotations: the parent's ToString, ValueEquals, Visit and serialization all
		/// work on this list.
		/// </summary>
		List<ClassifyFieldAnnotation> m_fields;
		
		public System.Collections.Generic.IList<ClassifyFieldAnnotation> Fields
		{
			get {
				// AsReadOnly gives a wrapper over the same list, so callers cannot add or remove
				// fields but still see any later changes to it.
				return m_fields.AsReadOnly ();
			}
		}
		
		/// <summary>
		/// Lazy iterator: fields are yielded one at a time, typed as the base annotation class.
		/// </summary>
		public IEnumerable<AnnotationBase> Visit ()
		{
			foreach(ClassifyFieldAnnotation field in m_fields)
				yield return field;
		}
		
		public override string ToString ()
		{
			// Counts the fields that AnnotationRules does not mark as Ignored, then the total;
			// with 5 fields of which 2 are ignored, the text ends "3(5) field".
			return string.Format ("Classify - {0} rect - {1}({2}) field",
			                      Bounds,
			                      m_fields.Count (a=>AnnotationRules.GetStatus (a) != AnnotationEvent.EventType.Ignored),
			                      m_fields.Count);
		}
		
		public bool ValueEquals (ClassifyAnnotation b)
		{
			// Base values must match and the field lists must compare equal through
			// ValueEqualsSafe.
			return base.ValueEquals (b) &&
					 m_fields.ValueEqualsSafe (b.m_fields);
		}
		
	#region Serialization
		public override void Serialize (Mango.Serialization.Serializer ser)
		{
			// The version is written before the base data, so Deserialize must read it first to
			// stay in step with the stream.
			ser.Serialize (1, "Version");
			base.Serialize (ser);
			ser.Serialize (m_fields, "m_fields");
		}

		public override void Deserialize (Mango.Serialization.Serializer ser)
		{
			int version =  ser.Deserialize<int>("Version");
			base.Deserialize (ser);
			
			// The version check runs after base.Deserialize, so the base data has already been
			// read when an unknown version throws.
			if (version == 1)
			{
				m_fields = ser.Deserialize<List<ClassifyFieldAnnotation>>("m_fields");
			}
			else
				throw SerializerUtilities.MakeBadVersionException (this, version, "Deserializing ClassifyAnnotation");
		}
	#endregion
	}
	
	[MangoSerializationAttribute (SerializeAs = "ClassifyFieldAnnotation")]
	public partial class ClassifyFieldAnnotation: AnnotationBase, IValueEqualityComparable<ClassifyFieldAnnotation>
	{
		/// <summary>
		/// Maps a category name to its coverage value; it is set by the constructor or by
		/// Deserialize.
		/// </summary>
		Dictionary<string, double> m_categoryCoverage;
		
		public ClassifyFieldAnnotation (RectangleD bounds, double resolution, string createdBy, Dictionary<string, double> categoryCoverage)
			:base (bounds, resolution, createdBy)
		{
			m_categoryCoverage = categoryCoverage;
		}
		
		public double GetTissueCategoryCoverage (string category)
		{
			// The dictionary indexer throws KeyNotFoundException for a category that is not in the
			// table.
			return m_categoryCoverage[category];
		}
		
		public override string ToString ()
		{
			return "Classify - field " + Bounds.ToString ();
		}
		
		public bool ValueEquals (ClassifyFieldAnnotation b)
		{
			// Only base values are compared here, so two fields with different coverage tables can
			// still count as equal.
			return base.ValueEquals (b);
		}

	#region Serialization
		public override void Serialize (Mango.Serialization.Serializer ser)
		{
			ser.Serialize (1, "Version");
			base.Serialize (ser);
			ser.Serialize (m_categoryCoverage, "m_categoryCoverage");
		}
		
		public override void Deserialize (Mango.Serialization.Serializer ser)
		{
			int version =  ser.Deserialize<int>("Version");
			base.Deserialize (ser);
			
			if (version == 1)
			{
				m_categoryCoverage = ser.Deserialize<Dictionary<string, double>>("m_categoryCoverage");
			}
			else
				throw SerializerUtilities.MakeBadVersionException (this, version, "Deserializing ClassifyFieldAnnotation");
		}
	#endregion
	}
}
