/*
 * Builds event notifications for the scanner (test, submission start, slide complete,
 * post-processing complete, error, cancel), each with a subject and body prefixed by the product
 * name. All of them go through one private Send routine. Send mails each recipient separately
 * through an ISendEmail created from the given token. The recipient list is shared state across
 * calls: Send can prune addresses that failed, and Dispose empties it. ErrorStr holds the outcome
 * of the most recent send only.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using System.Linq;

namespace Scanner.Data
{
    public class EmailSender : IEmailSender, IDisposable
    {
        internal List<string> recipients = new List<string>();
        private string productName;
        internal ISendEmail sendGrid { get; set; }
        private string errorStr;
        public string ErrorStr { get { return this.errorStr; } private set { this.errorStr = value; } }


        /// <summary>
        /// ToList copies the addresses, so later removals of failed recipients never touch the
        /// caller's collection. The token, empty by default, is passed to SendGridSender unchanged.
        /// </summary>
        public EmailSender(IEnumerable<string> addresses, string productName, string encryptedToken = "")
        {
            this.recipients = addresses.ToList();
            this.productName = productName;
            sendGrid = new SendGridSender(encryptedToken);
        }

        /// <summary>
        /// After this runs, the recipient list is empty, so a later Send loops over nothing and
        /// reports success.
        /// </summary>
        public void Dispose()
        {
            sendGrid = null;
            this.recipients.Clear();
        }

        public bool SendTest()
        {
            var subject = string.Format("{0} Email Configuration Test Message", productName);
            var plainBody = string.Format("Testing {0} email service. No action is required.", productName);
            var htmlBody = string.Format("<p>Testing {0} email service. No action is required.</p>", productName);
            return Send(subject, plainBody, htmlBody);
        }

        public bool SendCycleStart(string sampleName, int sampleNumber, int cycle)
        {
            // The cycle is zero-based, so cycle 0 is shown as "Submission 1".
            var subject = string.Format("{0} Started: Submission {1}", productName, cycle + 1);
            var plainBody = string.Format("{0} has started submission {1}, scanning slide ID {2}, slide number {3}."
                , productName, cycle + 1, sampleName, sampleNumber);
            // The plain text is reused as the HTML body, so these messages carry no markup.
            return Send(subject, plainBody, plainBody);
        }

        public bool SendImagingComplete(string sampleName)
        {
            var subject = string.Format("{0} Slide Complete", productName);
            var plainBody = string.Format("{0} has completed imaging slide {1}.\n\nNo action is required.", productName, sampleName);
            return Send(subject, plainBody, plainBody);
        }

        public bool SendPostProcessingComplete(string sampleName)
        {
            var subject = string.Format("{0} Post-Processing Complete", productName);
            var plainBody = string.Format("{0} has completed post-processing for slide {1}."
                , productName, sampleName);
            return Send(subject, plainBody, plainBody);
        }

        public bool SendError(string errorStr)
        {
            var subject = string.Format("{0} error", productName);
            var plainBody = string.Format("{0} has encountered an error: {1}.", productName, errorStr);
            return Send(subject, plainBody, plainBody);
        }
        public bool SendCancel(string cancelStr)
        {
            var subject = productName + " task cancelled";
            var plainBody = productName + " task cancelled: " + cancelStr;
            return Send(subject, plainBody, plainBody);
        }

        /// <summary>
        /// Returns true only when every current recipient accepted the message. A false return
        /// leaves the reason in ErrorStr.
        /// </summary>
        private bool Send(string subject, string plainBody, string htmlBody)
        {
            try
            {
                // ErrorStr is cleared on entry so it describes this call alone and not an earlier
                // one.
                ErrorStr = string.Empty;
                var failed = new List<string>();

                // One recipient's failure does not stop delivery to the rest; it is only recorded
                // for the pruning and error text below.
                foreach (var recipient in recipients)
                {
                    if (!sendGrid.Send(recipient, subject, plainBody, htmlBody))
                    {
                        failed.Add(recipient);
                    }
                }

                // Failed addresses are dropped for good, so later messages from this instance skip
                // them; removal waits until the loop ends because the list cannot change while it
                // is enumerated. When every recipient fails the cause is the send itself rather than
                // the addresses, so all of them are kept for later messages.
                if (failed.Count < recipients.Count)
                {
                    foreach (var remove in failed)
                    {
                        recipients.Remove(remove);
                    }
                }

                if (failed.Any())
                {
                    Log.TraceError("Failed to send email to {0} recipients!", failed.Count);
                    // Lists the failed addresses comma-separated, for example "Failed to send
                    // email to: a, b".
                    ErrorStr = string.Format("Failed to send email to: {0}", string.Join(", ", failed));
                }

                // With an empty recipient list nothing is sent, no address fails, and true is
                // returned.
                return !failed.Any();
            }
            catch (Exception e)
            {
                // An exception from any single send abandons the remaining recipients and skips
                // the pruning above, so the list is left as it was.
                ErrorStr = string.Format("Failed to send email! Error: {0}", e.Message);
                Log.TraceError(ErrorStr);
                return false;
            }
        }
    }

}
