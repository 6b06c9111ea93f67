using System;

namespace Lego.Core
{
    /// <summary>
    /// RunStatus enum defines the run status for a given sample.
    /// The key is that for a 2-sample run one sample can be aborted
    /// due to some failure but the other sample can continue to run.
    /// 
    /// We use a flags-attribute enum type here to represent the status
    /// of the run for either / both samples. For example if the system
    /// is HaltedGlobally then both HaltedSampleA and HaltedSampleB are set.
    /// 
    /// Healthy: The sample is not halted.
    /// HaltedSampleA: Sample 1 has stopped, Sample 2 (if any) hasn't.
    /// HaltedSampleB: Sample 2 has stopped, Sample 1 (if any) hasn't.
    /// HaltedGlobally: This is a vacuum failure-like halt reason that aborts the system.
    /// 
    /// </summary>
    [Flags]
    public enum RunStatus
    {
        /// <summary>
        /// Healthy is 0, so no halt flags are set.
        /// </summary>
        Healthy = 0,
        HaltedSampleA = 1,
        HaltedSampleB = 2,
        /// <summary>
        /// 3 is HaltedSampleA | HaltedSampleB, so HasFlag on either sample flag is true for a
        /// global halt.
        /// </summary>
        HaltedGlobally = 3,
    }
}
