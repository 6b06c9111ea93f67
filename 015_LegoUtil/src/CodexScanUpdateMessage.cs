/*
 * Pairs a scan event type with a text message; both are set once in the constructor through
 * private setters and are read-only afterwards.
 */
namespace Lego.Util
{
    public class CodexScanUpdateMessage
    {
        private ScanEventType eventType;
        private string message;

        /// <summary>
        /// The message is stored as given, including null.
        /// </summary>
        public CodexScanUpdateMessage( ScanEventType eType, string msg )
        {
            SetMessage( msg );
            SetEventType( eType );
        }

        /// <summary>
        /// eStatusUpdate shares the value of StatusUpdate, and Estimation shares that of
        /// EstimatedCompletionTime. Each pair compares equal and cannot appear as separate case
        /// labels in one switch.
        /// </summary>
        public enum ScanEventType
        {
            News,
            Details,
            CycleChanged,
            EstimatedCompletionTime,
            GeneralStatus,
            Status,
            StatusUpdate,
            OvwStatusUpdate,
            OvwSampleNameUpdate,
            Warning,
            Error,
            RunningFinalTasks,
            eLogToScanner,
            eLogToConsole,
            eFluidicsStatus,
            eStatusUpdate = StatusUpdate,
            Estimation = EstimatedCompletionTime
        }

        public ScanEventType EventType 
        {
            get { return this.eventType; }
        } 

        private void SetEventType( ScanEventType eType )
        {
            this.eventType = eType;
        }

        public string Message
        {
            get { return this.message; }
        }

        private void SetMessage( string msg )
        {
            this.message = msg;
        }
    }
}
