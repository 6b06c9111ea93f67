using System.Drawing;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    internal abstract partial class TakeFluorescenceBase
    {
        /// <summary>
        /// For takers that use one exposure/filter pair throughout.
        /// </summary>
        protected TakeFluorescenceBase(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                       AcqResolution resolution, ExposureExcitedFilterPair exposureAndFilter, Rectangle sensorRoi, bool applyCompensation)
            : this(scanner, illum, trigger, sensor, resolution, new[] { exposureAndFilter }, sensorRoi, applyCompensation)
        {
        }

        /// <summary>
        /// The LED bands, truck filter and illumination are set up for the first pair.
        /// </summary>
        protected ExcitedFilterPair FilterExposureForBandSelection => m_exposuresAndFilters[0].ExcitedFilter;

        protected float ExposureForBandSelectionMs => m_exposuresAndFilters[0].ExposureMs;
    }
}
