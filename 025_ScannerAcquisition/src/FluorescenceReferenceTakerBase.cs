/*
 * Acquires fluorescence white references for each objective and excitation filter at a row of
 * stage points, adds them to the scanner's fluorescence reference store, and, for objectives
 * accepted by UseForMsi, adds a multispectral reference too. ProcessImpl drives everything: it
 * first measures artifact heights, then runs the acquisitions, saves the store, and, only when a
 * shading site was given, measures shadings and replaces the references with shading-adjusted
 * ones. The lists m_newSimplePairs and m_msiImageInfos are filled by the acquisition phase and
 * read by the shading phase, so shading is computed only for pairs acquired successfully in the
 * same run. Shading maths runs on a background task kept in m_shadingTask, which is always waited
 * for before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Tiff;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Scanner.Acquisition
{
    //Base class for FluorescenceReferenceTaker
    public abstract partial class FluorescenceReferenceTakerBase<ScannerType> : ReferenceTakerBase<ScannerType>
        where ScannerType : IVectorizedSlideScanner
    {
        // the dictionary that holds the artifacts measurements
        Dictionary<StageRegionType, double> m_artifactHeights = new Dictionary<StageRegionType, double>();
        /// <summary>
        /// Multispectral references acquired in the current run; reset by ProcessImpl and searched
        /// by AcquireShadings and AddMsiFBPair by objective and filter IDString.
        /// </summary>
        List<MultispectralEntry> m_msiImageInfos;
        /// <summary>
        /// Simple (spatial) references acquired in the current run; reset by ProcessImpl and
        /// searched by AcquireShadings and AddSimpleFBPair.
        /// </summary>
        List<SimpleEntry> m_newSimplePairs;
        /// <summary>
        /// Shading taker for the objective/filter pair being processed; replaced for every pair and
        /// acquisition type in AcquireShadings.
        /// </summary>
        AfShadingTaker m_taker;
        /// <summary>
        /// Single objective passed to the constructor; when null, ObjectivesToMeasure falls back to
        /// the scanner's FL reference objectives.
        /// </summary>
        Objective m_objective;
        /// <summary>
        /// Holds at most one pending task; ProcessNewFBPair overwrites it, so WaitForStoreFeedback
        /// must run before each new call.
        /// </summary>
        Task m_shadingTask; // Task for computing and storing a shading in background.
        /// <summary>
        /// Nominal stage position for shading; null turns off the whole shading phase (see
        /// NeedsShading).
        /// </summary>
        PointD_3D? m_shadingSiteNominal;
        /// <summary>
        /// Slide whose center the stage moves to before shadings are measured.
        /// </summary>
        int m_shadingSlideIndex;
        /// <summary>
        /// Progress steps reserved for the shading phase, computed in SetTotalProgressSteps; zero
        /// when no shading is needed.
        /// </summary>
        int m_flrSteps;

        /// <summary>
        /// These are the types of artifacts which we need to check. Each subclass has the chance to provide their list.
        /// </summary>
        protected abstract IEnumerable<StageRegionType> ArtifactTypes { get; }

        /// <summary>
        /// Measures the height of the artifact at the current stage position.
        /// Derived classes need to implement since it takes into account the specifics of each case.
        /// </summary>
        /// <returns></returns>
        protected abstract double MeasureArtifactHeight();
        /// <summary>
        /// Decides per objective whether a multispectral reference and a spectral shading are
        /// produced in addition to the simple reference.
        /// </summary>
        protected abstract bool UseForMsi(Objective o);

        /// <summary>
        /// This will be set by some derived classes.
        /// </summary>
        protected FluorescenceReferenceTakerBase(ScannerType scanner, IEnumerable<ExcitedFilterPair> filters, string name, PointD_3D? shadingSiteNominal, int shadingSlideIndex, Objective obj=null)
            : base(scanner, filters, name, FL_REFERENCE_ACQUIRE_ARTICLE)
        {
            // All three values are only stored here; they are read later by ObjectivesToMeasure,
            // NeedsShading and AcquireShadings.
            m_objective = obj;
            m_shadingSiteNominal = shadingSiteNominal;
            m_shadingSlideIndex = shadingSlideIndex;
        }

        /// <summary>
        /// Shading is needed only when a shading site was supplied, independent of objectives or
        /// filters.
        /// </summary>
        private bool NeedsShading() => m_shadingSiteNominal != null;

        /// <summary>
        /// These are the objectives for which we want to do shading correction.
        /// If no objective was given, the FL reference objectives of the scanner are used.
        /// </summary>
        internal virtual IEnumerable<Objective> ObjectivesToMeasure => m_objective == null ? ReferenceUtils.GetFLReferenceObjectives(Scanner) : new List<Objective> { m_objective };

        /// <summary>
        /// Some of the classes overwrite this behavior
        /// </summary>
        protected override EImagingMode ImagingMode => EImagingMode.im_Fluorescence;

        /// <summary>
        /// Main processor.
        /// </summary>
        protected override void ProcessImpl()
        {
            //aggregate every new acquisition result for white references
            FailedReferences.Clear();
            // The finally block below returns the LED to low power whether the run finishes, fails
            // or is cancelled.
            try
            {
                // acquire reference images and add them to the Scanner's white reference store
                var acquisitionPoints = MakeAcquisitionPoints();
                // Must precede the first progress event so the total is known before steps are
                // counted.
                SetTotalProgressSteps(acquisitionPoints, ObjectivesToMeasure);
                FireCurrentProgressEvent(this);
                // Both lists are recreated per run so the shading phase sees only this run's
                // references.
                m_newSimplePairs = new List<SimpleEntry>();
                m_msiImageInfos = new List<MultispectralEntry>();

                // Show acquisition start
                FireNewsEvent("Start Process for Add Missing Acquisition.");
                FireCurrentProgressEvent(this);
                // Runs once before any reference is acquired, so heights are available to every
                // objective and filter.
                AcquireMissingArtifactHeights();
                FireIncrementalProgressEvent(this);

                // Objectives form the outer loop here; AcquireShadings nests the loops the other
                // way round.
                foreach (var obj in ObjectivesToMeasure)
                {
                    foreach (var filter in Filters)
                    {
                        // A failure of one objective/filter pair is recorded in FailedReferences
                        // and the loop moves to the next pair, while cancellation aborts the whole
                        // run.
                        try
                        {
                            // The simple reference is always acquired first; the MSI reference, if
                            // any, follows for the same pair.
                            AcquireWhiteReference(obj, filter, acquisitionPoints);
                            if(UseForMsi(obj))
                                AcquireMsiReference(obj, filter, acquisitionPoints);
                            else // obj is not an objective registered to do MSI. Ensure no MSI for this obj.
                            {
                                // The true flag here, like the true passed to GetExtract in
                                // AddMsiFBPair, selects the multispectral reference, so a stale
                                // MSI reference for a non-MSI objective is removed.
                                var store = Scanner.FluorescenceReferenceStore;
                                if (store.ContainsReferenceFor(obj, filter, true))
                                    store.ClearReference(obj, filter, true);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // try catch unconditionally just to rethrow so below catch can just log/recover
                            throw;
                        }
                        catch (Exception e)
                        {
                            // The same text goes to the log with the exception and, without it,
                            // into FailedReferences for the caller.
                            Log.TraceError(String.Format("Failed to acquire or process reference for objective {0} and filter {1}", obj.Name,filter.ExcitedBand),e);
                            FailedReferences.Add(String.Format("Failed to acquire or process reference for objective {0} and filter {1}", obj.Name, filter.ExcitedBand));
                        }
                    }
                }

                // With a shading site the store is saved twice: once so the raw references persist
                // even if shading fails, and once after the shading-adjusted references are added.
                if (NeedsShading())
                {
                    var message = "FLReferenceTakerBase::ProcessImpl Preparing Shading Info for future saving in background";
                    FireStatusDetailsEvent(message);
                    Log.TraceInformation(message);

                    // Persists the freshly acquired, not yet shading-adjusted references before
                    // the longer shading phase begins.
                    Scanner.FluorescenceReferenceStore.Save();

                    // Returns only after the last background shading task has been waited for, so
                    // the next Save sees every shading-adjusted reference.
                    AcquireShadings();

                    message = "FLReferenceTakerBase::ProcessImpl Prepared and ... saving done in background.";
                    FireStatusDetailsEvent(message);
                    Log.TraceInformation(message);

                    Scanner.FluorescenceReferenceStore.Save();
                }
                else
                {
                    var message = "FLReferenceTakerBase::ProcessImpl Prepared and ... saving done in background.";
                    FireStatusDetailsEvent(message);
                    Log.TraceInformation(message);

                    Scanner.FluorescenceReferenceStore.Save();
                    // Without a shading phase the stage is parked at the center of slide 0 after
                    // saving.
                    StageRegionUtilities.MoveToSlideCenter(Scanner, 0, EImagingMode.im_Fluorescence, false);
                }
            }
            finally
            {
                // Runs even on exceptions or cancellation, leaving the LED at low power after
                // every run.
                Scanner.SelectFLLedPower(FLPowerSelection.Low); // optimize for lifetime
            }
        }

        /// <summary>
        /// Chooses LED power from the objective magnification: low for a nominal 4x objective, high
        /// for every other one.
        /// </summary>
        private void SelectLedPower(Objective obj)
        {
            if (obj.IntNominalMag() == 4)
                Scanner.SelectFLLedPower(FLPowerSelection.Low); // optimize for lifetime
            else
                Scanner.SelectFLLedPower(FLPowerSelection.High);
        }

        /// <summary>
        /// Computes a value for the <c>m_totalProgressSteps</c> estimate parallel
        /// to the steps in <see cref="ProcessImpl"/>. Resets <c>m_progressNow</c>.
        /// <para/>
        /// Used to tabulate how many steps will be computed for the progress bar. For now,
        /// does not depend on the content of the acquisition parameters.
        /// </summary>
        /// <param name="acquisitionPoints">to stage locations around the slide</param>
        /// <param name="objectivesForWhiteRefs">objectives not NDFL, also not necessarily the entire set in the OBJECTIVE_PORTS list</param>
        private void SetTotalProgressSteps(List<PointD> acquisitionPoints, IEnumerable<Objective> objectivesForWhiteRefs)
        {
            // Progress restarts from zero each run; the total is the sum of acquisition and
            // shading steps.
            m_progressNow = 0;
            const int loadObjsFixed = 1;
            // Objective count for simple references; countMsiObjs counts those objectives that
            // UseForMsi also accepts.
            int countSDObjs = ObjectivesToMeasure.Count();
            int countMsiObjs = ObjectivesToMeasure.Count(UseForMsi);

            // Just write this out as the summary of implied steps.
            int acquisitionSteps = loadObjsFixed
                                   + acquisitionPoints.Count * Filters.Count * (countSDObjs + countMsiObjs); // call FireIncrementalProgressEvent
            // Two progress events per shading in AcquireShadings. Example: 5 points, 3 filters, 2
            // objectives of which 1 MSI gives 1 + 5*3*(2+1) = 46 acquisition steps, 3*(2+1)*2 = 18
            // shading steps, 64 in total.
            m_flrSteps = NeedsShading() ? (Filters.Count * (countSDObjs + countMsiObjs) * 2) : 0;
            m_totalProgressSteps = acquisitionSteps + m_flrSteps;
        }

        // We need to measure sufficient heights on the slide for each type of artifact.
        private void AcquireMissingArtifactHeights()
        {
            // Every type is measured on each run and its previous entry in m_artifactHeights is
            // overwritten; an empty ArtifactTypes leaves the dictionary unchanged.
            foreach (var type in ArtifactTypes)
            {
                // Checked before each stage move so cancellation stops the loop between artifact
                // types.
                CancelIfRequested();
                //move to the artifact center
                StageRegionUtilities.MoveToRegionCenter(Scanner, type);
                // Measured after the move, so the derived class reads the height at the region
                // center.
                m_artifactHeights[type] = MeasureArtifactHeight();
            }
        }

        /// <summary>
        /// Acquire a fl reference for the given filter. It adds the new pair in the m_newSimplePairs list
        /// </summary>
        private void AcquireWhiteReference(Objective o, ExcitedFilterPair filter, List<PointD> acquisitionPoints)
        {
            // The simple reference uses the open emission position; the MSI reference uses IDLE
            // instead.
            var emFilter = TunableFilterPosition.OPEN;
            ProcessingIndicators(o, filter, emFilter);
            CancelIfRequested();

            // The pair holds the image metadata (First) and the reference pixels (Second).
            Pair<FilteredImageInfo<ExcitedFilterPair>, ushort[,]> whitePair = AcquireFlWhiteReference(o, filter, acquisitionPoints);
            Log.TraceInformation("FL Reference Acq Done.  Save");
            FireStatusDetailsEvent("Saving FL White Reference Image for Tiling...");

            var info = whitePair.First;
            var img = whitePair.Second;
            // Recording the entry lets AcquireShadings compute a shading only for pairs whose
            // white reference succeeded.
            m_newSimplePairs.Add(new SimpleEntry(info));
            // Added immediately, so this unshaded reference is what LogReferenceLevels and later
            // GetExtract calls read.
            Scanner.FluorescenceReferenceStore.AddSimpleReference(img, info);
            // Logs the reference just stored together with its central level per exposure time.
            LogReferenceLevels(o, info.ImagingFilter, emFilter, info.CameraSettings);
            CancelIfRequested();
        }

        /// <summary>
        /// Scanner default Msi LUT count is half of the excitationLUT count.
        /// </summary>
        private ExcitedFilterPair GetMsiFilter(FilterPair filter)
        {
            // Integer division rounds down, so a filter with 7 excitation bands yields index 3 and
            // one with 1 band yields index 0.
            int dd = filter.ExcitationBandCount() / 2;
            return new ExcitedFilterPair(filter, dd);
        }

        /// <summary>
        /// Takes the ROI size and shading offset from the first entry only, so every plane is
        /// expected to have that size, and an empty list throws at list[0].
        /// </summary>
        internal ushort[,] MedianFilterPlanes(List<Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>> list)
        {
            // We support median filter on FLR acquisition data.
            var info = list[0].Second;
            ushort[,,] cubeB = null;
            // Stacks the planes into one cube so a per-pixel median can be taken across
            // acquisitions.
            General.CubeFromPlanes(ref cubeB, list.Select(m => m.First).ToArray(), info.CameraSettings.ROI.Size);
            ushort[,] medianImg = null;
            NonlinearFilters.MedianOfLayers(ref medianImg, cubeB);
            // Smooths the median image with a rank-order filter of radius 1 at the 0.5 rank,
            // writing over the input in place.
            NonlinearFilters.DiscRankOrder(ref medianImg, medianImg, 1, 0.5f);
            var offset = info.OffsetForShading();
            // Subtracts the shading offset with results held between 0 and 65535, so pixels below
            // the offset stay at zero rather than wrapping.
            Transform.Subtract(ref medianImg, medianImg, (ushort)offset, 0, 65535);// reduce black level respectively.
            return medianImg;
        }

        /// <summary>
        /// Acquire a multispectral reference for the given excitation filter.
        /// </summary>
        private void AcquireMsiReference(Objective o, ExcitedFilterPair simpleFilter, List<PointD> acquisitionPoints)
        {
            // MSI references are taken with the emission filter at IDLE, unlike the OPEN position
            // of the simple reference.
            var emFilter = TunableFilterPosition.IDLE;
            ProcessingIndicators(o, simpleFilter, emFilter);
            CancelIfRequested();
            // The same partner flag feeds both the default MSI index and the spectral segment
            // rules so they agree.
            bool considerPartner = true;
            var msiIndex = simpleFilter.DefaultMsiIndex(considerPartner);
            var rules = new SpectralSegmentRules(simpleFilter, msiIndex, considerPartner);// default is simple partner mode.

            // Calls the overload taking spectral rules; the resulting cube's info is recorded so
            // AcquireShadings can find it later.
            ICube newCube = AcquireMsiReference(o, rules, acquisitionPoints);
            m_msiImageInfos.Add(new MultispectralEntry(newCube.Info));
            Scanner.FluorescenceReferenceStore.AddMultispectralReference(newCube);
            // The excitation filter logged is taken from the cube's first spectral segment, the
            // same one MultispectralEntry reports.
            LogReferenceLevels(o, newCube.Info.SpectralSegments.First().ExcitedFilterPair, emFilter, newCube.Info.CameraSettings);
            CancelIfRequested();
        }

        /// <summary>
        /// Store and report high granularity step and event of the acquisition process.
        /// </summary>
        /// <param name="o">Objective</param>
        /// <param name="filter">Excitation Filter</param>
        /// <param name="emFilter">Emission Filter</param>
        private void ProcessingIndicators(Objective o, ExcitedFilterPair filter, TunableFilterPosition emFilter)
        {
            // Short user-facing news text; the trace log below uses the objective's full name.
            string newsMessage = string.Format("Acquiring {0} WF | {1} nm",
                                           FLObjectiveNameUtils.GetFLReferencesAcqProgressRes(o),
                                           filter.ExcitedBand);

            FireNewsEvent(newsMessage);
            FireCurrentProgressEvent(this);
            Log.TraceInformation(string.Format("Acquiring White/FLR reference; Objective = {0}, Band = {1}",
                    o.Name, filter.ExcitedBand));
        }

        /// <summary>
        /// Acquires the shading of every filter and objective at the shading site and adds
        /// shading adjusted references in background.
        /// </summary>
        private void AcquireShadings()
        {
            // Identify the pair whose background task is pending, so a failure surfacing at the
            // next wait is attributed to it; both stay null until a first shading is handed off.
            Objective lastObjective = null;
            ExcitedFilterPair lastFilter = null;
            try
            {
                // Moves once to the shading slide's center before looping; each AfShadingTaker
                // then handles positioning at the shading site.
                StageRegionUtilities.MoveToSlideCenter(Scanner, m_shadingSlideIndex, EImagingMode.im_Fluorescence, false);
                foreach (var filter in Filters)
                {
                    // Filters are the outer loop here, the reverse of ProcessImpl.
                    foreach (var obj in ObjectivesToMeasure)
                    {
                        ShadingMessage(obj, filter, AcquisitionType.SpatialFlatField);
                        // A new taker per pair and acquisition type; it is subscribed to status
                        // events only while processing.
                        m_taker = new AfShadingTaker(Scanner, m_shadingSiteNominal.Value, Scanner.StageInfo.SelectedSlideIndex.Value, filter, obj, AcquisitionType.SpatialFlatField);
                        CancelIfRequested();
                        FLShadingCalculator.ShadingInfo simpleShading = null;
                        try
                        {
                            m_taker.StatusDetailsEvent += OnShadingStatusDetails;
                            // Skips measurement when the white reference for this pair failed
                            // earlier; simpleShading stays null and no background task is started.
                            if (m_newSimplePairs.Any(m => m.ReferenceExcitedFilterPair.IDString == filter.IDString && m.ReferenceObjective.IDString == obj.IDString))
                            {
                                m_taker.Process(m_cancelToken);
                                simpleShading = m_taker.ShadingInfo;
                            }
                        }
                        catch (Exception e)
                        {
                            // A measurement failure is logged and recorded, and the loop continues
                            // with the next pair.
                            Log.TraceError(e.Message, e);
                            LogReset(obj, filter, e);
                        }
                        finally
                        {
                            // Always unsubscribed so a taker kept in m_taker cannot forward later
                            // status messages.
                            m_taker.StatusDetailsEvent -= OnShadingStatusDetails;
                        }
                        CancelIfRequested();
                        FireIncrementalProgressEvent(this);
                        // The measurement above overlapped the previous background task; this wait
                        // ensures the prior task finishes before m_shadingTask is overwritten.
                        WaitForStoreFeedback(lastObjective, lastFilter);
                        CancelIfRequested();
                        // Second of the two progress steps per shading counted by
                        // SetTotalProgressSteps.
                        FireIncrementalProgressEvent(this);
                        // Only a successful measurement updates lastObjective and lastFilter and
                        // starts a background task.
                        if (simpleShading != null)
                        {
                            lastObjective = obj;
                            lastFilter = filter;
                            ProcessNewFBPair(simpleShading, filter, obj, AcquisitionType.SpatialFlatField);
                        }
                        CancelIfRequested();

                        // MSI shading follows the spatial one for the same pair, only for
                        // objectives accepted by UseForMsi.
                        if (UseForMsi(obj))
                        {
                            ShadingMessage(obj, filter, AcquisitionType.SpectralFlatField);
                            CancelIfRequested();
                            FLShadingCalculator.ShadingInfo msiShading = null;
                            m_taker = new AfShadingTaker(Scanner, m_shadingSiteNominal.Value, Scanner.StageInfo.SelectedSlideIndex.Value, filter, obj, AcquisitionType.SpectralFlatField);
                            try
                            {
                                m_taker.StatusDetailsEvent += OnShadingStatusDetails;
                                // Runs only if an MSI reference for this pair was acquired in this
                                // run.
                                if (m_msiImageInfos.Any(m => m.ReferenceExcitedFilterPair.IDString == filter.IDString && m.ReferenceObjective.IDString == obj.IDString))
                                {
                                    m_taker.Process(m_cancelToken);
                                    msiShading = m_taker.ShadingInfo;
                                }
                            }
                            catch (Exception e)
                            {
                                // Failures are recorded through LogReset without a separate trace
                                // of the message, unlike the spatial branch.
                                LogReset(obj, filter, e);
                            }
                            finally
                            {
                                m_taker.StatusDetailsEvent -= OnShadingStatusDetails;
                            }
                            CancelIfRequested();
                            FireIncrementalProgressEvent(this);
                            // Waits for the spatial task of this same pair, or the previous one,
                            // before a new task may start.
                            WaitForStoreFeedback(lastObjective, lastFilter);
                            CancelIfRequested();
                            FireIncrementalProgressEvent(this);
                            FireStatusDetailsEvent("Preparing multi-spectral shading correction...");
                            if (msiShading != null)
                            {
                                lastObjective = obj;
                                lastFilter = filter;
                                ProcessNewFBPair(msiShading, filter, obj, AcquisitionType.SpectralFlatField);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on success, failure or cancellation so no background task is still writing
                // into the store when the method returns.
                WaitForStoreFeedback(lastObjective, lastFilter);
            }
        }

        /// <summary>
        /// Compute the shading in background and add the shading adjusted reference and the uniformity assessment image.
        /// </summary>
        private void ProcessNewFBPair(FLShadingCalculator.ShadingInfo shadingInfo, ExcitedFilterPair lutFilter, Objective o, AcquisitionType acquisitionType)
        {
            // Starts the work and returns at once; exceptions inside the task surface only in
            // WaitForStoreFeedback.
            m_shadingTask = Task.Run(() =>
            {
                // keep an unbinned copy for the uniformity assessment
                var si = shadingInfo.DeepCopy();
                // Binning by 2 before calculating the shading, then resampling by 2 below, yields
                // a shading at the original resolution.
                shadingInfo.ApplyBinning(2);
                var shading = FLShadingCalculator.CalculateShading(shadingInfo, 1.5f, 2f);
                Extent.ReSample(ref shading, shading, 2, RESAMPLETYPES.BILINEAR_AVERAGE);// same as interpolation btw.

                // Spatial shadings replace the simple reference; spectral ones replace the
                // multispectral reference.
                if (acquisitionType == AcquisitionType.SpatialFlatField)
                    AddSimpleFBPair(shading, lutFilter, o);
                else
                    AddMsiFBPair(shading, lutFilter, o);
                // Written after the reference is replaced, using the unbinned copy and the final
                // shading.
                SaveAssessmentImage(si, shading, lutFilter, o, acquisitionType);
            });
        }

        /// <summary>
        /// Throws InvalidOperationException via FindEntry if the pair is not in m_newSimplePairs;
        /// inside the background task this reaches WaitForStoreFeedback.
        /// </summary>
        private void AddSimpleFBPair(float[,] shading, ExcitedFilterPair lutFilter, Objective o)
        {
            // Get prepared reference white/dark and add shading.
            FilteredImageInfo<ExcitedFilterPair> newInfo = FindEntry(m_newSimplePairs, o, lutFilter).Entry();
            // Reads the central signal level of the current reference before it is replaced, and
            // passes that level with the new shading-based image.
            FluorescenceReferenceExtract item = Scanner.FluorescenceReferenceStore.GetExtract(o, lutFilter, newInfo.CameraSettings, Rectangle.Empty, 1, false);
            var shadingAdjusted = ComputeShadingAdjustedSimpleData(shading, newInfo);
            Scanner.FluorescenceReferenceStore.AddSimpleReference(shadingAdjusted, newInfo, item.CentralSignalLevel);
        }

        /// <summary>
        /// Same as AddSimpleFBPair but looks up m_msiImageInfos and requests the multispectral
        /// extract.
        /// </summary>
        private void AddMsiFBPair(float[,] shading, ExcitedFilterPair lutFilter, Objective o)
        {
            // Get prepared reference white/dark and add shading.
            ICubeInfo newInfo = FindEntry(m_msiImageInfos, o, lutFilter).Entry();
            FluorescenceReferenceExtract item = Scanner.FluorescenceReferenceStore.GetExtract(o, lutFilter, newInfo.CameraSettings, Rectangle.Empty, 1, true);
            var shadingAdjusted = ComputeShadingAdjustedSimpleData(shading, newInfo);

            // reference is a cube with just one slice.
            ushort[,,] referenceCube = new ushort[shadingAdjusted.Height(), shadingAdjusted.Width(), 1];
            // Packs the adjusted image as plane 0 of a cube with a single slice, the shape
            // AddMultispectralReference receives here.
            General.InsertPlane(ref referenceCube, shadingAdjusted, 0);
            Scanner.FluorescenceReferenceStore.AddMultispectralReference(new Cube(referenceCube, newInfo), item.CentralSignalLevel);
        }

        /// <summary>
        /// Converts the shading to a 16-bit gradient, measures its non-uniformity against the
        /// unbinned shading data, and writes the result as an image.
        /// </summary>
        private void SaveAssessmentImage(FLShadingCalculator.ShadingInfo shadingInfo, float[,] shading, ExcitedFilterPair excFilter, Objective o,
            AcquisitionType acquisitionType)
        {
            float[,] scaledShading = null;
            // Scales by the calculator's suggested full scale with an upper limit of 6422, the
            // same limit ComputeShadingAdjustedSimpleData uses.
            Transform.Scale(ref scaledShading, shading, FLShadingCalculator.SuggestedShadingFullScale, 1, 0, 6422, false);
            ushort[,] gradient = null;
            General.ToUInt16(ref gradient, scaledShading);
            var su = FLShadingValidator.NonUniformity(shadingInfo, gradient, FLShadingCalculator.SuggestedShadingFullScale, 8, 8, true, 3);

            // The path depends on filter, objective and acquisition type, so each pair and type
            // gets its own file.
            var uniformityImagePath = ReferenceUtils.AssessmentImagePath(excFilter, o, acquisitionType);
            // Creates the folder if absent; CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(uniformityImagePath));
            Support.Write<ushort>(su, uniformityImagePath, null, null);
        }

        /// <summary>
        /// Turns the float shading into a 16-bit image used as the new reference.
        /// </summary>
        private ushort[,] ComputeShadingAdjustedSimpleData(float[,] shading, IImageInfo info)
        {
            // Budget for gradient, amplified at amplify x.
            const ushort amplify = 3211;
            // 3211 * 2 = 6422, the upper limit passed to the scaling and offset steps below.
            const ushort biggestPossibleGrandient = amplify * 2;

            float[,] gradientHiRes = null;
            // Scales the shading by amplify with 0 and 6422 passed as limits.
            Transform.Scale(ref gradientHiRes, shading, amplify, 1, 0, biggestPossibleGrandient, false);
            ushort[,] adjustedWhite = null;
            General.ToUInt16(ref adjustedWhite, gradientHiRes);
            // The offset is added back only when the native pixel unit is the enum's default
            // value.
            if (info.NativePixelUnits == default(EPixelUnitType))
            {
                ushort bkg = (ushort)info.OffsetForShading();
                // Adds the offset under the same 6422 upper limit as the scaling.
                Transform.Add(ref adjustedWhite, adjustedWhite, bkg, 0, biggestPossibleGrandient);
            }

            return adjustedWhite;
        }

        /// <summary>
        /// Matches objective and filter by IDString; the first matching entry wins when duplicates
        /// exist.
        /// </summary>
        private T FindEntry<T>(List<T> entries, Objective o, ExcitedFilterPair filter) where T : IReferenceEntry
        {
            T entry = entries.FirstOrDefault(m => m.ReferenceObjective.IDString == o.IDString && m.ReferenceExcitedFilterPair.IDString == filter.IDString);
            // A missing entry throws instead of returning default, so callers never get null.
            if (entry == null)
                throw new InvalidOperationException(string.Format("No reference found for band {0} and objective {1}", filter.ExcitedBand, o.DisplayName));
            return entry;
        }

        /// <summary>
        /// Wait until the background shading task has finished.
        /// </summary>
        private void WaitForStoreFeedback(Objective o, ExcitedFilterPair filter)
        {
            // The field is taken and cleared first, so a second call with no new task returns
            // without waiting.
            try
            {
                var task = m_shadingTask;
                m_shadingTask = null;
                // Polls every 100 ms until the task completes.
                while (task != null && !task.IsCompleted)
                    task.Wait(100);
                // The final Wait rethrows a faulted task's failure as an AggregateException, which
                // is caught below.
                task?.Wait();
            }
            catch (AggregateException ae)
            {
                // Unwraps the AggregateException so LogReset receives the exception thrown inside
                // the task.
                LogReset(o, filter, ae.InnerException);
            }
            catch (Exception e)
            {
                LogReset(o, filter, e);
            }
        }

        /// <summary>
        /// Helper for error reporting and status reset.
        /// </summary>
        /// <param name="o">Objective that caused the failure.</param>
        /// <param name="filter">Excitation Filter that caused the failure.</param>
        /// <param name="e">Exception that determines the kind of error.</param>
        private void LogReset(Objective o, ExcitedFilterPair filter, Exception e)
        {
            // report failures
            if (o != null && filter != null)
            {
                // Logs and records only when both objective and filter are known; failures with a
                // null pair are dropped silently.
                Log.TraceError("FLReferenceTakerBase FeedbackThread Finished. Proceeding.", new object[]
                    {o.Name, filter.ExcitedBand, e});
                FailedReferences.Add(string.Format("Error storing shading correction information for objective {0} and filter {1}", o.Name, filter.ExcitedBand));
            }
        }

        /// <summary>
        /// Scales the shading by the central patch intensity of the white image with an upper limit
        /// of 4095 and converts the result to 16 bit.
        /// </summary>
        private void AdjustWhite(ushort[,] white, float[,] shading)
        {
            ushort centralPatchIntensity = ReferenceUtils.CentralPatchIntensity(white);
            float[,] adjfWhite = null;
            Transform.Scale(ref adjfWhite, shading, centralPatchIntensity, 1, 0, 4095, false);
            General.ToUInt16(ref white, adjfWhite);
        }

        private void ShadingMessage(Objective obj, ExcitedFilterPair excitationFilter, AcquisitionType acquisitionType)
        {
            // Every acquisition type other than SpatialFlatField is labeled MSI.
            string sAcqType = acquisitionType == AcquisitionType.SpatialFlatField ? "SPI" : "MSI";
            string description = string.Format("Preparing {0} shading: {1} | {2}", sAcqType, FLObjectiveNameUtils.GetFLReferencesAcqProgressRes(obj), excitationFilter.ExcitedBand);
            FireNewsEvent(description);
            FireCurrentProgressEvent(this);
            Log.TraceInformation(string.Format("Preparing {0} shading; Objective = {1}, Band = {2}", sAcqType, obj.Name, excitationFilter.ExcitedBand));
        }

        /// <summary>
        /// Forwards a taker's status text to listeners and re-reports progress; attached only while
        /// a taker processes.
        /// </summary>
        private void OnShadingStatusDetails(string message)
        {
            FireStatusDetailsEvent(message);
            FireCurrentProgressEvent(this);
        }

        /// <summary>
        /// Builds an extract for the stored reference to log its exposure, central level and level
        /// per millisecond.
        /// </summary>
        private void LogReferenceLevels(Objective o, ExcitedFilterPair filter, TunableFilterPosition emFilter, CameraSettings newCameraSettings)
        {
            Log.TraceInformation("Saved White Reference; Objective = {0}, Excitation Band = {1}, Emission = {2}",
                new object[] { o.Name, filter.ExcitedBand, emFilter.ToPresentationString() });

            var extract = AcqUtilities.MakeFluorescenceReferenceExtract(Scanner, o.Name, filter, emFilter, newCameraSettings, 1);
            Log.TraceInformation("Central/Aggregate White Levels: Exposure = {0:0.##} ms, Level = {1:0.##}, Level/ms = {2:0.##}",
                extract.ExposureMs, extract.CentralSignalLevel, extract.CentralSignalLevel / extract.ExposureMs);
        }

        /// <summary>
        /// Reduces each MSI cube to its brightest channel, stacks those planes, takes their
        /// per-pixel median, smooths it and subtracts the offset, returning a cube with one slice.
        /// </summary>
        private ICube MergeMSIList(IEnumerable<ICube> cubeList)
        {
            // Dimensions, element type and offset all come from the first cube; an empty list
            // throws here.
            var first = cubeList.First();
            var info = first.Info;
            int nlayers = 0;
            int height = (int)info.Height;
            int width = (int)info.Width;
            // Only UInt16 data is supported; any other element type throws
            // ArgumentOutOfRangeException.
            if (Type.GetTypeCode(info.ElementType) == TypeCode.UInt16)
            {
                ushort[,] dataAux = null;
                // One layer per input cube; for example 5 cubes give a height x width x 5 array.
                ushort[,,] dataIn = new ushort[height, width, cubeList.Count()];// add one layer per msi acquisition
                foreach (var cube in cubeList)
                {
                    var detected = cube.Data as ushort[,,];
                    float[] meanValues = null;
                    // An all-255 mask makes the mean cover every pixel of each layer; the means
                    // are logged only at debug level.
                    byte[,] mask = new byte[detected.Height(), detected.Width()];
                    General.SetAll(ref mask, 255);
                    Inspect.MeanByLayerForRegion(ref meanValues, detected, mask, Point.Empty);
                    if (Log.IsDebug)
                    {
                        Log.TraceDebug("Mean Values in this MSI acquisition");
                        for (int ix = 0; ix < meanValues.Length; ix++)
                        {
                            Log.TraceDebug("{0}nm has average of {1}", info.SpectralSegments.Wavelengths().ElementAt(ix), meanValues[ix]);
                        }
                    }
                    Inspect.BrightestChannel(ref dataAux, detected);
                    // nlayers advances once per cube, filling layers 0 to count - 1 in order.
                    General.InsertPlane(ref dataIn, dataAux, nlayers++);
                }
                // We should always work with median data for white references.
                NonlinearFilters.MedianOfLayers(ref dataAux, dataIn);
                NonlinearFilters.DiscRankOrder(ref dataAux, dataAux, 1, 0.5f);// 3x3 neighbour to smooth outliers and noise
                // reduce background levels
                {
                    // Subtraction is bounded at 0 and 65535 so pixels below the offset become
                    // zero.
                    ushort offset = (ushort)info.OffsetForShading();
                    Transform.Subtract(ref dataAux, dataAux, offset, 0, 65535);
                    // Clears the stack so InsertPlane can build a new cube holding only the result
                    // plane.
                    dataIn = null;
                    General.InsertPlane(ref dataIn, dataAux, 0);// transform the img to a cube with just one slice.
                    return new Cube(dataIn, info);
                }
            }
            else
                throw new ArgumentOutOfRangeException("Type not supported FL_B_MSI: ", string.Format("New cube does normalization it only supports UInt16, not {0}.", Type.GetTypeCode(info.ElementType)));
        }

        /// <summary>
        /// Stage positions at which the reference images are acquired.
        /// </summary>
        protected virtual List<PointD> MakeAcquisitionPoints() => new List<PointD> {
            new PointD(6500, 6000), new PointD(9000, 6000), new PointD(11500, 6000), new PointD(14000, 6000), new PointD(17500, 6000)
            };

        /// <summary>
        /// Common view of both entry kinds, letting FindEntry and the Any checks in AcquireShadings
        /// search either list the same way.
        /// </summary>
        private interface IReferenceEntry
        {
            Objective ReferenceObjective { get; }
            ExcitedFilterPair ReferenceExcitedFilterPair { get; }
        }

        /// <summary>
        /// Wraps an image info and its acquisition type; the objective comes from the info's
        /// instrument configuration and the filter from the subclass.
        /// </summary>
        private abstract class ReferenceEntryBase<TInfo> : IReferenceEntry where TInfo : IImageInfo
        {
            private TInfo m_entry;
            private AcquisitionType m_acquisitionType;

            public abstract ExcitedFilterPair ReferenceExcitedFilterPair { get; }

            protected ReferenceEntryBase(TInfo entry, AcquisitionType acquisitionType)
            {
                SetAcquisitionType(acquisitionType);
                SetEntry(entry);
            }

            /// <summary>
            /// Returns the stored info object itself, not a copy.
            /// </summary>
            public TInfo Entry() => m_entry;

            private void SetEntry(TInfo entry)
            {
                m_entry = entry;
            }

            public AcquisitionType GetAcquisitionType() => m_acquisitionType;

            private void SetAcquisitionType(AcquisitionType acquisitionType)
            {
                m_acquisitionType = acquisitionType;
            }

            /// <summary>
            /// Read on every call from the wrapped info rather than cached.
            /// </summary>
            public Objective ReferenceObjective => Entry().InstrumentConfiguration.Objective;

            public CameraSettings GetCameraSettings() => Entry().CameraSettings;
        }

        private sealed partial class SimpleEntry : ReferenceEntryBase<FilteredImageInfo<ExcitedFilterPair>>
        {
            /// <summary>
            /// Simple references report the imaging filter of the acquired image.
            /// </summary>
            public override ExcitedFilterPair ReferenceExcitedFilterPair => Entry().ImagingFilter;
        }

        private sealed partial class MultispectralEntry : ReferenceEntryBase<ICubeInfo>
        {
            /// <summary>
            /// MSI references report the filter of the first spectral segment; a cube info without
            /// segments throws here.
            /// </summary>
            public override ExcitedFilterPair ReferenceExcitedFilterPair => Entry().SpectralSegments.First().ExcitedFilterPair;
        }
    }
}
