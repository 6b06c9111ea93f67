/*
 * Holds the image-level metadata of one TIFF directory. The Tiff constructor reads it tag by tag,
 * PushTo writes it to another Tiff, and ValueEquals compares two sets with a tolerance on float
 * fields. Reading starts from the defaults set by the parameterless constructor, and each optional
 * tag is read in its own try block, so a failed read keeps that default. IsTiled chooses whether
 * the tile fields or the strip fields are filled, written and compared. The date is kept as text
 * and converted through one shared invariant-culture format.
 */
namespace PelbeTor
{
	// Requires LibTiffCS

	using LibTIFF_TiffTag = global::LibTIFF.TiffTag;

	using System;
	using System.Drawing;
	using System.Globalization;

	using FenteRia;

	using Mango.Tiff;

	public class TiffInfo : IValueEqualityComparable<TiffInfo>
	{
		/// <summary>
		/// 5 decimal places is more than enough precision
		/// </summary>
		private static string DateTimeFormat = @"yyyy:MM:dd HH:mm:ss.fffff";

		private string m_software;
		private int m_width;
		private int m_length;
		private int m_resolutionUnit;
		private float m_resolution;
		private LibTIFF.SampleFormatType m_sampleFormat;
		private double[] m_sMinSampleValue;
		private double[] m_sMaxSampleValue;
		private int m_bitsPerSample;
		private int m_samplesPerPixel;
		private LibTIFF.SubfileType m_subfileType;
		private bool m_isTiled;
		private int m_tileWidth;
		private int m_tileLength;
		private int m_tileAcross;
		private int m_tileDown;
		private int m_tileCount;
		private long[] m_tileOffsets;
		private long[] m_tileByteCounts;

		private int m_stripCount;
		private long[] m_stripOffsets;
		private long[] m_stripByteCounts;

		private int m_rowsPerStrip;
		private LibTIFF.PlanarConfigType m_planarConfig;
		private LibTIFF.PhotometricType m_photometric;
		private string m_dateTimeFormatted;
		private LibTIFF.CompressionType m_compression;
		protected string m_description;
		private float m_xPosition;
		private float m_yPosition;

		/// <summary>
		/// These defaults stand for any tag the reading constructor cannot get, and for new images
		/// that are built up by hand.
		/// </summary>
		public TiffInfo()
		{
			Software = "MangoTiff";
			XPosition = 0;
			YPosition = 0;
			SampleFormat = LibTIFF.SampleFormatType.UINT;
			SubfileType = LibTIFF.SubfileType.DEFAULT;
			TileWidth = 512;
			TileLength = 512;
			ResolutionUnit = 2;
			Resolution = 96;
		}

