/*
 * Wraps a single email notification as an instrument task on the imaging channel, so it can be
 * scheduled alongside other tasks. The constructor validates and stores the email kind and its
 * details. The email is sent only when ProcessImpl runs, which calls the sender method that
 * matches the stored type.
 */
using Mango.Data;
using Scanner.Data;
using System;
using static Lego.Core.ProtocolConstants;

namespace Lego.Core
{
    /// <summary>
    /// Task that sends email notifications to the automation manager
    /// </summary>
    public class EmailerTask : InstrumentTask<IInstrumentTask>
    {
        private IEmailSender emailSender;
        private EmailTaskType emailType;
        private string sampleName;
        private int? cycleNum;
        private int sampleNumber;

        public EmailerTask(IEmailSender emailSender, EmailTaskType emailType, string sampleName, 
            int sampleNumber = 1, int? cycleNum = null) 
            : base(InstrumentTaskType.Custom, IMAGING_CHANNEL_NAME, ProtocolConstants.EMAIL_TASK_NAME)
        {
            // A StartCycle email needs a cycle number, and checking it here when the task is built
            // is what lets ProcessImpl read cycleNum.Value without it throwing.
            bool cycleNumNull = (emailType == EmailTaskType.StartCycle && !cycleNum.HasValue);
            if (cycleNumNull) throw new ArgumentException("Cycle number must be specified for StartCycle email");
            this.emailSender = emailSender;
            this.emailType = emailType;
            this.sampleName = sampleName;
            this.sampleNumber = sampleNumber;
            this.cycleNum = cycleNum;
            UpdateEstimatedRunTime(0);
        }

        protected override void ProcessImpl()
        {
            // If emailSender is null, every handled type sends nothing. An enum value outside the
            // three handled cases throws only when the task runs, not when it is built.
            switch (emailType)
            {
                case EmailTaskType.StartCycle:
                    emailSender?.SendCycleStart(sampleName, sampleNumber, cycleNum.Value);
                    break;
                case EmailTaskType.ImagingComplete:
                    emailSender?.SendImagingComplete(sampleName);
                    break;
                case EmailTaskType.PostProcessingComplete:
                    emailSender?.SendPostProcessingComplete(sampleName);
                    break;
                default:
                    throw new ArgumentException("Unknown email type");
            }
        }
    }
}
