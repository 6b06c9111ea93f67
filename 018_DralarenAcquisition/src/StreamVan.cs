using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
	/// <summary>
	/// Enhances Van object by making the class trigger an event when the fields inside it change.
	/// </summary>
	public class StreamVan : FieldVan
	{
		/// <summary>
		/// Raises FieldVanChangedEvent with the change kind; with no subscribers the call does
		/// nothing.
		/// </summary>
		public override void FieldVanChanged(FieldVanChangeType vanChanges)
		{
			if (FieldVanChangedEvent != null)
				FieldVanChangedEvent(this, vanChanges);


		}
	}
}
