/*
 * Compiles and runs the cleaving fluidics protocol for one sample well on the instrument's second
 * sample chamber. BuildCleavingExperiment turns a well name into an experiment, and
 * RunCleavingExperiment executes it while reporting an estimated duration, per-step and fluidics
 * status, a finish time and a closing prompt. Every status event fired here carries SAMPLE2_TOKEN,
 * so listeners attribute it to the second sample.
 */
using Acapella;
using Prinera.Fluidics;
using FenteRia;
using Lego.Acquisition;
using Lego.Util;
using System;

namespace Lego.Core
{
    public class AcdRnaCleavingRunner
    {
        private ILegoSlideScanner scanner;
        private IInstrument instrument;
        private AcapellaEngine engine;
        private SampleSettings _SampleSettings;
        /// <summary>
        /// Owned by the caller; its token is passed to the fluidics run, so cancellation is
        /// requested through this same source.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationToken;
        private readonly ArrayPool<byte> _arrayPool;

        public AcdRnaCleavingRunner(ILegoSlideScanner scanner, AcapellaEngine engine, IInstrument instrument, 
            ArrayPool<byte> arrayPool, System.Threading.CancellationTokenSource cancellationToken, SampleSettings sampleSettings)
        {
            this.scanner = scanner;
            this.instrument = instrument;
            this.engine = engine;
            _arrayPool = arrayPool;
            _cancellationToken = cancellationToken;
            _SampleSettings = sampleSettings;
        }

        public CodexOperations.CodexExperiment BuildCleavingExperiment(string wellName)
        {
            const string METHOD_NAME = nameof(BuildCleavingExperiment);

            Log.TraceInformation(METHOD_NAME + ": compiling cleaving experiment");
            // The maker is bound to SampleChamber2 and to the sample settings' description, so the
            // protocol targets the second chamber whatever well is named.
            AcdRnaFluidicsMaker fluidicsMaker = new AcdRnaFluidicsMaker(instrument, instrument.SampleChamber2, _SampleSettings.ExpDescription);
            Well sampleWell = Plate96Utils.GetWellFromName(wellName);
            return fluidicsMaker.BuildCleavingExperiment(sampleWell);
        }

        public void RunCleavingExperiment(CodexOperations.CodexExperiment cleavingExp)
        {
            const string METHOD_NAME = nameof(RunCleavingExperiment);
            Log.TraceInformation(METHOD_NAME);
            DateTime now = DateTime.Now;
            // The experiment's own estimate in seconds is combined with the current time to build
            // the duration message.
            int timeInSeconds = cleavingExp.GetEstimatedRunTimeSec();
            string fluidicsRunDuration = CyclerRunnerUtils.MakeEstimatedTimeMessage($"{METHOD_NAME} estimated duration", now, timeInSeconds, false);
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.eLogToScanner, fluidicsRunDuration, LegoUtil.SAMPLE2_TOKEN);
            Log.TraceInformation(fluidicsRunDuration);
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.eLogToConsole, string.Empty, LegoUtil.SAMPLE2_TOKEN);
            // Step messages become eStatusUpdate events through OnFluidicsStep, while general
            // fluidics messages become eFluidicsStatus events.
            CyclerRunnerUtils.RunFluidicsExperiment(cleavingExp,
                _cancellationToken.Token,
                OnFluidicsStep,
                (message) => {
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.eFluidicsStatus, message, LegoUtil.SAMPLE2_TOKEN);
                });
            // If the run throws, neither this finish message nor the prompt below is sent.
            string methodProgressString = $"{METHOD_NAME} finished @ {DateTime.Now}";
            Log.TraceInformation(methodProgressString);
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.eStatusUpdate, methodProgressString, LegoUtil.SAMPLE2_TOKEN);
            CyclerRunnerUtils.FirePromptUserEvent(DialogType.eInformationWithContinue, "Cleaving", "Cleaving is finished.");
        }

        private void OnFluidicsStep(string message)
        {
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.eStatusUpdate, message, LegoUtil.SAMPLE2_TOKEN);
        }
    }
}
