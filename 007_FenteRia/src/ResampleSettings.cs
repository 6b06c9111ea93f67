/*
 * Stores an integer resampling factor and a direction, derives a shrink ratio and a label from
 * them, and compares, hashes and serializes by just those two values. The equality operators and
 * the object overload all end in the typed Equals; Deserialize must read the version written first
 * by Serialize and accepts only 1.
 */
using System;
using Mango.Serialization;

namespace FenteRia {
	/// <summary>Resampling settings</summary>
	public struct ResampleSettings : IMangoSerializable, IEquatable<ResampleSettings> {

		public ResampleSettings(int byFactor, SampleType type) {
			factor = byFactor;
			sampleType = type;
		}

		public int Factor {
			get { return factor; }
		}
		private int factor;

		public SampleType SampleType {
			get { return sampleType; }
		}
		private SampleType sampleType;

		public static ResampleSettings Unity {
			get { return new ResampleSettings(1, SampleType.Down); }
		}

		public ResampleSettings Value {
			get { return this; }
		}

		/// <summary>
		/// Downsampling returns the factor itself and any other type its reciprocal: factor 4 gives
		/// 4.0 down and 0.25 up; an upsample factor of 0 gives infinity.
		/// </summary>
		public double ShrinkFactor {
			get {
				if (SampleType == SampleType.Down) {
					return Factor;
				} else {
					return (1.0 / Factor);
				}
			}
		}

		public string Description {
			get {
				// Factor 1 wins over type, so Unity and an upsample by 1 share this label though
				// they are not equal.
				if (Factor == 1) {
					return "No Sampling";
				} else if (SampleType == SampleType.Down) {
					return "Shrink By " + Factor;
				} else {
					return "Enlarge By " + Factor;
				}
			}
		}

		#region IEquatable<ResampleSettings> Members

		public bool Equals(ResampleSettings other) {
			return other.Factor == this.Factor && other.SampleType == this.SampleType;
		}

		#endregion

		public override bool Equals(object other) {
			return (other == null) ? false : base.Equals(other) || ((other is ResampleSettings) && ((ResampleSettings)other).Equals(this));
		}
		public override int GetHashCode() {
			return (Factor.GetHashCode() ^ SampleType.GetHashCode());
		}

		public static bool operator ==(ResampleSettings a, ResampleSettings b) {
			return a.Equals(b);
		}
		public static bool operator !=(ResampleSettings a, ResampleSettings b) {
			return !a.Equals(b);
		}

		#region IMangoSerializable Members
		public void Serialize(Serializer ser) {
			ser.Serialize(1, "Version");
			ser.Serialize(Factor, "Factor");
			ser.Serialize(SampleType, "SampleType");
		}
		public void Deserialize(Serializer ser) {
			int version = ser.Deserialize<int>("Version");
			if (version == 1) {
				factor = ser.Deserialize<int>("Factor");
				sampleType = ser.Deserialize<SampleType>("SampleType");
			} else {
				throw new ArgumentOutOfRangeException(string.Format("Unsupported ResampleSettings version: {0}", version));
			}
		}

		#endregion
	}
}
