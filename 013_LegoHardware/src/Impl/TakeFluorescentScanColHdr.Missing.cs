using System.Drawing;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The single excited filter constructor (the reference extract takes one filter at one exposure).
    internal partial class TakeFluorescentScanColHdr
    {
        public TakeFluorescentScanColHdr(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, AcqResolution resolution, ExcitedFilterPair excitedFilter, float expMs,
            Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, excitedFilter, expMs, sensorRoi, applyCompensation)
        {
        }
    }
}
