/*
 * Reads the tray text and cartridge barcode on a flow cell's wash-slot label. AcquireAndDecode
 * moves the stage to the slot's label region, takes one label image at the top centre of the
 * region's motion limits and gives it a fixed full-label extent. It then decodes two crops: the ID
 * text strip, and the cartridge strip padded with a 2000-unit quiet zone of background colour.
 * When a save directory is given, the raw label and both crops are written as TIFF files. The
 * decoded strings are kept in fields and returned as a FlowCellBarcodes object.
 */
using System.Drawing;
using System.IO;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Data;
using Mango.Tiff;

using Dralaren.Acquisition;

using Scanner.Data;

namespace Lego.Acquisition;

public class FlowCellBarcodeAcquirer
{
	public FlowCellBarcodeAcquirer(ILegoSlideScanner scanner, LabelTextDecoder.BarcodeFormats bcOptions,
		int slot, string saveDirectory = "")
	{
		m_scanner = scanner;
		m_bcOptions = bcOptions;
		m_slot = slot;

		// If saveDirectory parameter is not null or empty, 
		// save label and barcodes images into the given directory.
		m_saveDirectory = saveDirectory;

		m_slideBarcodeString = string.Empty;
		m_trayBarcodeString = string.Empty;
	}
	
	private RgbImageWithExtent TakeBarcodeImage(bool withHsoReading)
	{
		RgbImageWithExtent flowCellBarcodeImage;
		int indexBarcode = StageRegionUtilities.IndexOfFirstRegion(m_scanner, StageRegionType.eMmsWashSlotLabel) +
			m_slot;
		m_scanner.MoveToRegionCenter(indexBarcode);
		Rectangle roi = m_scanner.StageInfo.RegionMotionLimits;
		var barcodeCenter = DrawingUtil.Center(roi);
		// The image is taken at the horizontal centre of the region limits but at their top edge
		// (roi.Y), not the centre.
		PointD labelSite = new PointD(barcodeCenter.X, roi.Y);
		flowCellBarcodeImage = m_scanner.TakeLabelImage(labelSite);

		if (!string.IsNullOrEmpty(m_saveDirectory))
		{
			DirectoryUtils.ValidateFolder(m_saveDirectory);
			string path = string.Format("RawLabel_Agm_Slot{0}.tiff", m_slot);
			string fn = Path.Combine(m_saveDirectory, path);
			Support.WriteRgb(flowCellBarcodeImage.Image, fn, false);
		}

		// The raw pixels are kept but given LabelFullExtent, so the fixed crop extents below are
		// placed in that frame and not in stage coordinates.
		RgbImageWithExtent croppedFullLabel = new RgbImageWithExtent
		{
			Image = flowCellBarcodeImage.Image, Extent = LabelFullExtent
		};
		return croppedFullLabel;
	}

	internal FlowCellBarcodes DecodeFromImage(RgbImageWithExtent image, int slot)
	{
		// The tray string is decoded from the text strip, and the slide string from the padded
		// cartridge strip.
		m_trayBarcodeString = DecodeFullLabel(image, slot);
		m_slideBarcodeString = DecodeBarcode(image, slot);

		// The result carries the constructor's slot, while the slot parameter only names the saved
		// files.
		return new FlowCellBarcodes(m_slot, m_trayBarcodeString, m_slideBarcodeString);
	}

	private string DecodeBarcode(RgbImageWithExtent image, int slot)
	{
		RgbImageWithExtent bq = image.Crop(LabelFlowCellCartridgeIDExtent);
		SizeD quietZone = new(2000, 2000);

		// The quiet zone is turned into pixels per side; with a 10-unit pixel size that is 200
		// pixels, so the padded image is 400 pixels wider and taller than the crop.
		SizeD numQuietPix = quietZone / image.PixelSizeMicrons;
		Size numQuietPixSize = numQuietPix.ToSize;
		Size newSize = bq.ImageSizePixels + DrawingUtil.MultiplyBy(numQuietPixSize, 2);
		RectangleD roiZone = LabelFlowCellCartridgeIDExtent;
		// The extent grows by the quiet zone on each side so it matches the padded pixel array.
		roiZone.Inflate(quietZone.Width, quietZone.Height);

		byte[,] limits = null;
		Inspect.PopulationLimits(ref limits, bq.Image, 0f, 0.95f);
		byte[,,] originalRegion = new byte[newSize.Height, newSize.Width, 3];
		// The padding colour is the per-channel value at index 1 of the limits found for the 0 to
		// 0.95 population range of the crop.
		byte[] backgroundColor = new byte[] { limits[0, 1], limits[1, 1], limits[2, 1] };
		General.SetAll(ref originalRegion, backgroundColor);

		// The crop is inserted at the quiet-zone offset, so it sits centred with equal padding on
		// every side.
		Insert.Region(ref originalRegion, bq.Image, new Point(numQuietPixSize));

		RgbImageWithExtent roicqb = new()
		{
			Image = originalRegion,
			Extent = roiZone
		};

		if (!string.IsNullOrEmpty(m_saveDirectory))
		{
			DirectoryUtils.ValidateFolder(m_saveDirectory);
			string path = string.Format("Barcode_{0}_{1}.tiff", slot, "CabCodeSplit");
			string fnCabFile = Path.Combine(m_saveDirectory, path);
			Support.WriteRgb(roicqb.Image, fnCabFile, false);
		}

		return LabelTextDecoder.Decode(roicqb, m_bcOptions);
	}

	private string DecodeFullLabel(RgbImageWithExtent mq, int slot)
	{
		RgbImageWithExtent brfLabelSlide = mq.Crop(LabelFlowCellIDTextExtent);

		if (!string.IsNullOrEmpty(m_saveDirectory))
		{
			DirectoryUtils.ValidateFolder(m_saveDirectory);
			string fileToDecode = string.Format("Barcode_{0}_{1}.tiff", slot, "FlowCellALL");
			string fn = Path.Combine(m_saveDirectory, fileToDecode);
			Support.WriteRgb(brfLabelSlide.Image, fn, false);
		}

		return LabelTextDecoder.Decode(brfLabelSlide, m_bcOptions);
	}

	/// <summary>
	/// Acquire and, automatically decode a barcode.
	/// </summary>
	/// <param name="withHsoReading">Use the stored Hso calibration for nominal Z</param>
	/// <param name="position">Carrier slot or reagent kit well</param>
	public FlowCellBarcodes AcquireAndDecode(bool withHsoReading, int position)
	{
		RgbImageWithExtent flowCellBarcodeImage = TakeBarcodeImage(withHsoReading);
		return DecodeFromImage(flowCellBarcodeImage, position);
	}

	/// <summary>
	/// The text strip (Y 7500 to 8700) and the cartridge strip (Y 9600 to 10400) both lie inside
	/// this full extent (Y 7500 to 10500).
	/// </summary>
	internal readonly RectangleD LabelFullExtent = new(5500, 7500, 18000, 3000);
	private readonly RectangleD LabelFlowCellIDTextExtent = new(6800, 7500, 16000, 1200);
	private readonly RectangleD LabelFlowCellCartridgeIDExtent = new(5500, 9600, 18000, 800);
	private readonly ILegoSlideScanner m_scanner;
	private readonly LabelTextDecoder.BarcodeFormats m_bcOptions;

	private string m_slideBarcodeString;
	private string m_trayBarcodeString;
	private readonly int m_slot;
	private readonly string m_saveDirectory;
}
