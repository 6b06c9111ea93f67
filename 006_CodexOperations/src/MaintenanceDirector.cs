using Prinera.Fluidics;

namespace CodexOperations
{
    /// <summary>
    /// MaintenanceDirector : 
    /// This class directs a maintenance builder to assemble a maintenance wash.
    /// </summary>
    public class MaintenanceDirector
    {
        /// <summary>
        /// Must be set through MaintenanceBuilder before BuildMaintenanceWash is called.
        /// </summary>
        private IMaintenanceBuilder m_builder;

        private IMaintenanceBuilder GetBuilder()
        {
            return m_builder;
        }

        public IMaintenanceBuilder MaintenanceBuilder { set { m_builder = value; } }

        public void BuildMaintenanceWash()
        {
            GetBuilder().BuildMaintenanceWash();
        }
    }
}
