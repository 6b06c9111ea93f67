/*
 * Supplies the fluorescence pieces of a column raster scan. MakeTiffCreator builds one TIFF
 * description per scan band, each with fluorescence properties, the band's calibration response
 * and, for byte output with a target, a scale factor. MakeColProcessor hands all scan bands to the
 * fluorescence column processor and fills the inherited m_warnings through its out parameter.
 * SetScanProfile, if called, adds the profile text to each band's description.
 */
using FenteRia;
using Lego.Acquisition.Impl;
using Lego.Data;
using Mango.Data;
using PelbeTor;
using Scanner.Acquisition;
using Scanner.Acquisition.Impl;
using Scanner.Data;
using static Scanner.Data.AutoFocusBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Acquisition
{
	public class RasterColAcquirerFL : RasterColAcquirer<ILegoSlideScanner>
	{
		private readonly TypeCode m_outputDataType;

		/// <summary>
		/// Only used to set a TIFF scale factor when the output type is Byte; null leaves the scale
		/// factor unset.
		/// </summary>
		private readonly ushort? m_targetSignalCounts;

		private string m_scanProfileDescription;

		private readonly bool m_omitHashFromQptiff;

		public RasterColAcquirerFL(ILegoSlideScanner scanner, FocusInfo focus, Protocol protocol, MonoImageWithExtent<byte> scanMask, RgbImageWithExtent overviewImage, RgbImageWithExtent labelImage, TypeCode outputDataType, ushort? targetSignalCounts, bool omitHashFromQptiff, ArrayPool<byte> arrayPool)
			: base(scanner, focus, protocol, scanMask, overviewImage, labelImage, arrayPool, "Quantitative fluorescence scan", "FL scan")
		{
			m_outputDataType = outputDataType;
			m_targetSignalCounts = targetSignalCounts;
			m_omitHashFromQptiff = omitHashFromQptiff;
		}

		public void SetScanProfile(string description)
		{
			m_scanProfileDescription = description;
		}

		internal override BufferedTiffCreatorBase<FieldColumn> MakeTiffCreator(string scannerInfo, string protocol,
																			   string experiment, string imageID,
																			   RasterColProcessorBase<ILegoSlideScanner> proc)
		{
			m_protocol.CameraSettings = proc.GetCameraSettings();
			// The query is deferred, so CreateTiffInfo runs when BufferedColTiffCreatorFL
			// enumerates the sequence, once per enumeration, and reads the protocol and scan
			// profile as they are at that moment.
			IEnumerable<PelbeTorInfo> iFDObj = from o in Enumerable.Range(0, Enumerable.Count(m_protocol.ScanBands))
											  select CreateTiffInfo(o, scannerInfo, protocol, experiment, imageID, proc);
			return new BufferedColTiffCreatorFL(m_protocol, iFDObj, ArrayPool, m_outputDataType, 8, m_omitHashFromQptiff);
		}

		private PelbeTorInfo CreateTiffInfo(int band, string scannerInfo, string protocol, string experiment, string imageID, RasterColProcessorBase<ILegoSlideScanner> proc)
		{
			PelbeTorInfo tiffInfo = DataUtilitiesBase.MakeBaselineTiffInfo(m_protocol, scannerInfo, protocol,
																		  experiment, imageID, DrawingUtil.MultiplyBy(proc.MosaicGrid, TileSizePixels), proc.MosaicExtent, band,
																		  ImageID, m_scanner, DataExtensionHelper.BitsPerSample(m_outputDataType));
			DataUtilitiesBase.AddFLProperties(tiffInfo, m_protocol, band, m_scanner);
			// The scale factor maps the camera's full range onto the target counts: 12-bit
			// settings give maxCounts 4095, and a target of 1000 gives 4.095.
			if (m_targetSignalCounts.HasValue && m_protocol.CameraSettings != null && m_outputDataType == TypeCode.Byte)
			{
				float maxCounts = (1 << m_protocol.CameraSettings.Bits) - 1f;
				ushort targetCounts = m_targetSignalCounts.Value;
				tiffInfo.ScaleFactor = maxCounts / targetCounts;
			}
			AddReferenceData(tiffInfo, band);
			// A null or empty profile leaves the description's ScanProfile untouched.
			if (!string.IsNullOrEmpty(m_scanProfileDescription))
			{
				tiffInfo.ScanProfile = m_scanProfileDescription;
			}
			return tiffInfo;
		}

		internal override RasterColProcessorBase<ILegoSlideScanner> MakeColProcessor()
		{
			SizeD size = PixelSize * TileSizePixels;
			SpectralSegmentBasis spectralSegmentBasis = Enumerable.First(m_protocol.ScanBands);
			RasterColProcessorFL rasterColProcessorFL = new RasterColProcessorFL(m_scanner, m_protocol.ScanResolution, SampleMask, size, TileSizePixels, m_protocol.ScanBands, FocusMap, ArrayPool, m_outputDataType, m_targetSignalCounts, out m_warnings);
			// Focus sharpness uses the band whose excited band matches ScanFocusBand, which need
			// not be the first band.
			rasterColProcessorFL.SetSharpnessTaker(new SharpnessTabulatorFL(m_scanner, m_protocol, DataExtensionHelper.GetBandByExcitedBandID(m_protocol.ScanBands, m_protocol.ScanFocusBand)));
			return rasterColProcessorFL;
		}

		/// <summary>
		/// Replaces any calibration response already on the description with a one-entry list built
		/// from the scanner's stored row reference for this band's filter pair at the scan
		/// resolution.
		/// </summary>
		private void AddReferenceData(PelbeTorInfo iFD, int band)
		{
			// band is a zero-based position in ScanBands, matching the index passed to
			// CreateTiffInfo.
			SpectralSegmentBasis spectralSegmentBasis = m_protocol.ScanBands.ElementAt(band);
			FluorescenceReferenceExtract reference = m_scanner.GetFluorescentScanRowReference(m_protocol.ScanResolution, spectralSegmentBasis.ExcitedFilterPair);
			List<PelbeTorInfo.ResponseData> responses = new List<PelbeTorInfo.ResponseData>
			{
				new PelbeTorInfo.ResponseData
				{
					Name = spectralSegmentBasis.ExcitedFilterPair.ExcitedBand,
					Response = reference.NormalizedResponse,
					Date = reference.AcquiredTime,
					FilterID = DataExtensionHelper.ExcitedBandIDString(spectralSegmentBasis)
				}
			};
			iFD.CalibrationResponse = responses;
		}
	}
}
