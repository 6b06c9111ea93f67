namespace Dralaren.Acquisition
{
	/// <summary>
	/// A device on a port gave no reply, or one the system does not understand.
	/// </summary>
	public class DeviceNotRespondingException : System.Exception
	{
		public DeviceNotRespondingException(string message)
			: base(message)
		{
		}
	}
}
