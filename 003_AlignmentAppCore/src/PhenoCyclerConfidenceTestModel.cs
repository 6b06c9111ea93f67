using Prinera.Fluidics;

namespace AlignmentApp.Core
{
    /// <summary>
    /// This class is the brains behind PhenoCyclerConfidenceTestView.
    /// </summary>
    public class PhenoCyclerConfidenceTestModel : BaseFluidicsModel
    {
        public PhenoCyclerConfidenceTestModel(IConfigurableInstrument instrument) : base(instrument) { }

        /// <summary>
        /// Gets the instrument
        /// </summary>
        public IConfigurableInstrument Instrument
        {
            get { return FluidicsInstrument; }
        }

        /// <summary>
        /// Prepares the instrument for use.
        /// </summary>
        public void PrepareInstrument()
        {
            // Initialize runs only once per instrument; homing runs on every call.
            if (FluidicsInstrument.IsInitialized == false)
            {
                FluidicsInstrument.Initialize();
            }

            // Homing before the test gives the robot a known starting position.
            FluidicsInstrument.MoveToHome();
        }
    }
}
