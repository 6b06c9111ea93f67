using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
	/// <summary>
	/// Enhances Van object by making the class trigger an event when the fields inside it change.
	/// </summary>
	public partial class StreamVan : FieldVan
	{
		/// <summary>
		/// Raises FieldVanChangedEvent with the change kind; with no subscribers, or while a cart is
		/// being added silently, the call does nothing.
		/// </summary>
		public override void FieldVanChanged(FieldVanChangeType vanChanges)
		{
			if (!m_addingSilently && FieldVanChangedEvent != null)
				FieldVanChangedEvent(this, vanChanges);


		}
	}
}
