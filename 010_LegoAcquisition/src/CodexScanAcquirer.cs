/*
 * Runs a fluorescence scan for a CODEX flow-cell task using a tissue overview, label and sample
 * mask supplied by the caller, not ones it acquires itself. ProcessImpl moves to the task's
 * carrier slot, runs PerformScan and records success, success with warnings or failure on the
 * task. The overrides replace the base acquirer's steps. The coverslip mask is the whole sample
 * mask extent with its border cleared, the sample mask is the supplied one, and fluorescence
 * overviews and brightfield focus are refused. Focus data comes from a fluorescence maker that a
 * configuration flag chooses.
 */
using System;
using System.Drawing;
using System.Linq;

using Acapella;

using Cyvirel.ImageMath;
using FenteRia;

using Mango.Data;

using Dralaren.Acquisition;

using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition;

public class CodexScanAcquirer : LegoScanAcquirerBase
{
	/// <summary>
	/// The sample mask from the constructor, returned unchanged by CreateSampleMask and used to
	/// size and place the coverslip mask.
	/// </summary>
	private MonoImageWithExtent<byte> codexSampleMask;

	/// <inheritdoc />
	public CodexScanAcquirer(ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> arrayPool,
		MonoImageWithExtent<byte> sampleMaskForScan,
		SlideOverview bfSlideOverview) : base(scanner, engine, FLPowerSelection.eNoAPF, 0.0, arrayPool,
		"Overview", "Label")
	{
		BfOverview = bfSlideOverview.SampleBfOverview;
		LabelImage = bfSlideOverview.Label;
		m_identifierText = bfSlideOverview.IdentifierText;

		codexSampleMask = sampleMaskForScan;

		// The checks run after the properties are assigned, so a null overview or label ends
		// construction with an exception.
		if (BfOverview == null || LabelImage == null)
		{
			throw new ArgumentNullException(
				"CODEX reagent addition scans require the tissue overview and the label");
		}

		if (codexSampleMask == null)
		{
			throw new ArgumentNullException(
				"CODEX reagent addition scans require sample mask");
		}
	}

	/// <inheritdoc />
	protected override void ProcessImpl()
	{
		// Unexpectedly, the task may get to this processor for a NoAcquisition task, 
		// so just let it pass through to the backup.
		if (m_task.Task == Scanner.Data.TaskType.eNoAcquisition)
		{
			// A no-acquisition task is marked successful with no images and returns before any
			// stage motion.
			m_task.CompletionStatus = TaskItemBase.Completion.SuccessNoImages;
			return;
		}

		// The slot task location is relative, so it is added to the index of the first carrier
		// slot holding a slide.
		var slot =
			StageRegionUtilities.IndexOfFirstRegion(m_scanner, StageRegionType.eCarrierSlotContainingSlide) +
			m_task.Location.Slot;
		try
		{
			FireNewsEvent("Starting CODEX scan");

			// Make sure we're in the right carrier slot so the configuration can be loaded.
			m_scanner.MoveToRegionCenter(slot);

			PerformScan(false);

			// Warnings left after the scan turn success into success with a warning, and they are
			// joined with ";" into the task's error message.
			if (Warnings?.Any() == true)
			{
				m_task.CompletionStatus = TaskItemBase.Completion.SuccessWithAcquisitionWarning;
				m_task.ErrorMsg = string.Join(";", Warnings);
				return;
			}
			m_task.CompletionStatus = TaskItemBase.Completion.Success;
		}
		catch (Exception ex)
		{
			// The task is marked failed with the exception message before the exception is
			// rethrown, so callers see both.
			m_task.CompletionStatus = TaskItemBase.Completion.Failure;
			m_task.ErrorMsg = ex.Message;
			throw;
		}
	}

