using Dralaren.Acquisition;
using Lego.Data;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using static Dralaren.Acquisition.Instrument;

namespace Lego.Hardware
{
    // The service scanner is built from the same parts as the scanner it extends.
    public partial class LegoServiceSlideScanner
    {
        public LegoServiceSlideScanner(
            string storeFolderPath,
            IOpticsCouplerControl coupler,
            VectorizedTunableFilter tunableFilter,
            ILegoTunableFilterTruckControl truck,
            VectorizedScope scope,
            XYZStage stage,
            ILoader<SlideCarrier> loader,
            ITriggeredImagingSensor sensor,
            IlluminationManager illum,
            TriggerManager trigger,
            DisplayLEDManager displayLEDManager,
            Communication.DspController dsp,
            bool showConnectionDialog,
            ConnectionInformation connectionInfo)
            : base(storeFolderPath, coupler, tunableFilter, truck, scope, stage, loader, sensor, illum, trigger,
                  displayLEDManager, dsp, showConnectionDialog, connectionInfo)
        {
        }
    }
}
