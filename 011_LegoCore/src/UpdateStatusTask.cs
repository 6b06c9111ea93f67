/*
 * Runs as an instrument task that, when processed, fires a scan status update event carrying the
 * stored event type, message and sample token.
 */
using Lego.Util;
using Mango;
using Mango.Data;
using System;
using static Lego.Util.CodexScanUpdateMessage;

namespace Lego.Core
{
    public class UpdateStatusTask : InstrumentTask<IInstrumentTask>
    {
        private Guid sampleToken;
        private ScanEventType statusScanEventType;
        private string scanUpdateMessage;

        public UpdateStatusTask(Guid sampleToken, ScanEventType type, string updateMessage) : base(InstrumentTaskType.CheckLLAutofocusPosition, "Update ScanStatus", "Report to LIS")
        {
            this.sampleToken = sampleToken;
            statusScanEventType = type;
            scanUpdateMessage = updateMessage;
            // The estimated run time is zero, so this task adds nothing to run time totals.
            UpdateEstimatedRunTime(0);
        }

        protected override void ProcessImpl()
        {
            CyclerRunnerUtils.FireStatusUpdateEvent(statusScanEventType, scanUpdateMessage, sampleToken);
        }
    }
}
