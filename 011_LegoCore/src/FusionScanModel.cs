using Acapella;
using FenteRia;
using Lego.Acquisition;
using Mango.Data;
using Newtonsoft.Json;
using Dralaren.Acquisition;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lego.Core
{
    public class FusionScanModel
    {
        #region CLASS FIELDS

        private ILegoSlideScanner m_scanner;
        private AcapellaEngine m_engine;
        internal List<SingleSlideModel> m_slideViewModelsList = new List<SingleSlideModel>();
        private List<Scanner.Data.TaskItem> m_taskItemList;
        private CarrierValidator m_carrierValidator;

        private readonly ArrayPool<byte> m_arrayPool;

        /// <summary>
        /// Request to perform the scan slides safety check
        /// </summary>
        private Action<ILegoSlideScanner, List<Scanner.Data.Protocol>, SafetyCheckArgs> RequestScanSlidesSafetyCheck;

        /// <summary>
        /// Status details message event, such as when Auto color centering fails
        /// </summary>
        private Action<string> StatusDetailsChanged;

        /// <summary>
        /// Update status when slides validation is complete
        /// </summary>
        private Action ValidationChanged;

        /// <summary>
        /// Event raised when SlideScanner finished scanning above slides
        /// </summary>
        private Action<string> ScanFinished;

        #endregion CLASS FIELDS

        #region CLASS EVENTS

        /// <summary>
        /// Event when request to perform scan slides safety check.
        /// </summary>
        public event Action<ILegoSlideScanner, List<Scanner.Data.Protocol>, SafetyCheckArgs> RequestScanSlidesSafetyCheckEvent
        {
            add => RequestScanSlidesSafetyCheck += value;
            remove => RequestScanSlidesSafetyCheck -= value;
        }

        /// <summary>
        /// Event when an new Status details message arrives.
        /// </summary>
        public event Action<string> StatusDetailsChangedEvent
        {
            add => StatusDetailsChanged += value;
            remove => StatusDetailsChanged -= value;
        }

        /// <summary>
        /// Event when slides validation is changed
        /// </summary>
        public event Action ValidationChangedEvent
        {
            add => ValidationChanged += value;
            remove => ValidationChanged -= value;
        }

        /// <summary>
        /// Event when scanning is complete
        /// </summary>
        public event Action<string> ScanFinishedEvent
        {
            add => ScanFinished += value;
            remove => ScanFinished -= value;
        }

        #endregion CLASS EVENTS

        #region PROPERTIES

        /// <summary>
        /// Valid only when the carrier as a whole and every individual slide pass their checks.
        /// </summary>
        public bool IsValid => m_carrierValidator.IsValid && m_slideViewModelsList.All(e => e.IsValid);

        /// <summary>
        /// Returns first slide's error message and remaining slide are ignored.
        /// </summary>
        public string ErrorMessage => m_slideViewModelsList.Where(e => !string.IsNullOrEmpty(e.ErrorMsg))
                                                           .Select(e => e.ErrorMsg)
                                                           .DefaultIfEmpty(string.Empty)
                                                           .First();

        public string CarrierErrorMessage => m_carrierValidator.ErrorMessage;

        #endregion PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Scan ViewModel construction
        /// </summary>
        /// <param name="scanner">Scanner Hardware</param>
        /// <param name="engine">Acapella Engine</param>
        /// <param name="arrayPool">Array Pool</param>
        public FusionScanModel(ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> arrayPool)
        {
            m_scanner = scanner;
            m_engine = engine;
            m_arrayPool = arrayPool;

            // Create a list of SingleSlideModels for the window
            var slotList = new List<SingleSlideModel>
            {
                new SingleSlideModel(Scanner.Data.ConfigHelperBase.ArchiveRoot),
                new SingleSlideModel(Scanner.Data.ConfigHelperBase.ArchiveRoot),
                new SingleSlideModel(Scanner.Data.ConfigHelperBase.ArchiveRoot),
                new SingleSlideModel(Scanner.Data.ConfigHelperBase.ArchiveRoot)
            };

            SetModelList(slotList);
        }

        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        /// <summary>
        ///     Creates the list of taskitems that represents the scans to be done
        /// </summary>
        public void BuildScan()
        {
            m_taskItemList = new List<Scanner.Data.TaskItem>();

            // The task list always has exactly four entries, one per slot, even when slots are
            // undefined. That keeps the list index equal to the slot index used in SlideLocation
            // and in the result summary. It also assumes SetModelList was given at least four
            // models.
            for (var index = 0; index < 4; index++)
            {
                var slideModel = m_slideViewModelsList[index];

                m_taskItemList.Add(CreateTaskItemForSlide(slideModel, index));
            }
        }

        /// <summary>
        /// Perform Scan Safety checks (i.e. Slide Collision)
        /// </summary>
        /// <returns>safety check result, such as collision.</returns>
        public SafetyCheckArgs RunSafetyCheck()
        {
            var safetyCheckArgs = new SafetyCheckArgs();
            var protocols = GetProtocols();

            // With no subscriber, the default SafetyCheckArgs is returned unchanged, so the result
            // reflects only what a handler fills in.
            RequestScanSlidesSafetyCheck?.Invoke(m_scanner, protocols, safetyCheckArgs);

            return safetyCheckArgs;
        }

        /// <summary>
        ///     Starts the scan of all defined slides
        /// </summary>
        public void RunScan(CancellationToken cancelToken)
        {
            SlideScanAcquirer? slideScanAcquirer = null;
            // Slots left with TaskType.Undefined are skipped entirely. BuildScan must run first,
            // or m_taskItemList is still null here.
            foreach (var currentTaskItem in m_taskItemList.Where((e) => e.Task != Scanner.Data.TaskType.Undefined))
            {
                try
                {
                    // check if user canceled processing
                    if (cancelToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    // Create a new acquirer for each processed task, so that all unmanaged
                    // memory allocated by the previous acquirer is released before the next one starts.
                    slideScanAcquirer = new SlideScanAcquirer(m_scanner, m_engine, m_arrayPool);
                    // Each acquirer gets a new handler. Because the acquirer is created again for
                    // every task, handlers are never added twice to the same instance.
                    slideScanAcquirer.StatusDetailsEvent += (e) => HandleStatusDetailsChanged(e);

                    var infoMessage = $"Starting acquisition of slide {currentTaskItem.SlideId} with protocol {currentTaskItem.ProtocolName}";

                    Log.TraceDebug(infoMessage);

                    MemoryUseLogger.LogMemoryUse();

                    (slideScanAcquirer as LegoScanAcquirerBase)!.SetupForProcessing(currentTaskItem);

                    // Runs the whole acquisition for this task on the calling thread; the token is
                    // passed down so a cancel can stop it mid-slide, not only between slides.
                    slideScanAcquirer.Process(cancelToken, 100);

                    // The stage is parked after every slide, whether it succeeded or failed, so
                    // the next slide, or the user, always finds the instrument at the load point.
                    RestoreInstrumentState();

                    Log.TraceDebug($"Finished acquisition of slide {currentTaskItem.SlideId} with protocol {currentTaskItem.ProtocolName}");
                }
                catch (OperationCanceledException ex)
                {
                    string message = $"Slide scanning canceled on slide: {currentTaskItem.SlideId}!";
                    Log.TraceInformation(message);
                    Log.TraceDebug("Slide scan cancelled Debug Stack", ex);
                    RestoreInstrumentState();
                    // Rethrowing here ends the loop, so the remaining slides are not scanned and
                    // ScanFinished is not raised; callers must treat cancellation as the end of
                    // the whole run.
                    throw new OperationCanceledException(message); // Cancel all scans if user requested to cancel
                }
                catch (Exception ex)
                {
                    HandleException(currentTaskItem, ex);
                    // A scope communication failure is rethrown before the stage is parked,
                    // because further hardware commands would be sent to an instrument that is not
                    // answering. Any other error is logged and the loop moves on to the next
                    // slide.
                    if (ErrorUtils.IsScopeCommException(ex))
                        throw; // Detected hardware issue, don't continue the scan

                    RestoreInstrumentState();
                }
            }

            // The summary lists every slot, including skipped ones, numbered from 1 in slot order.
            // For example, with slot 2 empty the text reads "Slide 1: <task> <status> Slide
            // 2:Slide 3: ...". An empty slot therefore adds no trailing space.
            string scanResult = string.Empty;
            for (int i = 0; i < m_taskItemList.Count; i++)
            {
                if (m_taskItemList[i].Task != Scanner.Data.TaskType.Undefined)
                {
                    scanResult += string.Format("Slide {0}: {1} {2} ", i + 1, m_taskItemList[i].Task, m_taskItemList[i].CompletionStatus);
                }
                else
                {
                    scanResult += string.Format("Slide {0}:", i + 1);
                }
            }
            ScanFinished?.Invoke(scanResult);
        }

        private void RestoreInstrumentState()
        {
            // Move the stage back to the load position.
            m_scanner.SetupForImagingMode(EImagingMode.Free);
            m_scanner.ParkSafelyAtLoadPoint();
        }

        private void HandleException(Scanner.Data.TaskItem currentTaskItem, Exception ex)
        {
            // Log errors, and continue with the rest of scan items
            Log.TraceError("Unexpected issue with slide acquisition for " + currentTaskItem.SlideId + " with protocol " + currentTaskItem.ProtocolName, ex);
        }

        /// <summary>
        ///     Used in cases where we need to rescan after checking slide alignment
        /// </summary>
        public void ResetSlideModels()
        {
            foreach (SingleSlideModel viewModel in m_slideViewModelsList)
            {
                // Setting the Task back to Undefined makes every slot skipped by BuildScan/RunScan
                // until it is configured again.
                viewModel.Task = Scanner.Data.TaskType.Undefined;
                viewModel.SlideId = string.Empty;
            }
        }

        public void SetModelList(IEnumerable<SingleSlideModel> models)
        {
            m_slideViewModelsList.Clear();
            m_slideViewModelsList.AddRange(models);

            // The carrier validator is rebuilt over the new slides' validators, so IsValid and
            // CarrierErrorMessage always refer to the current model list.
            m_carrierValidator = new CarrierValidator(m_slideViewModelsList.Select(e => e.Validator));

            foreach (var slide in m_slideViewModelsList)
            {
                // Handlers are attached only to the new models and never detached from the old
                // ones, so models replaced here can still raise ValidationChanged.
                slide.ValidationChangedEvent += ValidationChangedHandler;
            }

            // Raised once straight away so listeners refresh for the new list without waiting for
            // a slide to change.
            ValidationChangedHandler();
        }

        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        private void ValidationChangedHandler()
        {
            ValidationChanged?.Invoke();
        }

        private void HandleStatusDetailsChanged(string statusMessage)
        {
            StatusDetailsChanged?.Invoke(statusMessage);
        }

        private List<Scanner.Data.Protocol> GetProtocols()
        {
            var candidateProtocols = new List<Scanner.Data.Protocol>();

            // Add absolute path to protocol instead of relative one.
            foreach (var model in m_slideViewModelsList.Where(vm => vm.Task != Scanner.Data.TaskType.Undefined))
            {
                // The protocol path is built as ArchiveRoot\Study\Protocol plus ProtocolExtension,
                // then normalised to an absolute path so the safety check does not depend on the
                // current directory.
                var fullPathToProtocol = Path.GetFullPath(Path.Combine(Scanner.Data.ConfigHelperBase.ArchiveRoot, model.Study, model.Protocol + Scanner.Data.ConfigHelperBase.ProtocolExtension));
                candidateProtocols.Add(Scanner.Data.Protocol.Load(fullPathToProtocol));
            }

            return candidateProtocols;
        }

        private Scanner.Data.TaskItem CreateTaskItemForSlide(SingleSlideModel slide, int index)
        {
            var ti = new Scanner.Data.TaskItem
            {
                Location = new Scanner.Data.SlideLocation(0, index),
                SlideId = slide.SlideId,
                Task = slide.Task,
                StudyName = slide.Study,
                ProtocolName = slide.Protocol,
                SequenceNumber = slide.ScanNumber,
                UsePostProcessing = false
            };

            return ti;
        }

        #endregion PRIVATE METHODS
    }
}
