/*
 * Maintenance task that, when processed, makes one call to reset the instrument's lost-steps retry
 * count; its run-time estimate is zero.
 */
#region using ...



#endregion using ...

namespace Lego.Core
{
    using Data     = Mango.Data;
    using Instr    = Prinera.Fluidics;
    using Util     = FenteRia;
    public class ResetRobotLostStepsCountTask : Data.InstrumentTask<Data.IInstrumentTask>
    {
        Instr.IInstrument    m_instrument;

        public ResetRobotLostStepsCountTask( Instr.IInstrument instrument )
            : base( Data.InstrumentTaskType.MAINTENANCE,
                "Reset Robot Lost Steps Count", 
                "Reset robot lost steps count and reboot the robot." )
        {
            m_instrument = instrument;

            UpdateEstimatedRunTime( 0 );
        }
        protected override void ProcessImpl()
        {
            // The task's work is this single call; the instrument handles it.
            m_instrument.ResetLostStepsRetryCount();
        }
    }
}