	protected override IRasterAcquirer MakeRasterAcquirerFL(FocusInfo focusInfo,
		Protocol protocol, MonoImageWithExtent<byte> sampleMask, RgbImageWithExtent overview,
		RgbImageWithExtent label)
	{
		RasterColAcquirerFL rasterAcquirer = new RasterColAcquirerFL(m_scanner, focusInfo, protocol,
			sampleMask, overview, label, TypeCode.UInt16, null, true, base.ArrayPool);

		// The scan profile is applied only when one is set, so an empty profile leaves the
		// acquirer's default.
		if (!string.IsNullOrEmpty(ScanProfile))
		{
			rasterAcquirer.SetScanProfile(ScanProfile);
		}

		return rasterAcquirer;
	}

	protected override MonoImageWithExtent<byte> FindCoverslipAndMarkup(WholeSlideScan result,
		string diagFolder)
	{
		// The coverslip mask has the sample mask's pixel size and extent and is all 255 except its
		// cleared perimeter, so the whole mask area counts as coverslip.
		Size size = ArrayUtil.Size(codexSampleMask.Image);
		var coverslipMask = new byte[size.Height, size.Width];
		General.SetAll(ref coverslipMask, 255);
		General.ClearPerimeter(ref coverslipMask);

		result.CoverslipMask = new MonoImageWithExtent<byte>
		{
			Extent = codexSampleMask.Extent, Image = coverslipMask
		};

		// Returns null in place of a markup image because no coverslip search is done.
		return null;
	}

	protected override MonoImageWithExtent<byte> CreateSampleMask(WholeSlideScan result,
		MonoImageWithExtent<byte> markup, string diagFolder)
	{
		// Focus info is assigned with null before the fixed sample mask is returned.
		AssignFocusInfo(result, null);
		return codexSampleMask;
	}

	protected override MonoImageWithExtent<ushort> TakeOverviewFL(FocusInfo focusInfo, MonoImageWithExtent<byte> mask,
		Protocol protocol, int allottedProgress)
	{
		throw new InvalidOperationException(
			"A fluorescence overview should not be taken as part of a CODEX protocol unless an acquire RMT task has run first.");
	}

	/// <summary>
	/// Return the expected depth for the coverslip top based on the flow cell carrier type.
	/// Stage coordinate system is with z increasing away from the microscope, so this
	/// value will always be negative.
	/// </summary>
	protected override double ExpectedCoverslipFocusZ()
	{
		Log.TraceDebug($"ScannerID: {m_scanner.FlowCellCarrier}");

		double expectedThickness = Data.DataUtilities.GetExpectedSurfaceHeight(m_scanner.FlowCellCarrier);

		// A surface height of 1000 for the carrier gives an expected focus Z of -1000.
		return -1 * expectedThickness;
	}

	/// <summary>
	/// Not used by the CODEX processor.
	/// </summary>
	protected override FocusInfoMakerBase CreateFocusInfoMakerBF(MonoImageWithExtent<byte> sampleMask, Protocol protocol,
		FocusInfo info, string toFolder)
	{
		throw new NotSupportedException("Brightfield focus information is not used by CODEX scans.");
	}

	protected override FocusInfoMakerBase CreateFocusInfoMakerFL(MonoImageWithExtent<byte> sampleMask,
		Protocol protocol, FocusInfo info, string toFolder)
	{
		// The sharpness tabulator uses the scan band that the protocol's focus band excites.
		var tabulator = new SharpnessTabulatorFL(m_scanner, protocol,
			protocol.ScanBands.GetBandByExcitedBandID(protocol.ScanFocusBand));
		// The flag picks between the standard fluorescence focus maker and the Acapella-based one,
		// and both take the same mask, protocol and tabulator.
		if (!Data.ConfigHelper.UseAcapellaFocusFinderForCODEX)
		{
			return new FocusInfoMakerFL(m_scanner, sampleMask, protocol, tabulator, info, toFolder, false);
		}
		
		return new AcapellaFocusInfoMakerFL(m_scanner, m_engine, sampleMask, protocol, tabulator, info, toFolder, false);	
	}
}
