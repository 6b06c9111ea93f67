using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The height-sensing series: the HSO objective and the HSO filter at the given exposure,
    // without brightfield compensation.
    internal partial class TakeHsoImage
    {
        public TakeHsoImage(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, float exposureMs)
            : base(scanner, illum, trigger, sensor, GetHsoResolution(scanner),
                  new ExcitedFilterPair(Lego.Data.FilterInfo.HSO_FILTER, 0), exposureMs, false)
        {
        }
    }
}
