using Dralaren.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The constructor the colour and MSI focus series pass their settings through.
    internal abstract partial class TakeBFHpZSeriesBase
    {
        protected TakeBFHpZSeriesBase(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, string objectiveName, byte binning, float? exposureMs)
            : base(scanner, illum, trigger, sensor, objectiveName, binning, exposureMs)
        {
        }
    }
}
