/*
 * Reports whether a fluidics instrument was given and whether its layout version is 1; a null
 * instrument gives false for both.
 */
using Prinera.Fluidics;

namespace Lego.Core
{
    public class HomeModel
    {
        IInstrument _fluidicsInstrument;
        public HomeModel(IInstrument fluidicsInstrument)
        {
            _fluidicsInstrument = fluidicsInstrument;
        }

        public bool HasFluidicsInstrument => _fluidicsInstrument != null;

        public bool HasV1Fluidics => HasFluidicsInstrument && _fluidicsInstrument.LayoutVersion == 1;

    }
}
