using System;
using Lego.Util;

namespace Lego.Core
{
    public partial class CodexScanModel
    {
        /// <summary>Clears the overview status line of one sample before a new message is shown.</summary>
        private void ClearSampleStatus(Guid sampleToken)
        {
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, string.Empty, sampleToken);
        }
    }
}
