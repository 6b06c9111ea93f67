namespace Cyvirel.ImageMath {
	using System;
	using System.Linq;

	public partial class LinearScaleInfo<T> {
		/// <summary>
		/// A copy of other (its scale factors are copied too).
		/// </summary>
		public LinearScaleInfo(ILinearScaleInfo<T> other) : this(other.Offset, other.ScaleFactors) {
		}

		/// <summary>
		/// Equal when the offsets and all scale factors, in order, are equal.
		/// </summary>
		public bool ValueEquals(ILinearScaleInfo<T> other) {
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (!m_offset.Equals(other.Offset)) return false;
			if (m_scaleFactors == null || other.ScaleFactors == null) return m_scaleFactors == other.ScaleFactors;
			return m_scaleFactors.SequenceEqual(other.ScaleFactors);
		}
	}
}
