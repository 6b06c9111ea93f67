/*
 * Keeps per-band metadata for a multi-band cube on top of the shared cube info: band names,
 * biomarkers, colours, imaging cycles, AF-subtracted flags, scale factors, and unmixed-scan
 * properties. Every constructor builds a BandProperties through BuildFromSpecifiedBandInfo, either
 * from explicit lists or by copying another IMultiBandCubeInfo. The copy-based overloads then
 * overwrite sampling, size or location. Serialize writes version 3, while Deserialize accepts
 * versions 1 to 3; version 1 data rebuilds band info from a stored colour table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	[MangoSerializationAttribute(SerializeAs = "Mango.Data.MultiBandCubeInfo")]
	public partial class MultiBandCubeInfo : CubeInfo, IMultiBandCubeInfo
	{
		private BandProperties m_bandInfo;
		private UnmixedScanProperties m_unmixedScanProperties;

		/// <summary>
		/// This constructor should only be called if you have a MLI cube and want to make an MSI cube info.
		/// </summary>
		public MultiBandCubeInfo(Size imSize, uint numChannels, ResampleSettings postSampling, string path, string name,
			bool isOD, bool im3FromTiff, EImageFormat format, EImagingMode mode, Type elementType, EPixelUnitType nativePixelUnits,
			UnitConversionTable scalingInfo, IEnumerable<SpectralSegmentBasis> spectralSegments, CameraSettings cameraSettings,
			InstrumentConfiguration instrumentConfiguration, DateTime acquiredTime, Guid imageId, PointD_3D? sampleLocation,
			Dictionary<string, Color> colorTable, IEnumerable<string> bands, IEnumerable<bool> isAfSubtracted, IEnumerable<string> biomarkers,
			IEnumerable<int> imagingCycles, IEnumerable<double> scaleFactors, UnmixedScanProperties unmixedScanProperties, string barcodeText = "")
			: base(imSize, numChannels, postSampling, path, name, isOD, im3FromTiff, format, mode, elementType, nativePixelUnits,
			scalingInfo, spectralSegments, cameraSettings, instrumentConfiguration, acquiredTime, imageId, sampleLocation, barcodeText)
		{
			// Null biomarkers, cycles, flags or scale factors are replaced with defaults inside
			// this call. The bands list itself is required, because its count sizes those
			// defaults.
			BuildFromSpecifiedBandInfo(bands, biomarkers, colorTable, imagingCycles, isAfSubtracted, scaleFactors);
			UpdateUnmixedScanProperties(unmixedScanProperties);
		}

		public MultiBandCubeInfo(ICubeInfo cubeInfo)
			: base(cubeInfo)
		{
			// Only the band data and unmixed properties come from the interface here, since the
			// base constructor has already taken everything else. Passing plain cube info without
			// band data throws.
			var mbCubeInfo = cubeInfo as IMultiBandCubeInfo;
			if (mbCubeInfo == null)
				throw new ArgumentException("Info is not a MultiBandCubeInfo");

			BuildFromSpecifiedBandInfo(mbCubeInfo.BandInfo.BandNames, mbCubeInfo.BandInfo.BiomarkerNames,
				mbCubeInfo.ColorTable, mbCubeInfo.BandInfo.ImagingCycles, mbCubeInfo.BandInfo.IsAFSubtracted, mbCubeInfo.BandInfo.ScaleFactors);
			UpdateUnmixedScanProperties(mbCubeInfo.UnmixedScanProperties);
		}

		/// <summary>
		/// The copy constructor runs first, then post-sampling and image size are replaced, so the
		/// band data stays as it was in the source info.
		/// </summary>
		public MultiBandCubeInfo(ICubeInfo info, ResampleSettings postSampling, Size newSize)
			: this(info)
		{
			PostSampling = postSampling;
			ImageSize = newSize;
		}

		/// <summary>
		/// The name becomes the file name of newLocation without its extension; for example, a path
		/// ending in scan.im3 gives scan.
		/// </summary>
		public MultiBandCubeInfo(ICubeInfo info, string newLocation)
			: this(info)
		{
			Path = newLocation;
			Name = System.IO.Path.GetFileNameWithoutExtension(newLocation);
		}

		public BandProperties BandInfo
		{
			get { return m_bandInfo; }
		}

		private void UpdateBandInfo(BandProperties bInfo)
		{
			m_bandInfo = bInfo;
		}

		public Dictionary<string, Color> ColorTable
		{
			get { return BandInfo.ColorTable; }
		}

		public UnmixedScanProperties UnmixedScanProperties
		{
			get { return m_unmixedScanProperties; }
		}

		private void UpdateUnmixedScanProperties(UnmixedScanProperties value)
		{
			m_unmixedScanProperties = value;
		}

		/// <summary>
		/// The result is cast with as, so if DeepCopyOf returns something that is not an ICubeInfo,
		/// this returns null instead of throwing.
		/// </summary>
		public override ICubeInfo DeepCopy()
		{
			return Serializer.DeepCopyOf(this) as ICubeInfo;
		}

		private void BuildFromSpecifiedBandInfo(IEnumerable<string> bands, IEnumerable<string> biomarkers,
			Dictionary<string, Color> colorTable, IEnumerable<int> imagingCycles, 
			IEnumerable<bool> isAfSubtracted, IEnumerable<double> scaleFactors)
		{
			// The band count sizes each default array. For example, 4 bands with every optional
			// input null give four scale factors of 1.0, four null biomarker names, four zero
			// cycles and four false flags.
			var numBands = bands.Count();
			if(scaleFactors == null)
			{
				var factors = new double[numBands];
				ArrayUtil.AssignAll(factors, 1.0);
				scaleFactors = factors;
			}
			UpdateBandInfo(new BandProperties(bands, biomarkers ?? new string[numBands], colorTable,
						imagingCycles ?? new int[numBands], isAfSubtracted ?? new bool[numBands], scaleFactors));
		}

		/// <summary>
		/// Fields are written as version, base data, unmixed properties, then band data.
		/// Deserialize reads the version and base data in the same order before its switch, so the
		/// two methods must stay aligned.
		/// </summary>
		public override void Serialize(Serializer ser)
		{
			// Written version is 3, while reading also accepts 1 and 2.
			ser.Serialize(3, "version");
			base.Serialize(ser);
			ser.Serialize(this.UnmixedScanProperties, "unmixedScanProps");
			ser.Serialize(this.BandInfo, "bandData");
		}

		public override void Deserialize(Serializer ser)
		{
			int v = ser.Deserialize<int>("version");
			base.Deserialize(ser);
			switch (v)
			{
				case 1:
					// breaking change in version 1 (to 2) is stored in base
					break;
				// Version 3 reads the unmixed properties, then jumps to the version 2 case to read
				// band data, matching the write order.
				case 3:
					// v2 to v3 breaking change is the addition of UnmixedScanProperties
                    UpdateUnmixedScanProperties(ser.Deserialize<UnmixedScanProperties>("unmixedScanProps"));
					goto case 2;
				case 2:
					UpdateBandInfo(ser.Deserialize<BandProperties>("bandData"));
					break;
				// Any version other than 1, 2 or 3 aborts here, after the base data has already
				// been read.
				default:
					throw new ArgumentOutOfRangeException("v", $"Unknown version number ({v}) when deserializing MSI::MultiBandCubeInfo.");
			}

			// Version 1 has no bandData entry, and unmixed properties are not read for versions 1
			// or 2. Band names come from rekeying the stored colour table to the spectral
			// segments, and all other band lists take their defaults.
			if (v < 2)
			{
				// Resaving any msi3 with this version will cause proper saving of names and colors.
				var cTable = ser.Deserialize<Dictionary<string, Color>>("colorTable");
				var array = SpectralHelpers.RekeyColorTableToBands(cTable, this.SpectralSegments);
				BuildFromSpecifiedBandInfo(array, null, cTable, null, null, null);
			}
		}
	}
}
