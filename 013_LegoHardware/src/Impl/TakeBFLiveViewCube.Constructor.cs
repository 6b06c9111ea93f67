using System.Drawing;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;

namespace Lego.Hardware.Impl
{
    // The live-view cube taker takes its settings as the cube taker does.
    internal partial class TakeBFLiveViewCube
    {
        public TakeBFLiveViewCube(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger,
            ITriggeredImagingSensor sensor, AcqResolution resolution, VectorizedTunableFilter tunableFilter,
            SpectralSegmentBasis basis, bool applyCompensation, bool performODConversion, Rectangle sensorRoi)
            : base(scanner, illum, trigger, sensor, resolution, tunableFilter, basis, applyCompensation,
                  performODConversion, sensorRoi)
        {
        }
    }
}
