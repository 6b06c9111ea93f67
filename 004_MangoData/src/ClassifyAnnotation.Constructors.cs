using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Mango.Data
{
	public partial class ClassifyAnnotation
	{
		/// <summary>For the serializer.</summary>
		private ClassifyAnnotation() { }

		/// <summary>
		/// The fields picked from one classified slide. The annotation's bounds enclose all the
		/// fields, which must share one resolution.
		/// </summary>
		public ClassifyAnnotation(List<ClassifyFieldAnnotation> fields, string createdBy)
			: base(fields.Select(f => f.Bounds).Aggregate(RectangleD.Union), fields[0].Resolution, createdBy)
		{
			if (fields.Any(f => f.Resolution != Resolution))
				throw new ArgumentException("fields needs to have homogenous resolution with the annotation they belong to");
			m_fields = fields;
		}
	}

	public partial class ClassifyFieldAnnotation
	{
		/// <summary>For the serializer.</summary>
		private ClassifyFieldAnnotation() { }
	}
}
