/*
 * Supplies the brightfield pieces of a column raster scan. MakeTiffCreator copies the processor's
 * camera settings onto the protocol and builds one 8-bit baseline TIFF description whose pixel
 * size is the mosaic grid times the tile size. MakeColProcessor builds a brightfield column
 * processor from the first scan band and attaches a brightfield sharpness tabulator.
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
using System.Linq;

namespace Lego.Acquisition
{
	public partial class RasterColAcquirerBF : RasterColAcquirer<ILegoSlideScanner>
	{
		internal override BufferedTiffCreatorBase<FieldColumn> MakeTiffCreator(string scannerInfo, string protocol, string experiment, string imageID, RasterColProcessorBase<ILegoSlideScanner> proc)
		{
			int height = base.m_scanner.CorrectedSensorPatchSize.Height;
			// The protocol is updated here and then passed to MakeBaselineTiffInfo.
			base.m_protocol.CameraSettings = proc.GetCameraSettings();
			PelbeTorInfo iFDObj = DataUtilitiesBase.MakeBaselineTiffInfo(base.m_protocol, scannerInfo, protocol, experiment, imageID, DrawingUtil.MultiplyBy(proc.MosaicGrid, TileSizePixels), proc.MosaicExtent, 0, base.ImageID, base.m_scanner, 8);
			return new BufferedColTiffCreatorBF(base.m_protocol, iFDObj, height, base.ArrayPool, 4);
		}

		internal override RasterColProcessorBase<ILegoSlideScanner> MakeColProcessor()
		{
			SizeD size = base.PixelSize * TileSizePixels;
			// Enumerable.First throws InvalidOperationException when the protocol has no scan
			// bands, so a brightfield scan needs at least one.
			SpectralSegmentBasis ssb = Enumerable.First(base.m_protocol.ScanBands);
			RasterColProcessorBF rasterColProcessorBF = new RasterColProcessorBF(base.m_scanner, base.m_protocol.ScanResolution, base.SampleMask, size, TileSizePixels, ssb, base.FocusMap, base.ArrayPool);
			rasterColProcessorBF.SetSharpnessTaker(new SharpnessTabulatorBF(base.m_scanner, base.m_protocol));
			return rasterColProcessorBF;
		}
	}
}
