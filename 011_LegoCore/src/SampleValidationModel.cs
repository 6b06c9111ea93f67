using Acapella;
using Prinera.Fluidics;
using Lego.Acquisition;
using Lego.Data;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Tiff;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lego.Core
{
	/// <summary>
	/// Handles interactivecheck for sample positioning, sample mask selection, sample region of interest user selection
	/// </summary>
	public class SampleValidationModel : BaseInteractiveSafetyCheckModel
	{
		private IInstrument _instrument;

		private readonly AcapellaEngine _engine;
		private readonly ArrayPool<byte> _arrayPool;

		private bool _maskAccepted;

		private MaskFindingModel _maskFindModel;

		private bool _carrierOnStage;

		/// <summary>
		/// Initializes an instance of the object.
		/// </summary>
		/// <param name="instrument">reference to the instrument.</param>
		/// <param name="scanner">reference to the lego slide scanner</param>
		/// <param name="engine">reference to the Acapella engine instance.</param>
		/// <param name="arrayPool">reference to the active array pool</param>
		/// <param name="runExperimentDto">the Dto containing information about this user entered run experiment</param>
		public SampleValidationModel(IInstrument instrument, ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> arrayPool, RunExperimentDto runExperimentDto) : base(instrument, scanner, runExperimentDto)
		{
			_instrument = instrument;
			_engine = engine;
			_arrayPool = arrayPool;
			_maskFindModel = new MaskFindingModel(scanner, _engine);

			// The carrier state is read once here so IsReady is correct before the first poll;
			// later changes arrive only through PollSafetyStatus.
			var carrierOn = (this.Scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.Lego25x75Carrier);
			Log.TraceInformation(carrierOn ? "initiating carrier status polling (carrier added)" : "initiating carrier status polling (carrier missing)");
			_carrierOnStage = carrierOn;
		}

		/// <summary>
		/// To pass down for binding so MainWindow can switch from in progress LED to complete LED
		/// </summary>
		public bool MaskAccepted
		{ 
			get => _maskAccepted;
			set => _maskAccepted = value;

		}

		/// <summary>
		/// Ready only when the carrier is on the stage and the mask has been accepted; removing the
		/// carrier drops readiness even after acceptance.
		/// </summary>
		public override bool IsReady 
		{ 
			get
			{ 
				if (this.CarrierOnStage)
				{
					return MaskAccepted;
				}

				return  false;
				 
			} 
		}

		/// <summary>
		/// Returns whether we are on V1 hardware
		/// </summary>
		public bool IsVer1HW => _instrument.LayoutVersion == 1;

		public MonoImageWithExtent<ushort> FlowCellOverview => _maskFindModel.FlowCellOverview;

		public bool ProcessAsTMA
		{
			get => _maskFindModel.ProcessAsTMA;
			set => _maskFindModel.ProcessAsTMA = value;
		}

		/// <summary>
		/// Sensitivity is used to adjust the threshold -> just passing through to the mask finding model.
		/// </summary>
		public double Sensitivity
		{
			get => _maskFindModel.Sensitivity;
			set => _maskFindModel.Sensitivity = value;
		}

		/// <summary>
		/// Returns the enumerable of ROI rects from the mask find model
		/// </summary>
		public IEnumerable<Rectangle> RoiRects => _maskFindModel.RoiCollection;

		/// <summary>
		/// Returns the size of the SampleMask (ImageWithExtent instance) to the view model
		/// </summary>
		public Size MaskSize => _maskFindModel.SampleMask.ImageSizePixels;

		/// <summary>
		/// Return the Actual Scan Extent (ScanMap) from the mask find model
		/// </summary>
		public byte[,] ScanMap => _maskFindModel.ActualScanExtent;

		/// <summary>
		/// Returns the RGB image of the slide label from the mask find model
		/// </summary>
		public RgbImageWithExtent LabelImage => _maskFindModel.LabelImage;

		/// <summary>
		/// Tissue blobs the user kept or dropped by clicking; ToggleBlobSelection moves a blob
		/// between the two.
		/// </summary>
		public byte[,] SelectedTrustedTissue => _maskFindModel.SelectedBlobs;
		public byte[,] DeselectedTrustedTissue => _maskFindModel.DeselectedBlobs;
		public string CarrierOnStageMessage => SafetyCheckV2Consts.PLACE_CARRIER_MSG;

		/// <summary>
		/// Represents whether the carrier is present or not.
		/// </summary>
		public bool CarrierOnStage
		{
			get { return _carrierOnStage; }
			private set
			{
				if (_carrierOnStage != value)
				{
					Log.TraceInformation("Carrier addition mode changed to " + (value ? "on (carrier now ON STAGE)" : "off (carrier is OFF STAGE)") + " due to polling carrier direction");
				}
				// SetProperty raises the change notification only when the value differs, so
				// repeated polls with the same state stay quiet.
				this.SetProperty(ref _carrierOnStage, value, "CarrierOnStage");
			}
		}

		public void ToggleBlobSelection(Point clickPoint)
		{
			_maskFindModel.ToggleBlobSelection(clickPoint);
		}

		public void AddRoi(double x, double y, double width, double height)
		{
			// Coordinates are rounded to whole pixels, e.g. x 10.5 becomes 10 and 11.5 becomes 12,
			// since Math.Round rounds halves to even.
			var newRoi = new Rectangle((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(width), (int)Math.Round(height));
			var updatedCollection = _maskFindModel.RoiCollection.Append(newRoi);
			// A new list is assigned rather than appended in place so the mask model sees the
			// collection setter run.
			_maskFindModel.RoiCollection = updatedCollection.ToList();
		}

		public void UpdateRoi(double oldLeft, double oldTop, double newLeft, double newTop, double width, double height)
		{
			if (_maskFindModel.RoiCollection.Count() > 0)
			{
				// The ROI is matched by its rounded top-left corner only; First throws if none
				// matches, and if two share a corner only the first is chosen.
				var roiToBeReplaced = _maskFindModel.RoiCollection.First(roi => roi.X == Math.Round(oldLeft) && roi.Y == Math.Round(oldTop));
				var newRoi = new Rectangle((int)Math.Round(newLeft), (int)Math.Round(newTop), (int)Math.Round(width), (int)Math.Round(height));

				// Every ROI equal to the matched one is removed, so exact duplicates are all
				// dropped and replaced by a single new ROI.
				var replacementRois = _maskFindModel
						.RoiCollection.Where(roi => roi != roiToBeReplaced)
						.Concat(new[] { newRoi });

				_maskFindModel.RoiCollection = replacementRois.ToList();
			}
		}

		public void DeleteRoi(double x, double y, double width, double height)
		{
			// first get the roi being deleted from the collection
			var deletedRoi = _maskFindModel.RoiCollection.First(roi => roi.X == Math.Round(x) && roi.Y == Math.Round(y) && roi.Width == Math.Round(width) && roi.Height == Math.Round(height));
			// now delete it from the collection
			_maskFindModel.RoiCollection = _maskFindModel.RoiCollection.Where(roi => roi != deletedRoi).ToList();
		}
	
		public void DeleteAllRois()
		{
			_maskFindModel.RoiCollection = new List<Rectangle>();
		}

		/// <summary>
		/// Creates the FullExperiment to be executed
		/// </summary>
		/// <param name="sampleIndex">each sample has its SampleSettings uniquely, this index refers to this.settings[sample Index] </param>
		/// <exception cref="ArgumentException"></exception>
		public void BuildFullExperimentsAndUpdateDto(int sampleIndex)
		{
			// Only two samples exist; any other index throws and leaves the Dto unchanged.
			switch (sampleIndex)
			{
				case 0:
					RunExperimentDto.Sample1FullExperiment = BuildFullExperiment(RunExperimentDto.Sample1Settings);
					break;
				case 1:
					RunExperimentDto.Sample2FullExperiment = BuildFullExperiment(RunExperimentDto.Sample2Settings);
					break;
				default:
					throw new ArgumentException("In SampleValidationModel.BuildFullExperimentsAndUpdateDto, sample index must be 0 or 1");
			}
		}

		/// <summary>
		/// Create the FullExperiment from the experiment description (ExpDescription) of the sample stored in the
		/// RunExperimentDto
		/// </summary>
		/// <param name="sampleSettings">sample settings from either sample 1 or 2</param>
		/// <returns>the full experiment</returns>
		internal CodexTaskFullExperiment BuildFullExperiment(SampleSettings sampleSettings)
		{
			// Each Create call gets its own new TaskItem built from the partial task item, so the
			// three results do not share one instance.
			var runMaker = GetImagingRunMaker(sampleSettings);
			var imagingRuns = runMaker.CreateImagingRuns(new TaskItem(sampleSettings.PartialTaskItem), sampleSettings.ExpDescription, this.ProcessAsTMA);
			var postProcessingCycles = runMaker.CreatePostProcessingCycles(new TaskItem(sampleSettings.PartialTaskItem), sampleSettings.ExpDescription);
			var finalPostProcessing = runMaker.CreateFinalPostProcessing(new TaskItem(sampleSettings.PartialTaskItem), sampleSettings.ExpDescription, sampleSettings.SaturationProtectionType);

			// The fluidics-only experiment is chosen by the settings' SampleId, not by the index
			// passed to BuildFullExperimentsAndUpdateDto.
			return new CodexTaskFullExperiment(sampleSettings.SampleId == SampleCell.Sample1 ? this.RunExperimentDto.Sample1FluidicsOnlyExperiment : this.RunExperimentDto.Sample2FluidicsOnlyExperiment,
				imagingRuns, postProcessingCycles, finalPostProcessing, sampleSettings.ExpDescription, TaskUtilities.GetScanResultsFolder(sampleSettings.PartialTaskItem));
		}

		private ImagingRunMaker GetImagingRunMaker(SampleSettings sampleSettings)
		{
			var slideOverview = new SlideOverview(_maskFindModel.LabelImage,
				_maskFindModel.BfOverview, string.Empty, true);

			// The chamber follows SampleId: Sample1 uses SampleChamber and any other id uses
			// SampleChamber2.
			SampleChamber sampleChamber = sampleSettings.SampleId == SampleCell.Sample1 ? _instrument.SampleChamber : _instrument.SampleChamber2;

            // RNA samples get the Acd RNA maker, everything else the Codex maker; both share the
            // same scan mask and overview.
            return sampleSettings.IsRNA ? new AcdRnaImagingMaker(Scanner, _engine, _arrayPool, _maskFindModel.SampleMaskForScan, slideOverview, sampleChamber) : new CodexImagingMaker(Scanner, _engine,
					_arrayPool, _maskFindModel.SampleMaskForScan, slideOverview, sampleChamber);
        }

		/// <summary>
		/// Required override to implement base class polling for carrier on stage
		/// </summary>
		protected override void PollSafetyStatus()
		{
			// Called from the base class polling; the setter logs and notifies only on change.
			this.CarrierOnStage = (this.Scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.Lego25x75Carrier);
		}

		/// <summary>
		/// This method will call acquire the flow cell overview image for the requested sample and then generate the 
		/// sample mask using the MaskFindingModel object.
		/// </summary>
		/// <param name="sampleIndex"></param>
		public void FindTissue(int sampleIndex)
		{
			// we don't support canceling yet
			var cancellationToken = new CancellationTokenSource().Token;

			// The token comes from a source that is never cancelled, so acquisition always runs to
			// completion.
			_maskFindModel.AcquireFlowCellOverview(sampleIndex, cancellationToken);
		}

		/// <summary>
		/// Saves the flow cell overview image to the output folder.
		/// </summary>
		/// <param name="sampleIndex"></param>
		public void SaveFlowCellOverview(int sampleIndex)
		{
			string folder = GetScanFolder(sampleIndex);
			// The folder is validated first because WriteMasterFile requires that the output
			// folder already exists.
			DirectoryUtils.ValidateFolder(folder);

			WriteMasterFile(this.FlowCellOverview, Path.Combine(this.GetScanFolder(sampleIndex), "FlowCellOverviewImage.ome.tiff"));
		}

		/// <summary>
		/// Saves the sample mask to an output folder for use by the co-processor
		/// </summary>
		/// <param name="sampleIndex"></param>
		public void SaveSampleMaskForScan(int sampleIndex)
		{
			string folder = GetScanFolder(sampleIndex);
			// The folder is not validated here, so it must already exist, for example from
			// SaveFlowCellOverview.
			WriteMasterFile(_maskFindModel.SampleMaskForScan, Path.Combine(folder, "SampleMask.ome.tiff"));
		}
		
		/// <summary>
		/// Build and return the scan folder path for the sample in the 
		/// sample settings indicated by the passed index.
		/// </summary>
		/// <param name="sampleIndex"></param>
		/// <returns></returns>
		internal string GetScanFolder(int sampleIndex)
		{
			// Index 0 picks sample 1; every other index, not just 1, falls to sample 2.
			return sampleIndex == 0 ? Path.Combine(new[] { TaskUtilities.GetScanFolder(RunExperimentDto.Sample1Settings.PartialTaskItem) }) : Path.Combine(new[] { TaskUtilities.GetScanFolder(RunExperimentDto.Sample2Settings.PartialTaskItem) });
		}

		/// <summary>
		/// Writes the master tiff using mango.  The folder containing the output file must exist before calling this 
		/// method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="image"></param>
		/// <param name="path"></param>
		private void WriteMasterFile<T>(MonoImageWithExtent<T> image, string path)
		{
			Mango.Tiff.Support.Write(image.Image, path, ValidatedWithExtent(image.Extent), null);
		}

		/// <summary>
		/// Ensure the requested extent has both left and top >= 0
		/// </summary>
		/// <param name="extent"></param>
		/// <returns></returns>
		private RectangleD ValidatedWithExtent(RectangleD extent)
		{
			// Negative left or top are clamped to 0 while width and height are kept, so an extent
			// at (-2, 5, 10, 10) is written as (0, 5, 10, 10).
			return new RectangleD(Math.Max(0.0, extent.Left), Math.Max(0.0, extent.Top), extent.Width, extent.Height);
		}
	}
}
