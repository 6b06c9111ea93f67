using System.Drawing;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The constructors: one excited filter at one exposure (the reference extract), or one per band.
    internal partial class TakeFluorescentScanColHdr
    {
        public TakeFluorescentScanColHdr(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, AcqResolution resolution, ExcitedFilterPair excitedFilter, float expMs,
            Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, excitedFilter, expMs, sensorRoi, applyCompensation)
        {
        }

        // One exposure and excited filter per band (several bands make a multi-band column).
        public TakeFluorescentScanColHdr(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, AcqResolution resolution, SpectralSegmentBasis[] bands,
            Rectangle sensorRoi, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, bands, sensorRoi, applyCompensation)
        {
        }
    }
}
