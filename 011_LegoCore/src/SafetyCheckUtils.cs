/*
 * Wraps one instrument to run two fluid transfers into a sample chamber, either executing them or
 * only reporting how long they would take. Each public pair builds a fresh CodexOperations task
 * object through a private factory and then either passes it to CyclerRunnerUtils.RunTask or reads
 * its EstimatedRunTimeSec. It also turns exceptions into user messages.
 */
using Prinera.Fluidics;
using System;

namespace Lego.Core
{
    public class SafetyCheckUtils
    {
        public const string SAFETY_CHECK_FAILED_COLON = "Preflight Routine Failed:";

        private readonly IInstrument m_instrument;

        public SafetyCheckUtils(IInstrument instrument)
        {
            m_instrument = instrument;
        }

        public void TransferWaterToSample(int volumeUl, SampleChamber sampleChamber)
        {
            // The task is built anew for each call, so no task state carries over between
            // transfers.
            CyclerRunnerUtils.RunTask(GetTransferWaterToSampleFluidicsTask(volumeUl, sampleChamber), null, null);
        }

        public double GetTransferWaterToSampleTimeSec(int volumeUl)
        {
            // The estimate always uses the instrument's first SampleChamber, whatever chamber a
            // later transfer targets.
            return GetTransferWaterToSampleFluidicsTask(volumeUl, m_instrument.SampleChamber).EstimatedRunTimeSec;
        }

        public void TransferBufferToSample(int volumeUl, SampleChamber sampleChamber)
        {
            CyclerRunnerUtils.RunTask(GetTransferBufferToSampleFluidicsTask(volumeUl, sampleChamber), null, null);
        }

        public double GetTransferBufferToSampleTimeSec(int volumeUl)
        {
            return GetTransferBufferToSampleFluidicsTask(volumeUl, m_instrument.SampleChamber).EstimatedRunTimeSec;
        }

        /// <summary>
        /// A type pattern on the exception: a LeakDetectedException gets the shared leak
        /// instructions, and any other exception gets a generic message with duringEvent inserted,
        /// e.g. "during priming" gives "Sample routine failed during priming."
        /// </summary>
        public string GetErrorMessage(Exception e, string duringEvent)
        {
            return e switch
            {
                Prinera.Fluidics.Hardware.LeakDetectedException => ErrorUtils.LEAK_DETECTED_INSTRUCTIONS,
                _ => $"Sample routine failed {duringEvent}.\n\nErrors can sometimes be resolved by scanning the slide again.",
            };
        }

        private CodexOperations.TransferWaterToSample GetTransferWaterToSampleFluidicsTask(int volumeUl, SampleChamber sampleChamber)
        {
            // The water task takes one more argument than the buffer task, passed here as 1.
            return new CodexOperations.TransferWaterToSample(m_instrument, "TransferWaterToSample", "Transfer H2O", volumeUl, 1, sampleChamber);
        }

        private CodexOperations.TransferBufferToSample GetTransferBufferToSampleFluidicsTask(int volumeUl, SampleChamber sampleChamber)
        {
            return new CodexOperations.TransferBufferToSample(m_instrument, "TransferBufferToSample", "Transfer Buffer", volumeUl, sampleChamber);
        }
    }
}
