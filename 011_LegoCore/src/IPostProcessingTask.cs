using System;
using Mango.Data;

namespace Lego.Core
{
    /// <summary>
    /// Common interface for any post-processing task whose
    /// cancellation can be observed
    /// </summary>
    public interface IPostProcessingTask : IInstrumentTask, IHaveNewsAndDetails, IHaveTaskDescription
    {
        /// <summary>
        /// Fired when the cancel is processed to indicate this
        /// task is done.
        /// </summary>
        event Action CancelCompleteEvent;
    }
}
