using Mango.Data;

namespace Dralaren.Acquisition
{
	public partial class StreamVan
	{
		private bool m_addingSilently;

		/// <summary>
		/// Adds a cart without raising FieldVanChangedEvent.
		/// </summary>
		public void AddCartSilently(AbstractDataCart cart)
		{
			m_addingSilently = true;
			try
			{
				AddCart(cart);
			}
			finally
			{
				m_addingSilently = false;
			}
		}
	}
}