		/// <summary>
		/// Width, length, bits and samples per pixel, planar config, photometric and compression
		/// are read outside any try block. A failure there stops construction, while each optional
		/// tag falls back to its default.
		/// </summary>
		public TiffInfo(Tiff tiff)
			: this()
		{
			try
			{
				Software = tiff.GetFieldAsString(LibTIFF_TiffTag.SOFTWARE);
			}
			catch
			{
			}
			Description = tiff.ImageDescription;
			Width = tiff.ImageWidth;
			Length = tiff.ImageLength;
			// This starts at 96, the same as the Resolution default, so a file with neither
			// resolution tag passes the check below. If X is read but Y is not, the check passes
			// only when X is also 96.
			float yResolution = 96;
			try
			{
				ResolutionUnit = tiff.GetFieldAsUInt16(LibTIFF_TiffTag.RESOLUTIONUNIT);
			}
			catch
			{
			}
			try
			{
				Resolution = tiff.GetFieldAsSingle(LibTIFF_TiffTag.XRESOLUTION);
				yResolution = tiff.GetFieldAsSingle(LibTIFF_TiffTag.YRESOLUTION);
			}
			catch
			{
			}
			// Only one resolution is stored, and PushTo writes it as both X and Y, so unequal
			// values are rejected here.
			if (Resolution != yResolution)
				throw new InvalidProgramException(string.Format("Specified x resolution {0} does not match y resolution {1}.", Resolution, yResolution));

			// A negative position makes the setter throw, and the catch swallows that. X may
			// already be set when Y fails, and Y then keeps its default of 0.
			try
			{
				XPosition = tiff.GetFieldAsSingle(LibTIFF_TiffTag.XPOSITION);
				YPosition = tiff.GetFieldAsSingle(LibTIFF_TiffTag.YPOSITION);
			}
			catch
			{
			}
			try
			{
				SampleFormat = (LibTIFF.SampleFormatType)tiff.GetFieldAsUInt16(LibTIFF_TiffTag.SAMPLEFORMAT);
			}
			catch
			{
			}
			try
			{
				SMinSampleValue = tiff.GetFieldAsDoubleArray(LibTIFF_TiffTag.SMINSAMPLEVALUE);
				SMaxSampleValue = tiff.GetFieldAsDoubleArray(LibTIFF_TiffTag.SMAXSAMPLEVALUE);
			}
			catch
			{
			}
			BitsPerSample = tiff.BitsPerSample;
			SamplesPerPixel = tiff.SamplesPerPixel;
			try
			{
				SubfileType = (LibTIFF.SubfileType)tiff.GetFieldAsUInt32(LibTIFF_TiffTag.SUBFILETYPE);
			}
			catch
			{
			}
			IsTiled = tiff.IsTiled;
			if (IsTiled)
			{
				TileWidth = tiff.TileWidth;
				TileLength = tiff.TileLength;

				// This is a ceiling division. For example, a width of 1000 with 512-pixel tiles
				// gives (1000 + 511) / 512 = 2 tiles across.
				TileAcross = CountBlocks(Width, TileWidth, "tile width");
				TileDown = CountBlocks(Length, TileLength, "tile length");
				// The product is taken in long, so two large per-axis counts cannot wrap around
				// before the range check.
				long tileCount = (long)TileAcross * TileDown;
				if (tileCount > int.MaxValue)
					throw new InvalidProgramException(string.Format("Tile count {0} is out of range.", tileCount));
				TileCount = (int)tileCount;
				// The arrays are requested with the computed count, one entry per tile in the
				// image.
				TileOffsets = tiff.GetFieldAsLongArray(LibTIFF_TiffTag.TILEOFFSETS, TileCount);
				TileByteCounts = tiff.GetFieldAsLongArray(LibTIFF_TiffTag.TILEBYTECOUNTS, TileCount);
			}
			else
			{
				RowsPerStrip = tiff.RowsPerStrip;
				// Strips span the full width, so only the length is divided. For example, 1000
				// rows at 300 rows per strip gives 4 strips.
				StripCount = CountBlocks(Length, RowsPerStrip, "rows per strip");
				StripOffsets = tiff.GetFieldAsLongArray(LibTIFF_TiffTag.STRIPOFFSETS, StripCount);
				StripByteCounts = tiff.GetFieldAsLongArray(LibTIFF_TiffTag.STRIPBYTECOUNTS, StripCount);
			}
			PlanarConfig = tiff.PlanarConfig;
			Photometric = tiff.Photometric;
			try
			{
				SetDateTimeFormatted(tiff.GetFieldAsString(LibTIFF_TiffTag.DATETIME));
			}
			catch
			{
			}
			Compression = tiff.Compression;
		}

		public string Software
		{
			get
			{
				return m_software;
			}
			set
			{
				m_software = value;
			}
		}

