using CodexOperations;
using Prinera.Fluidics;

namespace Lego.Core
{
	/// <summary>
	/// Creates a Special Wash program for a maintenance regimen.
	/// </summary>
	public class MaintenanceWashFactory
	{
		private readonly IInstrument m_fluidicsInstrument;

		/// <summary>
		/// Create a new maintenance wash factory object.
		/// </summary>
		/// <param name="fludicsInstrument"></param>
		public MaintenanceWashFactory(IInstrument fludicsInstrument)
		{
			m_fluidicsInstrument = fludicsInstrument;
		}

        /// <summary>
        /// Create a special wash only experimenet for the maintenance wash.
        /// </summary>
        /// <returns></returns>
        public CodexExperiment CreateMaintenanceWash()
        {
	        MaintenanceDirector director = new MaintenanceDirector();
	        MaintenanceExperimentBuilder builder = new MaintenanceExperimentBuilder(m_fluidicsInstrument);
	        director.MaintenanceBuilder = builder;
	        director.BuildMaintenanceWash();
	        return builder.GetExperimentResult();
        }
    }
}
