using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Scanner.Acquisition.Impl;
using Scanner.Data;
using PelbeTor;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Base class for a set of classes that will perform raster acquisitions of columns.
    /// </summary>
    public abstract class RasterColAcquirer<ScannerType> : InstrumentTaskWithProgress, IRasterAcquirer, IDisposable where ScannerType : IVectorizedSlideScanner
    {
        #region Members

        /// <summary>
        /// The scanner that will be making the acquisitions.
        /// </summary>
        protected readonly ScannerType m_scanner;

        /// <summary>
        /// The protocol that will be acquired.
        /// </summary>
        protected readonly Protocol m_protocol;

        /// <summary>
        /// The list of warnings that may have arisen while processing.
        /// </summary>
        protected List<string> m_warnings;

        /// <summary>
        /// The identifier for this image.
        /// </summary>
        private Guid m_guid;
        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scanner">The scanner we are using.</param>
        /// <param name="focusInfo">The focus map to use.</param>
        /// <param name="protocol">The protocol that will be acquired.</param>
        /// <param name="scanMask">The mask of the scanned tissue.</param>
        /// <param name="overviewImage">The partial brightfield overview.</param>
        /// <param name="labelImage">The partial label image.</param>
        /// <param name="arrayPool">The pool of byte arrays that we could borrow to use for a column snap and other things such as label decompression.</param>
        /// <param name="name">The task name.</param>
        /// <param name="description">The task description.</param>
        protected RasterColAcquirer(ScannerType scanner, FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> scanMask, RgbImageWithExtent overviewImage,
                                            RgbImageWithExtent labelImage, ArrayPool<byte> arrayPool, string name, string description)
            : base(InstrumentTaskType.Processing, name, description)
        {
            m_scanner = scanner;
            BfOverview = overviewImage;
            m_protocol = protocol;
            SampleMask = scanMask;
            FocusMap = focusInfo;
            LabelImage = labelImage;
            ArrayPool = arrayPool;
        }

        /// <summary>
        /// Helper to create the column processor that will run the acquisition.
        /// </summary>
        /// <returns>The column processor.</returns>
        internal abstract RasterColProcessorBase<ScannerType> MakeColProcessor();

        /// <summary>
        /// Helper create a TIFF creator as needed; takes metadata details from protocol and other.
        /// </summary>
        /// <param name="slideID">The slide ID.</param>
        /// <param name="studyName">The study name.</param>
        /// <param name="sampleDescription">The sample description.</param>
        /// <param name="barCode">The bar code string.</param>
        /// <param name="colProcessor">The column processor with stats about saturation and so forth.</param>
        /// <returns>A TIFF creator that can be used for hyperpix output.</returns>
        internal abstract BufferedTiffCreatorBase<FieldColumn> MakeTiffCreator(string slideID, string studyName,
                                                                string sampleDescription, string barCode,
                                                                RasterColProcessorBase<ScannerType> colProcessor);
        #endregion

        #region Properties

        /// <summary>
        /// Get the list of warnings that may have arisen while processing.
        /// </summary>
        public List<string> Warnings
        {
            get { return m_warnings; }
        }

        /// <summary>
        /// Get the tissue scan mask.
        /// </summary>
        protected MonoImageWithExtent<byte> SampleMask { get; private set; }

        /// <summary>
        /// Get the overview bitmap for later use.
        /// </summary>
        protected RgbImageWithExtent BfOverview { get; private set; }

        /// <summary>
        /// Get the label bitmap for later use.
        /// </summary>
        protected RgbImageWithExtent LabelImage { get; private set; }

        /// <summary>
        /// Get the focus map.
        /// </summary>
        protected FocusInfo FocusMap { get; private set; }

        /// <summary>
        /// Get the slide ID string.
        /// </summary>
        protected string SlideID { get; private set; }

        /// <summary>
        /// Get the slice description string.
        /// </summary>
        protected string SampleDescription { get; private set; }

        /// <summary>
        /// Get the study name string.
        /// </summary>
        protected string StudyName { get; private set; }

        /// <summary>
        /// Get the bar code string.
        /// </summary>
        protected string BarCode { get; private set; }

        /// <summary>
        /// Get the path to output to.
        /// </summary>
        protected string Path { get; private set; }

        /// <summary>
        /// Get the message that will be output for the run.
        /// </summary>
        protected string AltMessage { get; private set; }

        /// <summary>
        /// Get the pool of arrays that we may borrow to use as as needed for the FL decoding of the column snaps.
        /// </summary>
        protected ArrayPool<byte> ArrayPool { get; private set; }

        /// <summary>
        /// Get the micron per pixel for this FL acquisition.
        /// </summary>
        protected SizeD PixelSize
        {
            get
            {
                ScannerType scanner = m_scanner;
                // Microns per pixel grow with binning: 0.25 µm at binning 2 gives 0.5 µm.
                return scanner.Get_MPP(m_protocol.ScanObjective) * m_protocol.ScanResolution.Binning;
            }
        }

        /// <summary>
        /// Get the size of a tile in pixels, adjusted for the binning factor.
        /// </summary>
        protected Size TileSizePixels
        {
            get
            {
                ScannerType scanner = m_scanner;
                // The tile is the corrected sensor patch divided by the binning; 2048 at binning 4
                // gives 512.
                return scanner.CorrectedSensorPatchSize.DivideBy(m_protocol.ScanResolution.Binning);
            }
        }

        /// <summary>
        /// Get the identifier for this image.
        /// </summary>
        public Guid ImageID
        {
            get { return m_guid; }
            protected set { m_guid = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets up the acquirer for processing.
        /// </summary>
        /// <param name="slideId">The slide ID of the slide being processed.</param>
        /// <param name="studyName">The study name of the slide being processed.</param>
        /// <param name="sampleDescription">The sample description of the sample being processed.</param>
        /// <param name="barCode">The bar code string.</param>
        /// <param name="path">The path of the file to output to.</param>
        /// <param name="altMessage">The message to log for the start of processing.</param>
        public void SetupForProcessing(string slideId, string studyName, string sampleDescription,
                                    string barCode, string path, string altMessage = "")
        {
            SlideID = slideId;
            StudyName = studyName;
            SampleDescription = sampleDescription;
            BarCode = barCode;
            Path = path;
            AltMessage = altMessage;
        }



        /// <summary>
        /// Dispose of the goodies.
        /// </summary>
        public void Dispose()
        {
            // Only drops references. The pool and images are not freed here, and ProcessImpl after
            // Dispose would fail on the null ArrayPool in its finally block.
            ArrayPool = null;
            BfOverview = null;
            FocusMap = null;
            SampleMask = null;
            LabelImage = null;
        }

        /// <summary>
        /// Method to do the processing for the acquisition.
        /// </summary>
        protected override void ProcessImpl()
        {
            // Set up.
            Log.TraceDebug(TaskUtilities.TaskBreakLine);
            // A blank or whitespace AltMessage falls back to a message built from the imaging mode
            // and protocol name.
            string altOrDefaultMsg = string.IsNullOrWhiteSpace(AltMessage) ? string.Format("Acquiring image data on {0}: Protocol {1}", 
                m_protocol.ImagingMode.ToPresentationString(), m_protocol.Name) : AltMessage;
            Log.TraceInformation(altOrDefaultMsg);
            Log.TraceInformation("Output path was: {0}", Path);
            FireStatusDetailsEvent(altOrDefaultMsg);

            // Handle basic setup.
            ImageID = Guid.NewGuid();
            // Data goes to a ".incomplete" sibling file and is renamed only after success, so Path
            // never holds a partial image.
            string tempOutputFile = string.Concat(Path, ".incomplete");

            // Run the acquisition by delegating to the appropriate helper class.
            try
            {
                RasterColProcessorBase<ScannerType> colProcessor = MakeColProcessor();
                // Registered as the subtask before the TIFF creator exists, so progress is
                // reported through it.
                SubTask = colProcessor;

                // Use a TIFF creator for a file with a hash.
                using (BufferedTiffCreatorBase<FieldColumn> tiffCreator = MakeTiffCreator(SlideID, StudyName,
                                                                        SampleDescription, BarCode, colProcessor))
                {
                    // The processor writes columns through this creator; the creator must be
                    // attached before Process runs.
                    colProcessor.TiffCreator = tiffCreator;

                    // The overview and label images are written and the temp file opened before
                    // any column is acquired.
                    ConfigureTiffCreator(tempOutputFile, tiffCreator);

                    // Run, cleaning up if necessary on error.
                    try
                    {
                        // Any failure, including cancellation, first finishes the temp file as
                        // canceled and then rethrows. The file is left under the ".incomplete"
                        // name and never moved.
                        colProcessor.Process(m_cancelToken, AllottedProgress);
                    }
                    catch
                    {
                        // Finish the temporary output file as canceled.
                        tiffCreator.Finish(cancel: true);

                        // Rethrow so the higher levels know we choked.
                        throw;
                    }

                    // Clean up by writing out the closing of the output file.
                    Log.TraceInformation("Finalizing output image data.");
                    FireStatusDetailsEvent("Finalizing output image data.");
                    // Finish must close the file before hash validation reads it back.
                    tiffCreator.Finish(cancel: false);
                    // Validation runs only when configured and when the creator writes a hash.
                    if (ConfigHelperBase.ConfirmIntegrityCheck && !tiffCreator.OmitHash)
                    {
                        try
                        {
                            // Our RGB and mono file formats use DRALARENHash, so we want to run the DRALARENHash opener.
                            PelbeTorHash.ValidateHash(tempOutputFile);
                            // The log line names Path, but validation actually ran on the temp
                            // file.
                            Log.TraceDebug("Output image file integrity verified: {0}", Path);
                        }
                        catch (HashValidationError)
                        {
                            // Report a data file that fails integrity validation and stop before it is moved.
                            Log.TraceInformation("Output image file failed integrity validation: {0}", tempOutputFile);
                            throw;
                        }
                    }

                    // File.Move throws if Path already exists, so an earlier output at that path
                    // stops the run after all acquisition work is done.
                    File.Move(tempOutputFile, Path);
                }
                Log.TraceInformation("Acquisition done.");
                FireStatusDetailsEvent("Acquisition done.");
            }
            finally
            {
                // Pool performance info.
                Log.TraceDebug(ArrayPool.FormatStats);

                // Make an effort to make .NET release LOH memory after we're done with it.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                // This runs on both success and failure. One-time LOH compaction is requested just
                // before memory is released, so the large column buffers can be compacted.
                MemUtil.ReleaseMemory();
            }
        }

        /// <summary>
        /// Configure the TIFF creator by setting the overview and readying for output to the temporary file.
        /// </summary>
        /// <param name="tempOutputFile">The name of the temporary output file.</param>
        /// <param name="tiffCreator">The TIFF creator.</param>
        private void ConfigureTiffCreator(string tempOutputFile, BufferedTiffCreatorBase<FieldColumn> tiffCreator)
        {
            // Give it the useful extras as well.
            PelbeTorInfo overviewInfo = DataUtilitiesBase.MakeOverviewTiffInfo(BfOverview, ImageID, m_scanner);
            // ConfigureTiffCreator dereferences BfOverview and LabelImage, so both must be
            // non-null and the acquirer not yet disposed.
            tiffCreator.SetOverview(BfOverview.Image, overviewInfo);
            PelbeTorInfo labelInfo = DataUtilitiesBase.MakeLabelTiffInfo(LabelImage, ImageID, m_scanner);
            tiffCreator.SetLabelImage(LabelImage.Image, labelInfo);

            // Open the temporary output file.
            tiffCreator.Prepare(tempOutputFile);
        }
        #endregion
    }
}
