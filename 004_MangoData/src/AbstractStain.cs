/*
 * Base class for stains. It holds a stain's descriptive and unit metadata, compares that metadata
 * field by field, and saves and loads it under a versioned schema. It also turns spectral segments
 * into a display color: CalculateColor checks the signal and wavelength arrays, GetBgrSignals
 * weights the signal into blue, green and red through ICubeWeightingRules, and ScaleBgrSignals
 * maps those values to bytes. Subclasses supply the spectral bases, the signal and a color for
 * each unit type. Serialize and Deserialize must use the same keys in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Serialization;
using Cyvirel.ImageMath;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = "StainBase")]
	public abstract partial class AbstractStain : IValueEqualityComparable<AbstractStain>, IMangoSerializable
	{
		#region Fields

		private string m_Name;
		private string m_Notes;
		private Color m_Color;
		private StainType m_Type;
		/// <summary>
		/// Category has no setter, so this field is written only by the constructor and by
		/// Deserialize.
		/// </summary>
		private string m_CategoryName;
		private EImagingMode m_Mode;
		private EPixelUnitType m_Units;
		private UnitConversionTable m_UnitConversionTable;
		private DateTime m_Date;

		#endregion
		#region Abstract Properties

		public abstract SpectralSegmentBasis[] SpectralBases { get; }
		public abstract float[] Signal { get; }

		#endregion
		#region Virtual Methods

		public abstract Color CalculateColor(EPixelUnitType unit);
		public abstract AbstractStain MakeStainForUnmix(ICubeInfo info);

		#endregion
		#region Construct

		protected AbstractStain(string name, DateTime takenDate, string category, string notes, UnitConversionTable unitConversion, EPixelUnitType nativeUnits, EImagingMode mode, Color color)
		{
			this.Name = name;
			this.Date = takenDate;
			this.Notes = notes;
			this.Mode = mode;
			this.UnitConversionTable = unitConversion;
			this.NativePixelUnits = nativeUnits;
			// Category is stored straight into its field because the Category property is
			// read-only and can be overridden by subclasses.
			this.m_CategoryName = category;
			this.Color = color;
		}

		#endregion
		#region AbstractStain Properties

		public string Name { get { return m_Name; } set { m_Name = value; } }
		public string Notes { get { return m_Notes; } set { m_Notes = value; } }
		public Color Color { get { return m_Color; } set { m_Color = value; } }

		public StainType StainType { get { return m_Type; } set { m_Type = value; } }

		public virtual string Category { get { return m_CategoryName; } }

		public EImagingMode Mode { get { return m_Mode; } private set { m_Mode = value; } }

		public EPixelUnitType NativePixelUnits { get { return m_Units; } internal set { m_Units = value; } }

		public UnitConversionTable UnitConversionTable { get { return m_UnitConversionTable; } private set { m_UnitConversionTable = value; } }

		public DateTime Date { get { return m_Date; } internal set { m_Date = value; } }


		#endregion
		#region IValueEqualityComparable

		/// <summary>
		/// Checks the exact runtime type and the native units first, then the descriptive fields,
		/// and compares the conversion tables last. StainType is not part of the comparison.
		/// </summary>
		public bool ValueEquals(AbstractStain other)
		{
			if (GetType() != other.GetType())
				return false;

			if (NativePixelUnits != other.NativePixelUnits)
				return false;

			if (Mode == other.Mode &&
				Color == other.Color &&
				NameHelpers.NamesMatch(Name, other.Name) &&
				NameHelpers.NamesMatch(Notes, other.Notes) &&
				NameHelpers.NamesMatch(Category, other.Category) &&
				Date == other.Date)
			{
				return UnitConversionTable.ValueEqualsSafe(other.UnitConversionTable);
			}
			return false;
		}

		#endregion
		public string ComponentName()
		{
			// Returns Category when it is non-empty and Name otherwise; because Category is
			// virtual, a subclass override decides which one is used.
			if (string.IsNullOrEmpty(Category))
				return Name;

			return Category;
		}
		#region Calculate Color
		protected static Color CalculateColor(EImagingMode mode, IEnumerable<SpectralSegment> segments, EPixelUnitType units)
		{
			// Passes no weighting rules, so GetBgrSignals falls back to its default rules for the
			// unit type.
			return CalculateColor(mode, segments, units, null);
		}

		public static Color CalculateColor(EImagingMode mode, IEnumerable<SpectralSegment> segments, EPixelUnitType units, ICubeWeightingRules rules)
		{
			float[] fsignal = segments.Signal();
			float[] wavelengths = segments.Wavelengths();

			// Returns white when the segments give no signal or no wavelengths, or when the two
			// arrays differ in length.
			if (fsignal == null || wavelengths == null || fsignal.Length != wavelengths.Length)
				return Color.White;

			double[] bgr = GetBgrSignals(segments, mode, units, rules);
			byte[] bgrBytes = ScaleBgrSignals(bgr, units);

			// The weighted values are ordered blue, green, red, so element 2 becomes red and
			// element 0 becomes blue.
			return Color.FromArgb(bgrBytes[2], bgrBytes[1], bgrBytes[0]);
		}
		/// <summary>
		/// Multiplies the weighting matrix by the signal vector and returns one value per matrix
		/// row.
		/// </summary>
		protected static double[] GetBgrSignals(IEnumerable<SpectralSegment> segments, EImagingMode mode, EPixelUnitType units, ICubeWeightingRules rules)
		{
			float[] signals = segments.Signal();
			double[,] conversion;

			if (PixelUnitHelpers.BaseUnitType(units) == EPixelUnitType.pu_OpticalDensity)
			{
				// Optical density is assumed to indicate a range [0, 2].
				// Find a coefficient to apply to exisiting data to push it all up into that range.
				var logPt2 = (float)Math.Log10(2.0);
				var max = signals.Max();
				// Example: a max of 1.0 gives a coef of (1.0 + 0.301) / 1.0 ≈ 1.301, and a max of
				// 0.1 gives 4.01, which is capped at 2. A non-positive max uses 2. Each scaled
				// value a then becomes 10^-a, a transmission fraction.
				var coef = max > 0 ? Math.Min(2.0f, (max + logPt2) / max) : 2.0f;

				signals = signals.Select(a => coef * a).Select(a => (float) Math.Pow(10.0, -a)).ToArray();
				// These transmission fractions replace the segment levels, so the weights come
				// from the converted spectrum rather than from the raw optical densities.
				var solidintent = SpectralHelpers.ApplySignalLevels(segments.ToArray(), signals);

				if (rules == null)
					rules = new HumanEyeRgbRules();
				conversion = rules.GetWeights(solidintent, mode, EImageFormat.cft_Cube, true);
			}
			else
			{
				// Go back to transmitted-light weights to allow averaging
				if (rules == null)
					rules = new EqualRgbRules();
				// This branch takes weights from the unmodified segments and passes false as the
				// last argument, unlike the optical-density branch.
				conversion = rules.GetWeights(segments, mode, EImageFormat.cft_Cube, false);
			}

			double[] converted = null;
			double[] baseSignals = signals.Select(a => (double)a).ToArray();
			// converted starts as null and is passed by reference, and whatever the multiply
			// leaves in it is returned.
			Cyvirel.ImageMath.Algebra.MatrixVectorMultiply(ref converted, conversion, baseSignals);

			return converted;
		}

		/// <summary>
		/// Rescales the values in place and returns them as bytes. Optical density with a maximum
		/// below 1 is multiplied by 255. Otherwise the largest value is stretched to 255: {0.5,
		/// 1.0, 2.0} becomes {64, 128, 255}. Negative values clamp to 0, and when no value is
		/// positive the coefficient stays 1, so every value becomes 0.
		/// </summary>
		protected static byte[] ScaleBgrSignals(double[] bgr, EPixelUnitType units)
		{
			var max = Math.Max(0, bgr.Max());

			double coef = 1.0;

			if (PixelUnitHelpers.BaseUnitType(units) == EPixelUnitType.pu_OpticalDensity && max < 1.0)
				coef = 255.0;
			else if (max > 0)
				coef = 255.0 / max;

			for (int i = 0; i < bgr.Length; ++i)
				bgr[i] = Math.Round(Math.Max(0, coef * bgr[i]));

			return bgr.Select(a => (byte)a).ToArray();
		}
		#endregion
		#region Serialization

		public virtual void Serialize(Serializer ser)
		{
			// Writes schema version 2, and Deserialize reads the keys back in the order they are
			// written here.
			ser.Serialize(2, "OutputSchemaVersion");
			ser.Serialize(StainType, "StainType");
			ser.Serialize(this.Name, "Name");
			ser.Serialize(this.Date, "Date");
			ser.Serialize(this.Notes, "Notes");
			ser.Serialize(this.Mode, "Mode");
			ser.Serialize(this.UnitConversionTable, "UnitConversionTable");
			ser.Serialize(NativePixelUnits, "NativePixelUnits");
			ser.Serialize(Category, "Category");
			ser.Serialize(this.Color, "Color");
		}

		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "value")]
		public override string ToString()
		{
			// base is object here, so the result is the runtime type's full name, a space, and
			// then the stain's name.
			return base.ToString() + " " + this.Name;
		}

		public virtual void Deserialize(Serializer ser)
		{
			// Versions 1 and 2 share one body. Version 1 has no StainType key, so StainType is set
			// to Unknown without reading. Any other version throws.
			int version = ser.Deserialize<int>("OutputSchemaVersion");

			switch (version)
			{
				case 2: 
                case 1: 
					{
						if (version < 2)
							StainType = StainType.Unknown;
						else
							StainType = ser.Deserialize<StainType>("StainType");
						
						Name = ser.Deserialize<string>("Name");
						Date = ser.Deserialize<DateTime>("Date");
						Notes = ser.Deserialize<string>("Notes");
						Mode = ser.Deserialize<EImagingMode>("Mode");
						UnitConversionTable = ser.Deserialize<UnitConversionTable>("UnitConversionTable");
						NativePixelUnits = ser.Deserialize<EPixelUnitType>("NativePixelUnits");
						m_CategoryName = ser.Deserialize<string>("Category");
						Color = ser.Deserialize<Color>("Color");

						// Legacy FL had no "Mode," and FISH uses it to determine how to process.
						if (Mode == EImagingMode.im_Unknown)
						{
							// A mode that is still unknown becomes brightfield when the native
							// units, or any entry in the conversion table, are optical density;
							// otherwise it stays unknown.
							if (NativePixelUnits == EPixelUnitType.pu_OpticalDensity ||
								UnitConversionTable.ContainsKey(EPixelUnitType.pu_OpticalDensity))
								Mode = EImagingMode.im_Brightfield;
						}
						break;
                    }

				default:
					throw new ArgumentOutOfRangeException("schemaVersion");
			}
		}

		#endregion
	}
}
