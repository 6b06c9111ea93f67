/*
 * Loads a named sensor response curve from a CSV file whose type header must be exactly "sensor
 * response".
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace Mango.Data.Synthetic
{
	public class Sensor
	{
		public string Name { get; private set; }
		public Signal Response { get; private set; }


		public static
			Sensor
		FromCsv(string path)
		{
			var result =
				SignalReader.Read(path, "sensor response");

			// The file must have a column headed "response"; any other columns are parsed and then
			// dropped.
			return new Sensor
			{
				Name = result.Name,
				Response = result.Signals["response"]
			};
		}

		public override string ToString() => base.ToString() + "::" + Name;
	}
}
