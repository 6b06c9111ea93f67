using System.Drawing;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Fluorescence acquisition set up for one excitation/filter pair, whose exposure the
    /// subclasses search for.
    /// </summary>
    internal abstract class AutoExposeBase : TakeFluorescenceBase
    {
        protected AutoExposeBase(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                 AcqResolution resolution, ExposureExcitedFilterPair exposureAndFilter, Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, new[] { exposureAndFilter }, sensorRoi, applyCompensation)
        {
        }

        /// <summary>
        /// The pair the exposure is found for.
        /// </summary>
        protected ExcitedFilterPair InitialFilterPair => m_exposuresAndFilters[0].ExcitedFilter;
    }
}
