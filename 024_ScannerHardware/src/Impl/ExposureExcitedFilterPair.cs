using Mango.Serialization;
using Mango.Data;

namespace Scanner.Hardware.Impl
{
    // Exposure is the time, in milliseconds, to illuminate an excitation/emission channel.
    internal struct ExposureExcitedFilterPair
    {
        /// <summary>
        /// In milliseconds; no range is enforced here.
        /// </summary>
        public float ExposureMs;
        public ExcitedFilterPair ExcitedFilter;
        public ExposureExcitedFilterPair(float exposure, ExcitedFilterPair filter)
        {
            ExposureMs = exposure;
            ExcitedFilter = filter;
        }
    }    
}
