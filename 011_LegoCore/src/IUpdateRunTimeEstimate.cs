namespace Lego.Core
{
    /// <summary>
    /// Both the actual run time and the estimate are in whole seconds.
    /// </summary>
    public interface IUpdateRunTimeEstimate
    {
        /// <summary>
        /// The integer seconds
        /// </summary>
        int ActualRunTimeSec { get; }

        /// <summary>
        /// Actual run time should be in seconds.
        /// </summary>
        void UpdateEstimatedRunTime(int sec);
    }
}
