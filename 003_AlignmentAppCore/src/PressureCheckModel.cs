using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using CodexOperations;
using FenteRia;
using Lego.Util;

namespace AlignmentApp.Core
{
    /// <summary>
    /// This class is responsible for the control of fluidics components during the pressure check operation.  It relies on BaseFluidicsModel,
    /// which is the base class for all fluidics modules.
    /// </summary>
    public class PressureCheckModel : BaseFluidicsModel
    {
        #region Member Data

        /// <summary>
        /// The "lower" limit (default -55) is the less negative bound and the "upper" limit
        /// (default -75) the more negative one, since vacuum reads as negative values.
        /// </summary>
        private readonly int m_goodPressureLowerLimit = ConfigUtils.Get("ui.pressurecheck.goodpressurelowerlimit", -55);
        private readonly int m_goodPressureUpperLimit = ConfigUtils.Get("ui.pressurecheck.goodpressureupperlimit", -75);

        private double m_pumpLinePressure;
        private double m_returnLinePressure;

        #endregion

        #region Construction and Initialization
        /// <summary>The public constructor.</summary>
        public PressureCheckModel(IConfigurableInstrument instrument) : base(instrument) { }
        #endregion

        #region Public Methods


        /// <summary>
        /// Gets the pressure value in the pump line
        /// </summary>
        /// <value>The pressure.</value>
        public double PumpLinePressure
        {
            get { return m_pumpLinePressure; }
            internal set { m_pumpLinePressure = value; }
        }

        /// <summary>
        /// Gets the pressure value in the return line
        /// </summary>
        /// <value>The pressure.</value>
        public double ReturnLinePressure
        {
            get { return m_returnLinePressure; }
            internal set { m_returnLinePressure = value; }
        }

        /// <summary>
        /// Gets the pressure state message.
        /// </summary>
        /// <value>The pressure state message.</value>
        public string PressureStateMessage
        {
            get
            {
                // Evaluated on every get, so the message reflects the last reading taken by
                // UpdatePressureReading.
                if (CheckVacuum())
                {
                    return "Pump line passed! Choose Finish to exit.";
                }
                return "Pump line failed! Troubleshoot to proceed.";
            }
        }

        /// <summary>
        /// The test checks to see if the line has the propper vacuum to pass
        /// </summary>        
        private bool CheckVacuum()
        {
            // Passes when the reading lies in the closed range, e.g. -60 passes and -50 or -80
            // fails with the defaults.
            if (PumpLinePressure >= m_goodPressureUpperLimit &&
                PumpLinePressure <= m_goodPressureLowerLimit)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Updates the read values for the pressure.
        /// </summary>
        public void UpdatePressureReading()
        {
            PumpLinePressure = FluidicsInstrument.ReadPumpVacuum();
            ReturnLinePressure = FluidicsInstrument.ReadReturnLineVacuum();
        }

        /// <summary>
        /// Prepares the instrument for vacuum, starting the vacuum pump. 
        /// </summary>
        public void PrepareVacuum()
        {
            Log.TraceInformation("PrepareVacuum to initialize vacuum");
            if (!FluidicsInstrument.IsInitialized)
            {
                FluidicsInstrument.Initialize();
            }

            FluidicsInstrument.MoveToHome();

            // The instrument is initialized and homed before the vacuum pump is switched on.
            FluidicsInstrument.EnableVacuum(VacuumSource.VacuumPump);
        }


        /// <summary>
        /// Disables the vacuum.
        /// </summary>
        public void DisableVacuum()
        {
            Log.TraceInformation("DisableVacuum");
            FluidicsInstrument.DisableVacuum();
            // Vacuum is turned off before shutdown; callers should not expect further readings
            // afterwards.
            FluidicsInstrument.Shutdown();
        }

        #endregion
    }
}
