using Dralaren.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The rendered label image is taken at the exposures of the stored label reference, which
    // renders it.
    internal partial class TakeRenderedLabelImage
    {
        public TakeRenderedLabelImage(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor)
            : base(scanner, illum, trigger, sensor, scanner.BrightfieldReferenceStore.GetLabelExposureTime())
        {
        }
    }
}
