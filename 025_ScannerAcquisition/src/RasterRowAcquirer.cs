using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Dralaren;
using PelbeTor;
using Scanner.Acquisition.Impl;
using Scanner.Data;
using Impl = Scanner.Acquisition.Impl;

namespace Scanner.Acquisition
{
	/// <summary>
	/// Base for tasks that capture a slide row by row into a Dralaren TIFF; subclasses supply the
	/// row processor and the TIFF creator.
	/// </summary>
	public abstract class RasterRowAcquirer<ScannerType> : InstrumentTaskWithProgress, IRasterAcquirer where ScannerType : IVectorizedSlideScanner
	{
		protected readonly ScannerType m_scanner;
		protected readonly Protocol m_protocol;

		protected MonoImageWithExtent<byte> SampleMask { get; private set; }

		protected RgbImageWithExtent BfOverview { get; private set; }

		protected RgbImageWithExtent LabelImage { get; private set; }

		protected FocusInfo FocusMap { get; private set; }

		public List<string> Warnings { get { return m_warnings; } }

		protected List<string> m_warnings;

		protected string SlideID { get; private set; }

		protected string SampleDescription { get; private set; }

		protected string StudyName { get; private set; }

		protected string BarCode { get; private set; }

		protected string Path { get; private set; }

		protected string AltMessage { get; private set; }

		protected ArrayPool<byte> ArrayPool;

		/// <summary>
		/// Microns per pixel for the scan objective, scaled up by binning, so binning 2 doubles the
		/// pixel size.
		/// </summary>
		protected SizeD PixelSize { get { return m_scanner.Get_MPP(m_protocol.ScanObjective) * m_protocol.ScanResolution.Binning; } }

		/// <summary>
		/// Sensor patch divided by binning; a 2048x2048 patch at binning 2 gives 1024x1024 tiles.
		/// </summary>
		protected Size TileSizePixels { get { return m_scanner.CorrectedSensorPatchSize.DivideBy(m_protocol.ScanResolution.Binning); } }

		public Guid ImageID { get; protected set; }

		protected RasterRowAcquirer(ScannerType scanner, FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> scanMask, RgbImageWithExtent overviewImage, RgbImageWithExtent labelImage, ArrayPool<byte> arrayPool, string name, string description)
			: base(InstrumentTaskType.Immediate, name, description)
		{
			m_scanner = scanner;
			m_protocol = protocol;

			BfOverview = overviewImage;
			SampleMask = scanMask;
			FocusMap = focusInfo;
			LabelImage = labelImage;
			ArrayPool = arrayPool;
		}

		internal abstract RasterRowProcessorBase<ScannerType> MakeRowProcessor();

		/// <summary>
		/// Must be called before the task runs, because ProcessImpl reads these values and Path
		/// decides both the temporary and the final file names.
		/// </summary>
		public void SetupForProcessing(string slideId, string studyName, string sampleDescription, string barCode, string path, string altMessage = "")
		{
			SlideID = slideId;
			StudyName = studyName;
			SampleDescription = sampleDescription;
			BarCode = barCode;
			Path = path;

			AltMessage = altMessage;
		}

		public virtual void Dispose()
		{
			BfOverview = null;
			SampleMask = null;
			FocusMap = null;
			LabelImage = null;
			ArrayPool = null;
		}

		/// <summary>
		/// Order matters: previews first, then rows, then finish, optional hash check, and the move
		/// only on success. A cancellation or exception skips the move, so only the .tmp file is
		/// left.
		/// </summary>
		protected override void ProcessImpl()
		{
			Log.TraceDebug(TaskUtilities.TaskBreakLine);
			var msg = string.IsNullOrWhiteSpace(AltMessage) ? $"Starting new {m_protocol.ImagingMode.ToPresentationString()} image '{m_protocol.Name}'" : AltMessage;
			Log.TraceInformation(msg);
			Log.TraceInformation("Pass is targeting destination {0}", Path);
			FireStatusDetailsEvent(msg);

			ImageID = Guid.NewGuid();
			// Scans are first written to a temporary file and then moved to Path in the case they complete without Cancellation or Process Exception.
			var tempPath = Path + ".tmp";

			// Create imageProcessor
			var rowProcessor = MakeRowProcessor();
			// Registering the processor as the subtask lets its progress and cancellation flow
			// through this task.
			SubTask = rowProcessor;

			try
			{
				using (var tiffCreator = MakeTiffCreator(SlideID, StudyName, SampleDescription, BarCode, rowProcessor))
				{
					// The processor writes rows through this creator, so it must be attached
					// before Process runs.
					rowProcessor.TiffCreator = tiffCreator;

					// set the previews as the first views of the dralaren tiff file, load the image before processing starts.
					SetTiffOverviewAndImage(tempPath, tiffCreator);

					try
					{
						rowProcessor.Process(m_cancelToken, AllottedProgress);
					}
					catch
					{
						//InstrumentTask library handles the Stack Trace Generation for All unhandled exceptions so closing the file and re-throwing the exception is enough here
						tiffCreator.Finish(true);
						// The file is closed as aborted before the exception is rethrown.
						throw;
					}

					Log.TraceInformation("Final Dralaren Tiff Left open until caller closes the instrument task");
					FireStatusDetailsEvent("Closing Final Dralaren Tiff.");

					// Finish must run before hashing or moving so the file is complete on disk.
					tiffCreator.Finish(/*aborted*/false);

					if (ConfigHelperBase.ConfirmIntegrityCheck)
					{
						// confirm the accuracy of hash
						try
						{
							// A failed check is logged and rethrown, so the file is not moved into
							// place.
							PelbeTorHash.ValidateHash(tempPath);
							Log.TraceDebug("Integrity check success for calibrated image: '{0}'.", Path);
						}
						catch (HashValidationError)
						{
							//if validation failed
							Log.TraceError("Integrity check fail for generated image: '{0}'..", Path);
							throw;
						}
					}

					// File.Move throws if Path already exists.
					File.Move(tempPath, Path);
				}
				Log.TraceInformation("Image capture complete");
				FireStatusDetailsEvent("Image Capture Complete");
			}
			finally
			{
				// The pool statistics are logged and the pool released even on failure, then the
				// large object heap is compacted once to return scan buffers.
				Log.TraceDebug(ArrayPool.FormatStats);
				ArrayPool = null;

				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
				MemUtil.ReleaseMemory();
			}
		}

		internal abstract BufferedTiffCreatorBase<FieldRow> MakeTiffCreator(string slideID, string studyName, string sampleDescription, string barCode, RasterRowProcessorBase<ScannerType> rowProcessor);

		/// <summary>
		/// Overview and label must be set before Prepare opens the file, so they become the first
		/// images in it.
		/// </summary>
		private void SetTiffOverviewAndImage(string path, BufferedTiffCreatorBase<FieldRow> tiffCreator)
		{
			var overviewInfo = DataUtilitiesBase.MakeOverviewTiffInfo(BfOverview, ImageID, m_scanner);
			tiffCreator.SetOverview(BfOverview.Image, overviewInfo);
			var labelInfo = DataUtilitiesBase.MakeLabelTiffInfo(LabelImage, ImageID, m_scanner);
			tiffCreator.SetLabelImage(LabelImage.Image, labelInfo);
			tiffCreator.Prepare(path);
		}
	}
}
