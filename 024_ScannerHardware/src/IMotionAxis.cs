using System.Linq;

using Mango.Serialization;

namespace Scanner.Hardware {
	/// <summary>
	/// Interface exported by all motion axis.
	/// </summary>
	public interface IMotionAxis : Scanner.Hardware.IAcceptCommandProcessor {
		string Name { get; }

		// After all processors have been attached the Configure function
		// is called to set up motion for the axis.
		void Configure();

		// Deserialize the axis state from the serializer.
		void Deserialize(Mango.Serialization.Serializer ser);

		// Performing a homing to make sure that the axis isn't crashing
		// into the edge of it's range of travel.
		void Home();

		// Has the home position been recorded?
		bool HomeRecorded { get; }

		// Reset an axis's controller.
		void Reset();

		// Serialize the axis state to the serialized.
		void Serialize(Mango.Serialization.Serializer ser);

		// Turn off the axis.
		void Shutdown();
	}
}
