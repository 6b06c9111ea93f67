using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mango.Data
{
	public abstract partial class AbstractStain
	{
		/// <summary>For the serializer.</summary>
		protected AbstractStain() { }
	}

	public partial class Stain
	{
		/// <summary>For the serializer.</summary>
		private Stain() { }

		/// <summary>A stain without notes.</summary>
		public Stain(string name, DateTime date, EImagingMode mode, IEnumerable<SpectralSegment> segments, UnitConversionTable unitConversionTable, EPixelUnitType units, string category, Color color)
			: this(name, date, mode, segments, unitConversionTable, units, category, string.Empty, color)
		{
		}

		/// <summary>A stain without notes, coloured from its own spectrum.</summary>
		public Stain(string name, DateTime date, EImagingMode mode, IEnumerable<SpectralSegment> segments, UnitConversionTable unitConversionTable, EPixelUnitType units, string category)
			: this(name, date, mode, segments.ToArray(), unitConversionTable, units, category, string.Empty, CalculateColor(mode, segments.ToArray(), units))
		{
		}
	}

	public partial class MultiSignalStain
	{
		/// <summary>For the serializer.</summary>
		private MultiSignalStain() { }

		/// <summary>A multi-signal stain holding the one signal of the given stain.</summary>
		public MultiSignalStain(Stain stain)
			: this(stain.Name, stain.Date, stain.Mode, new[] { stain.SpectralSegments }, stain.UnitConversionTable, stain.NativePixelUnits, stain.Category, new[] { stain.Color })
		{
		}

		/// <summary>A multi-signal stain whose signals are each coloured from their own spectrum.</summary>
		public MultiSignalStain(string name, DateTime date, EImagingMode mode, IEnumerable<SpectralSegment[]> segmentsList, UnitConversionTable unitConversionTable, EPixelUnitType nativeUnits, string category)
			: this(name, date, mode, segmentsList.ToList(), unitConversionTable, nativeUnits, category, segmentsList.Select(s => CalculateColor(mode, s, nativeUnits)).ToList())
		{
		}
	}
}
