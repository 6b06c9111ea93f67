using System.Drawing;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// One fluorescence plane at a time with a single exposure/filter pair (live view and
    /// single-plane takers); TImage is the image type the taker hands out.
    /// </summary>
    internal abstract class TakeSinglePlaneImageBase<TScanner, TImage> : TakeFluorescenceBase where TScanner : VectorizedSlideScanner
    {
        protected TakeSinglePlaneImageBase(TScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                           AcqResolution resolution, ExposureExcitedFilterPair exposureAndFilter, Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, new[] { exposureAndFilter }, sensorRoi, applyCompensation)
        {
        }

        protected ExcitedFilterPair ExposureFilterSettings => m_exposuresAndFilters[0].ExcitedFilter;

        protected float ExposureMs => m_exposuresAndFilters[0].ExposureMs;
    }
}
