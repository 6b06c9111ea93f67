/*
 * Read-only value bundling two integer gains, a float HsoExpMs and a SensorType, all set by the
 * constructor; a default instance holds zeros and the default SensorType.
 */
using Mango.Data;

namespace Scanner.Data
{
	public struct SensorInfo
	{
		public SensorInfo(int gainFL, int gainReflective, float hsoExpMs, SensorType type)
		{
			this.GainFL = gainFL;
			this.GainReflective = gainReflective;
			this.HsoExpMs = hsoExpMs;
			this.SensorType = type;
		}

		public readonly int GainFL;

		public readonly int GainReflective;

		public readonly float HsoExpMs;

		public readonly SensorType SensorType;
	}
}
