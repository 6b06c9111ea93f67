namespace Scanner.Hardware.Impl
{
    public partial class TriggerManager
    {
        /// <summary>
        /// Brings the trigger side back to rest after a broken sequence: stops any pending trigger
        /// removal (releasing the chips it holds) and clears the DSP's acquisition state.
        /// </summary>
        public void RequestHardReset()
        {
            CancelTriggerRemovalTask();
            CancelAcquisition();
        }
    }
}
