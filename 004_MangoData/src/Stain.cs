/*
 * Represents a stain whose spectrum is an ordered array of spectral segments. Its signal
 * concatenates the segment signals. MakeStainForUnmix trims the segments to the wavelengths a cube
 * acquired and reindexes the unit conversion table to match. Serialize writes the version, then
 * the base fields, then the segments; Deserialize reads them in the same order and accepts only
 * version 1.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "Stain")]
	public partial class Stain : AbstractStain, IValueEqualityComparable<Stain>, IDeepCopyable<Stain>
	{
		private SpectralSegment[] nbands;

		//------CONSTRUCTORS------//

		public Stain(string name, DateTime date, EImagingMode mode, IEnumerable<SpectralSegment> segments, UnitConversionTable unitConversionTable, EPixelUnitType units, string category, string notes, Color color) : base(name, date, category, notes, unitConversionTable, units, mode, color)
		{
			// ToArray takes a snapshot, so later changes to the caller's sequence do not reach the
			// stain.
			SpectralSegments = segments.ToArray();
		}

		//------PROPERTIES------//

		public SpectralSegment[] SpectralSegments
		{
			get
			{
				return nbands;
			}
			set
			{
				nbands = value;
			}
		}

		public override SpectralSegmentBasis[] SpectralBases
		{
			get
			{
				return SpectralSegments.Select(x => (SpectralSegmentBasis)x).ToArray();
			}
		}

		public override float[] Signal
		{
			get
			{
				// Concatenates segment signals in array order, or returns null when there are no
				// segments.
				return SpectralSegments.Signal();
			}
		}

		//------METHODS------//

		public bool ValueEquals(Stain other)
		{
			return this.ValueEqualsSafe<AbstractStain>(other) && SpectralSegments.SequenceEqualSafe(other.SpectralSegments, new ValueEqualityComparer<SpectralSegment>());
		}

		public override Color CalculateColor(EPixelUnitType unit)
		{
			return CalculateColor(Mode, SpectralSegments, unit);
		}

		public override AbstractStain MakeStainForUnmix(ICubeInfo info)
		{
			var segments = info.SpectralSegments.ToList();

			// Pairs each cube segment with a stain segment (by name and band when well formed,
			// else by position) and keeps only acquired wavelengths; indices holds the flat stain
			// positions of the kept states, in cube order.
			StainExtensions.MakeSpectralSegmentsForUnmix(SpectralSegments, segments, out int[] indices, out List<SpectralSegment> newSegments);
			// Picks scale factors through those indices, so factor i matches kept state i.
			UnitConversionTable conversion = StainExtensions.MakeConversionTableForUnmix(UnitConversionTable, indices);
			return new Stain(Name, Date, Mode, newSegments, conversion, NativePixelUnits, Category, Notes, Color);
		}

		public Stain DeepCopy()
		{
			return Serializer.DeepCopyOf(this) as Stain;
		}

		//------SERIALIZATION METHODS------//

		public override void Serialize(Serializer ser)
		{
			ser.Serialize(1, "version");
			base.Serialize(ser);
			ser.Serialize(SpectralSegments, "bands");
		}

		public override void Deserialize(Serializer ser)
		{
			// The version is read before the base fields to mirror the write order.
			int version = ser.Deserialize<int>("version");
			base.Deserialize(ser);
			if (version == 1)
			{
				SpectralSegments = ser.Deserialize<SpectralSegment[]>("bands");
			}
			else
			{
				throw new ArgumentOutOfRangeException($"stain serialization version {version} is not known");
			}
		}
	}
}
