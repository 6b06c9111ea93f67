/*
 * Passes instrument event-status reads and clears through to a DspController that must be attached
 * first. A clear request for DspEventStatus.Clear returns without contacting the controller.
 */
using Scanner.Hardware.Communication;

namespace Scanner.Hardware.Impl
{

    public class InstrumentStatusManager : IInstrumentStatusManager
    {
        protected DspController m_dspController;                // battery-backed alarms and event latching will reside on this node

        /// <summary>
        /// Must be called before the other members, because they use this controller without
        /// checking it.
        /// </summary>
        public void AttachConnection(DspController dsp) => m_dspController = dsp;

        public DspEventStatus GetEventStatus() => m_dspController.GetDspEvents();

        public void ClearEventStatus(DspEventStatus toClear)
        {
            if (toClear == DspEventStatus.Clear)
                return;

            m_dspController.ClearDspEvents(toClear);
        }
    }
}
