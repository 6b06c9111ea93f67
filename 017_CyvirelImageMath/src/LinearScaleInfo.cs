/*
 * Holds an offset and a set of scale factors for a linear scale. The constructor copies the factor
 * array, but ScaleFactors hands back the stored array itself.
 */
namespace Cyvirel.ImageMath {
	using System;
	using System.Linq;
	using FenteRia;

	public partial class LinearScaleInfo<T> : ILinearScaleInfo<T>, IValueEqualityComparable<ILinearScaleInfo<T>> where T : IConvertible, IEquatable<T>, IComparable<T> {
		protected T								m_offset;
		protected T[]							m_scaleFactors;

		public LinearScaleInfo(T offset, T[] scaleFactors) {
			m_offset							= offset;
			m_scaleFactors						= scaleFactors.ToArray();
			}

		public T Offset {
			get { return m_offset; }
			}

		public T[] ScaleFactors {
			get { return m_scaleFactors; }
			}
		}
	}
