/*
 * Models a stain made of several signals, each an array of spectral segments that must share the
 * same spectral bases, with one display color per signal. The constructor checks that the segment
 * lists agree and sets the base color to the average of the given colors. The combined Signal is
 * the element-wise mean of the per-signal curves. MakeStainForUnmix rebuilds every segment list
 * against a cube's segments and returns a new stain. Serialize and Deserialize write and read a
 * versioned record around the base stain's fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Data {
	[MangoSerialization(SerializeAs = "MultiSignalStain")]
	public partial class MultiSignalStain : AbstractStain, IValueEqualityComparable<MultiSignalStain>, IDeepCopyable<MultiSignalStain> {
		const int _Version = 1;

		public List<SpectralSegment[]> SpectralSegmentsList { get; set; }

		/// <summary>
		/// Bases come from the first segment list only, which CheckSegments requires the others to
		/// match; null when there is no list or the first entry is null.
		/// </summary>
		public override SpectralSegmentBasis[] SpectralBases => SpectralSegmentsList is { Count: > 0 } && SpectralSegmentsList[0] != null ?
			SpectralSegmentsList[0].Select(a => (SpectralSegmentBasis)a).ToArray() :
			null;

		public List<float[]> Signals => SpectralSegmentsList != null ? SpectralSegmentsList.Select(StainExtensions.Signal).ToList() : null;

		public override float[] Signal {
			get {
				if (Signals == null || Signals.Count < 1) {
					return null;
				}
				// The length follows the first signal, and each position is averaged over all
				// signals, e.g. [1,3] and [3,5] give [2,4].
				var avg = new float[Signals.First().Length];
				for (var i = 0; i < avg.Length; i++) {
					avg[i] = Signals.Average(a => a[i]);
				}
				return avg;
			}
		}

		public List<Color> Colors { get; private set; }
		void SetColors(List<Color> a) { Colors = a; }

		public MultiSignalStain(string name, DateTime date, EImagingMode mode, IEnumerable<SpectralSegment[]> segmentsList, UnitConversionTable unitConversionTable, EPixelUnitType nativeUnits, string category, IEnumerable<Color> colors) :
			base(name, date, category, string.Empty, unitConversionTable, nativeUnits, mode, BlendColors(colors)) {
			SetColors(colors.ToList());
			CheckSegments(segmentsList);
			SpectralSegmentsList = segmentsList.ToList();
		}

		public bool ValueEquals(MultiSignalStain other) {
			if (!this.ValueEqualsSafe(other)) {
				return false;
			}
			if (!SpectralSegmentsList.SequenceLengthEqualsSafe(other.SpectralSegmentsList)) {
				return false;
			}
			if (SpectralSegmentsList != null) {
				for (var i = 0; i < SpectralSegmentsList.Count; i++) {
					if (!SpectralSegmentsList[i].SequenceEqualSafe(other.SpectralSegmentsList[i], new ValueEqualityComparer<SpectralSegment>())) {
						return false;
					}
				}
			}
			return true;
		}

		public override Color CalculateColor(EPixelUnitType unit) {
			// Each segment list gets its own color from the inherited CalculateColor for this Mode
			// and unit, and these are averaged the same way as the constructor colors.
			return BlendColors(SpectralSegmentsList.Select(a => CalculateColor(Mode, a, unit)));
		}

		public override AbstractStain MakeStainForUnmix(ICubeInfo info) {
			var cubeInfoSegBases = info.SpectralSegments.ToList();
			int[] bandNumbers = null;
			var newSpectralSegmentsList = new List<SpectralSegment[]>();
			foreach (var spectralSegments in SpectralSegmentsList) {
				spectralSegments.MakeSpectralSegmentsForUnmix(cubeInfoSegBases, out bandNumbers, out List<SpectralSegment> newSpectralSegments);
				newSpectralSegmentsList.Add(newSpectralSegments.ToArray());
			}
			// bandNumbers is overwritten on every pass, so the conversion table is built from the
			// last list's output and stays null if there are no lists.
			var newConversionTable = UnitConversionTable.MakeConversionTableForUnmix(bandNumbers);

			return new MultiSignalStain(Name, Date, Mode, newSpectralSegmentsList, newConversionTable, NativePixelUnits, Category, Colors);
		}

		public MultiSignalStain DeepCopy() {
			return (MultiSignalStain)Serializer.DeepCopyOf(this);
		}

		public override void Serialize(Serializer ser) {
			ser.Serialize(_Version, "MS_Version");
			base.Serialize(ser);
			ser.Serialize(SpectralSegmentsList, "MS_SegsList");
			ser.Serialize(Colors, "MS_Colors");
		}

		public override void Deserialize(Serializer ser) {
			// Any version other than 1 is rejected; the remaining keys match those written by
			// Serialize.
			if (ser.Deserialize<int>("MS_Version") != _Version) {
				throw new ArgumentOutOfRangeException("MS_Version");
			}
			base.Deserialize(ser);
			SpectralSegmentsList = ser.Deserialize<List<SpectralSegment[]>>("MS_SegsList");
			SetColors(ser.Deserialize<List<Color>>("MS_Colors"));
		}

		void CheckSegments(IEnumerable<SpectralSegment[]> segmentsList) {
			// A single list or none needs no check; each later list is compared to the first by
			// its SpectralSegmentBasis values, in order.
			if (segmentsList.Count() > 1) {
				var compareBases = segmentsList.First().Select(a => (SpectralSegmentBasis)a).ToArray();
				var compare = new ValueEqualityComparer<SpectralSegmentBasis>();
				foreach (var segment in segmentsList.Skip(1)) {
					var segmentBases = segment.Select(a => (SpectralSegmentBasis)a).ToArray();
					if (!compareBases.SequenceEqualSafe(segmentBases, compare)) {
						throw new ArgumentException("The SpectralSegments for each of the signals in the Multisignal stain must be the same.");
					}
				}
			}
		}

		static Color BlendColors(IEnumerable<Color> colors) {
			// Channels are averaged and truncated, e.g. (255,0,0) and (0,0,255) give (127,0,127);
			// FromArgb with three values makes the result opaque.
			var r = (int)(colors.Average(a => a.R));
			var g = (int)(colors.Average(a => a.G));
			var b = (int)(colors.Average(a => a.B));
			return Color.FromArgb(r, g, b);
		}
	}
}