		public virtual string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
			}
		}

		public int Width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}

		public int Length
		{
			get
			{
				return m_length;
			}
			set
			{
				m_length = value;
			}
		}

		public Size PixelSize
		{
			get
			{
				return new Size(Width, Length);
			}
		}

		public Rectangle PixelExtent
		{
			get
			{
				// The extent always starts at the origin and covers the whole image in pixels.
				return new Rectangle(Point.Empty, PixelSize);
			}
		}

		public int ResolutionUnit
		{
			get
			{
				return m_resolutionUnit;
			}
			set
			{
				m_resolutionUnit = value;
			}
		}

		public float Resolution
		{
			get
			{
				return m_resolution;
			}
			set
			{
				m_resolution = value;
			}
		}

		public float XPosition
		{
			get
			{
				return m_xPosition;
			}
			set
			{
				// Positions must be zero or more. A negative value from a file is dropped by the
				// constructor's catch.
				if (value < 0)
					throw new System.ArgumentOutOfRangeException();
				m_xPosition = value;
			}
		}

		public float YPosition
		{
			get
			{
				return m_yPosition;
			}
			set
			{
				if (value < 0)
					throw new System.ArgumentOutOfRangeException();
				m_yPosition = value;
			}
		}

		public LibTIFF.SampleFormatType SampleFormat
		{
			get
			{
				return m_sampleFormat;
			}
			set
			{
				m_sampleFormat = value;
			}
		}

		public double[] SMinSampleValue
		{
			get
			{
				return m_sMinSampleValue;
			}
			set
			{
				m_sMinSampleValue = value;
			}
		}

		public double[] SMaxSampleValue
		{
			get
			{
				return m_sMaxSampleValue;
			}
			set
			{
				m_sMaxSampleValue = value;
			}
		}

		public int BitsPerSample
		{
			get
			{
				return m_bitsPerSample;
			}
			set
			{
				m_bitsPerSample = value;
			}
		}

		public int SamplesPerPixel
		{
			get
			{
				return m_samplesPerPixel;
			}
			set
			{
				m_samplesPerPixel = value;
			}
		}

		public LibTIFF.SubfileType SubfileType
		{
			get
			{
				return m_subfileType;
			}

			set
			{
				m_subfileType = value;
			}
		}

		public bool IsTiled
		{
			get
			{
				return m_isTiled;
			}

			set
			{
				m_isTiled = value;
			}
		}

		public int TileWidth
		{
			get
			{
				return m_tileWidth;
			}

			set
			{
				m_tileWidth = value;
			}
		}

		public int TileLength
		{
			get
			{
				return m_tileLength;
			}

			set
			{
				m_tileLength = value;
			}
		}

		public Size TileSize
		{
			get
			{
				return new Size(TileWidth, TileLength);
			}
		}

		public int TileAcross
		{
			get
			{
				return m_tileAcross;
			}

			set
			{
				m_tileAcross = value;
			}
		}

		public int TileDown
		{
			get
			{
				return m_tileDown;
			}

			set
			{
				m_tileDown = value;
			}
		}

		public int TileCount
		{
			get
			{
				return m_tileCount;
			}

			set
			{
				m_tileCount = value;
			}
		}

		public long[] TileOffsets
		{
			get
			{
				return m_tileOffsets;
			}

			set
			{
				m_tileOffsets = value;
			}
		}

		public long[] TileByteCounts
		{
			get
			{
				return m_tileByteCounts;
			}

			set
			{
				m_tileByteCounts = value;
			}
		}

		public int StripCount
		{
			get
			{
				return m_stripCount;
			}

			set
			{
				m_stripCount = value;
			}
		}

		public long[] StripOffsets
		{
			get
			{
				return m_stripOffsets;
			}

			set
			{
				m_stripOffsets = value;
			}
		}

		public long[] StripByteCounts
		{
			get
			{
				return m_stripByteCounts;
			}

			set
			{
				m_stripByteCounts = value;
			}
		}

		public int RowsPerStrip
		{
			get
			{
				return m_rowsPerStrip;
			}
			set
			{
				m_rowsPerStrip = value;
			}
		}

		public LibTIFF.PlanarConfigType PlanarConfig
		{
			get
			{
				return m_planarConfig;
			}

			set
			{
				m_planarConfig = value;
			}
		}

		public LibTIFF.PhotometricType Photometric
		{
			get
			{
				return m_photometric;
			}

			set
			{
				m_photometric = value;
			}
		}

		public DateTime DateTime
		{
			get
			{
				// This parses the stored text with DateTimeFormat. Text in another layout makes
				// ParseExact throw, and so does a null value when no date was read or set.
				return ParseDateTime(DateTimeFormatted);
			}
			set
			{
				SetDateTimeFormatted(FormatDateTime(value));
			}
		}

		public string DateTimeFormatted
		{
			get
			{
				return m_dateTimeFormatted;
			}
		}

		private void SetDateTimeFormatted(string dateTimeFormatted)
		{
			m_dateTimeFormatted = dateTimeFormatted;
		}

		public LibTIFF.CompressionType Compression
		{
			get
			{
				return m_compression;
			}

			set
			{
				m_compression = value;
			}
		}

		/// <summary>
		/// This writes the fields back as tags and properties. For the block layout, only the tile
		/// size or the rows per strip is written. Offsets, byte counts and block counts are not
		/// written. Sample format and subfile type are cast to the same widths the constructor
		/// reads them at.
		/// </summary>
		public void PushTo(Tiff tiff)
		{
			tiff.SetField(LibTIFF_TiffTag.SOFTWARE, Software);
			tiff.ImageDescription = Description;
			tiff.ImageWidth = Width;
			tiff.ImageLength = Length;
			tiff.SetField(LibTIFF_TiffTag.RESOLUTIONUNIT, ResolutionUnit);
			tiff.SetField(LibTIFF_TiffTag.XRESOLUTION, Resolution);
			tiff.SetField(LibTIFF_TiffTag.YRESOLUTION, Resolution);
			tiff.SetField(LibTIFF_TiffTag.XPOSITION, XPosition);
			tiff.SetField(LibTIFF_TiffTag.YPOSITION, YPosition);
			tiff.SetField(LibTIFF_TiffTag.SAMPLEFORMAT, (ushort)SampleFormat);
			tiff.BitsPerSample = BitsPerSample;
			tiff.SamplesPerPixel = SamplesPerPixel;
			// The sample range arrays and the date are optional, so they are written only when
			// present.
			if (SMinSampleValue != null)
				tiff.SetField(LibTIFF_TiffTag.SMINSAMPLEVALUE, SMinSampleValue);
			if (SMaxSampleValue != null)
				tiff.SetField(LibTIFF_TiffTag.SMAXSAMPLEVALUE, SMaxSampleValue);
			tiff.SetField(LibTIFF_TiffTag.SUBFILETYPE, (uint)SubfileType);
			if (IsTiled)
			{
				tiff.TileWidth = TileWidth;
				tiff.TileLength = TileLength;
			}
			else
				tiff.RowsPerStrip = RowsPerStrip;
			tiff.PlanarConfig = PlanarConfig;
			tiff.Photometric = Photometric;
			if (DateTimeFormatted != null)
				tiff.SetField(LibTIFF_TiffTag.DATETIME, DateTimeFormatted);
			tiff.Compression = Compression;
		}

		public override string ToString()
		{
			return string.Format(@"[{0} Width = {1}, Length = {2}, {3}]",
				GetType().Name,
				Width,
				Length,
				IsTiled ? "tiled" : "striped");
		}

		public static string FormatDateTime(DateTime dateTime)
		{
			return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
		}

		public static DateTime ParseDateTime(string dateTime)
		{
			return DateTime.ParseExact(dateTime, DateTimeFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Width, length and resolution are divided with integer division. For example, factor 2
		/// turns 1001 by 600 at 96 into 500 by 300 at 48. The tile and strip counts, offsets and
		/// byte counts keep their old values.
		/// </summary>
		public void DownSampleBy(int factor)
		{
			if (factor <= 0)
				throw new ArgumentOutOfRangeException(@"Specified downsample factor must be > 0.");

			Width /= factor;
			Length /= factor;
			Resolution /= factor;
		}

		/// <summary>
		/// Float fields use the relative tolerance of the private Equals below. Block layout is
		/// compared through the tile size when tiled and through the rows per strip otherwise.
		/// Offsets, byte counts and block counts are not compared.
		/// </summary>
		public bool ValueEquals(TiffInfo tiff)
		{
			return tiff != null && Software == tiff.Software &&
				Description == tiff.Description && Width == tiff.Width &&
				Length == tiff.Length && ResolutionUnit == tiff.ResolutionUnit &&
				Equals(Resolution, tiff.Resolution) && Equals(XPosition, tiff.XPosition) &&
				Equals(YPosition,
				tiff.YPosition) && SampleFormat == tiff.SampleFormat &&
				ArrayUtil.ElementsEqual(SMinSampleValue, tiff.SMinSampleValue) &&
				ArrayUtil.ElementsEqual(SMaxSampleValue, tiff.SMaxSampleValue) &&
				BitsPerSample == tiff.BitsPerSample && SamplesPerPixel == tiff.SamplesPerPixel &&
				SubfileType == tiff.SubfileType && IsTiled == tiff.IsTiled &&

				(IsTiled ? (TileWidth == tiff.TileWidth && TileLength == tiff.TileLength) : (RowsPerStrip == tiff.RowsPerStrip)) &&

				PlanarConfig == tiff.PlanarConfig && Photometric == tiff.Photometric &&
				StringUtil.EqualsSafe(DateTimeFormatted, tiff.DateTimeFormatted) && Compression == tiff.Compression;
		}

		/// <summary>
		/// This returns how many blocks of blockSize are needed to cover extent, rounded up. A zero
		/// extent gives 0. Both values arrive as long, so the sum cannot overflow for int inputs,
		/// and counts beyond int range throw.
		/// </summary>
		private static int CountBlocks(long extent, long blockSize, string name)
		{
			if (blockSize <= 0)
				throw new InvalidProgramException(string.Format("Specified {0} {1} must be > 0.", name, blockSize));
			long count = (extent + blockSize - 1) / blockSize;
			if (count < 0 || count > int.MaxValue)
				throw new InvalidProgramException(string.Format("Block count {0} for {1} is out of range.", count, name));
			return (int)count;
		}

		/// <summary>
		/// Differences have a total difference of less than 1/20,000.
		/// </summary>
		private static bool Equals(float a, float b)
		{
			// The check divides the difference by the sum. For example, 96 and 96.004 give 0.004 /
			// 192.004 ≈ 2.1e-5, which counts as equal, while 96 and 96.01 give ≈ 5.2e-5, which
			// does not. Identical values, including two zeros, pass through the first test before
			// any division.
			return a == b || Math.Abs((a - b) / (a + b)) < 5e-5f;
		}
	}
}
