namespace Dralaren.Acquisition
{
	/// <summary>
	/// The instrument's configuration does not match the hardware found, or cannot be used.
	/// </summary>
	public class ConfigurationException : System.Exception
	{
		public ConfigurationException(string message)
			: base(message)
		{
		}

		public ConfigurationException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
