namespace Mango.WPFWidgets
{
    public partial class BusyOverlayViewModel
    {
        /// <summary>
        /// Sent on BUSYOVERLAY_CHANNEL by the overlay's cancel button; it carries nothing, its
        /// arrival asks the running workload to cancel.
        /// </summary>
        public class BusyOverlayCancelMessage
        {
        }
    }
}
