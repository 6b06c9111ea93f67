namespace Mango.Data
{
	public abstract partial class InstrumentTask<T>
	{
		/// <summary>
		/// The task's own estimate of its run time in seconds, asked for the first time
		/// EstimatedRunTimeSec is read unless UpdateEstimatedRunTime set it first. Tasks that
		/// give no estimate report 0.
		/// </summary>
		protected virtual double CalculateEstimatedTimeSec()
		{
			return 0;
		}
	}
}
