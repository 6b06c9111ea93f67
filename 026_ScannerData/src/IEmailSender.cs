/*
 * Declares email notifications for run events (cycle start, imaging complete, post-processing
 * complete, cancel, error and a test), each returning a bool, plus an error string and Dispose.
 */
using System.Net.Mail;
using System.Net.Mime;

namespace Scanner.Data
{
    public interface IEmailSender
    {
        string ErrorStr { get; }
        void Dispose();
        bool SendCancel(string cancelStr);
        bool SendCycleStart(string sampleName, int sampleNumber, int cycle);
        bool SendError(string errorStr);
        bool SendImagingComplete(string sampleName);
        bool SendPostProcessingComplete(string sampleName);
        bool SendTest();
    }
}
