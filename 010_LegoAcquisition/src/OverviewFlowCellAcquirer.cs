/*
 * Acquires, for one carrier slot, a label image and then a flow-cell overview made of a
 * post-processed mono mosaic and an RGB mosaic, exposing them through three properties that stay
 * null until ProcessImpl reaches the matching step. ProcessImpl takes the label image first, then
 * moves to the sample region, builds a scan mask and measures the coverslip top with the height
 * sensor across it. It checks slide seating, and only then runs OverviewFlowCellColumnProcessor as
 * a subtask whose outputs become the two mosaics.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition.Impl;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lego.Acquisition
{
	public class OverviewFlowCellAcquirer : InstrumentTaskWithProgress
	{
		private readonly ILegoSlideScanner m_scanner;

		private readonly double m_coverslipThicknessMicrons;

		private readonly StageRegionType m_sampleRegionType;

		private readonly StageRegionType m_labelRegionType;

		private readonly int m_slot;

		/// <summary>
		/// These four post-processing settings are read from configuration when the instance is
		/// created and are passed unchanged to DifferentialZSampleDetector.ApplyPostProcessing in
		/// CreateMosaic.
		/// </summary>
		private readonly int m_dilatePixels = ConfigHelper.OverviewFlowCellDilatePixels;

		private readonly int m_gaussianBlurPixels = ConfigHelper.OverviewFlowCellGaussianBlurPixels;

		private readonly int m_postBinBridgingFactor = ConfigHelper.OverviewFlowCellSecondaryBinFactor;

		private readonly int m_postBinOpeningPixels = ConfigHelper.OverviewFlowCellPostBinOpenPixels;

		/// <summary>
		/// Both binning values are only forwarded to OverviewFlowCellColumnProcessor.
		/// </summary>
		private readonly byte m_flowCellOverviewBinning;

		private readonly byte m_rgbBinning;

		private readonly double m_zStep;

		private readonly bool m_removeVerticalLinesInFluorescence;

		/// <summary>
		/// Replaced with a new object on each CreateMosaic call, so a second ProcessImpl run does
		/// not reuse the earlier image.
		/// </summary>
		private MonoImageWithExtent<ushort> m_flowCellOverview;

		private RgbImageWithExtent m_rgbOverview;

		private RgbImageWithExtent m_label;

		public MonoImageWithExtent<ushort> FlowCellOverview => m_flowCellOverview;

		public RgbImageWithExtent RgbOverview => m_rgbOverview;

		public RgbImageWithExtent Label => m_label;

		public OverviewFlowCellAcquirer(ILegoSlideScanner scanner, double coverslipThicknessMicrons, StageRegionType sampleRegionType, StageRegionType labelRegionType, int slot, byte flowCellOverviewBinning, byte rgbBinning, double zStepMicrons)
			: base(InstrumentTaskType.Acquisition, "Acquire flow cell overview and interior fluorescence", "Flowcell overview and fluorescence")
		{
			m_scanner = scanner;
			m_coverslipThicknessMicrons = coverslipThicknessMicrons;
			m_sampleRegionType = sampleRegionType;
			m_labelRegionType = labelRegionType;
			m_slot = slot;
			m_flowCellOverviewBinning = flowCellOverviewBinning;
			m_rgbBinning = rgbBinning;
			m_zStep = zStepMicrons;
			m_removeVerticalLinesInFluorescence = ConfigHelper.OverviewFlowCellScanRemoveVerticalLines;
		}

		/// <summary>
		/// The stored image is the post-processed result rather than the raw column output; the
		/// extent is kept as given.
		/// </summary>
		private void CreateMosaic(ushort[,] flowCellOverview, RectangleD extent)
		{
			m_flowCellOverview = new MonoImageWithExtent<ushort>();
			m_flowCellOverview.Image = DifferentialZSampleDetector.ApplyPostProcessing(flowCellOverview, m_dilatePixels, m_gaussianBlurPixels, m_postBinBridgingFactor, m_postBinOpeningPixels);
			m_flowCellOverview.Extent = extent;
		}

		private void CreateRgbMosaic(byte[,,] rgb, RectangleD extent)
		{
			m_rgbOverview = new RgbImageWithExtent();
			m_rgbOverview.Image = rgb;
			m_rgbOverview.Extent = extent;
		}

		protected override void ProcessImpl()
		{
			FireStatusDetailsEvent("Process overview flowcell and flowcell interior/label");
			FenteRia.Log.TraceDebug(TaskUtilities.TaskBreakLine);
			FenteRia.Log.TraceInformation("Process overview flowcell and flowcell interior/label");
			m_scanner.MakeSafeFor(HardwareAction.ActionAutoFocus);
			// The target region index is the first region of the label type plus the slot offset,
			// e.g. first label region 4 and slot 1 give region 5; the sample region below is found
			// the same way.
			int labelRegionIndex = StageRegionUtilities.IndexOfFirstRegion(m_scanner, m_labelRegionType) + m_slot;
			m_scanner.MoveToRegionCenter(labelRegionIndex);
			m_label = m_scanner.TakeLabelImage(new PointD(DrawingUtil.Center(m_scanner.StageInfo.SelectedRegion.UserLimits)));
			int sampleRegionIndex = StageRegionUtilities.IndexOfFirstRegion(m_scanner, m_sampleRegionType) + m_slot;
			m_scanner.MoveToRegionCenter(sampleRegionIndex);
			// MakeScanMask reads StageInfo.SelectedRegion, so it runs after the move to the sample
			// region rather than before it.
			MonoImageWithExtent<byte> mask = MakeScanMask();
			double coverslipTopEstimate = EstimateCoverslipTopBelowStage();
			MeasureCoverslipTop measureCoverslipTop = new MeasureCoverslipTop(m_scanner, mask, null, null, coverslipTopEstimate, includeDiamondPoints: true);
			measureCoverslipTop.Process(m_cancelToken, 0);
			List<HsoReading> readings = measureCoverslipTop.Readings;
			// At least three valid height readings are required; with two valid out of ten the
			// task throws FocusMeasurementException before any imaging starts.
			if (readings.Count((HsoReading o) => o.Valid) < 3)
			{
				FenteRia.Log.TraceDebug("Insufficient good measures from sweep across slide, check height sensor");
				throw new FocusMeasurementException("insufficient height sensor readings");
			}
			FocusInfoWithHso focusInfoWithHso = new FocusInfoWithHso(m_coverslipThicknessMicrons, coverslipTopEstimate);
			focusInfoWithHso.SetCoverSlipMeasurements(readings, 0);
			Scanner.Acquisition.AcqUtilities.Validate(focusInfoWithHso.SlideSeatingStatus);
			// Only the column scan and mosaic steps are inside the try, so the trans lamp is
			// switched off after them even on cancellation or an exception, but not when the label
			// or height steps above fail.
			try
			{
				RectangleD allocatedRegion = new RectangleD(m_scanner.StageInfo.RegionMotionLimits);
				OverviewFlowCellColumnProcessor overviewFlowCellColumnProcessor = new OverviewFlowCellColumnProcessor(m_scanner, allocatedRegion, m_sampleRegionType, focusInfoWithHso, m_zStep, "", m_flowCellOverviewBinning, m_rgbBinning);
				// A cancel request is honoured here, before the long column scan is handed over as
				// the subtask.
				CancelIfRequested();
				base.SubTask = overviewFlowCellColumnProcessor;
				overviewFlowCellColumnProcessor.Process(m_cancelToken);
				base.SubTask = null;
				CreateMosaic(overviewFlowCellColumnProcessor.FlowCellOverview, overviewFlowCellColumnProcessor.MosaicExtent);
				// Edge trimming runs on the already post-processed image, and only when the
				// configuration flag read in the constructor is set.
				if (m_removeVerticalLinesInFluorescence)
				{
					SampleEdgeLineDetector.TrimSampleToEdges(FlowCellOverview.Image);
				}
				CreateRgbMosaic(overviewFlowCellColumnProcessor.RgbOverview, overviewFlowCellColumnProcessor.MosaicExtent);
			}
			finally
			{
				m_scanner.SetTransLampState(LampState.Off);
			}
		}

		/// <summary>
		/// Returns the carrier's expected surface height negated, e.g. an expected height of 500
		/// gives an estimate of -500.
		/// </summary>
		private double EstimateCoverslipTopBelowStage()
		{
			FenteRia.Log.TraceDebug($"Flow cell carrier: {m_scanner.FlowCellCarrier}");
			double surfaceHeight = Lego.Data.DataUtilities.GetExpectedSurfaceHeight(m_scanner.FlowCellCarrier);
			return -1.0 * surfaceHeight;
		}

		/// <summary>
		/// Shrinks the region's user limits by 1000 on every side and makes one mask pixel per 25
		/// units: limits of 30000 by 20000 become 28000 by 18000 and a mask array of [720, 1120].
		/// Every pixel is set to 255 and then the perimeter is cleared, and the extent is the
		/// shrunk rectangle.
		/// </summary>
		private MonoImageWithExtent<byte> MakeScanMask()
		{
			Rectangle rectangle = Rectangle.Inflate(m_scanner.StageInfo.SelectedRegion.UserLimits, -1000, -1000);
			Size size = DrawingUtil.DivideBy(rectangle.Size, 25);
			byte[,] mask = new byte[size.Height, size.Width];
			General.SetAll(ref mask, (byte)255);
			General.ClearPerimeter(ref mask);
			return new MonoImageWithExtent<byte>
			{
				Extent = new RectangleD(rectangle),
				Image = mask
			};
		}
	}
}
