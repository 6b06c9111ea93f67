using System.Drawing;

namespace Mango.Data
{
	/// <summary>
	/// Base class for Regions.  "Wraps" a Region struct with enhanced functionality, including event handlers for events that don't normally occur in a struct.  All classes derived from <see cref="RegionCollection{TRegion}"/> must use a TRegion that is derived from this class.
	/// </summary>
	public abstract class RegionWrapper
	{
		/// <summary>
		/// This may be null; the collection neither stores nor subscribes to a wrapper whose Region
		/// is null.
		/// </summary>
		protected Region m_region;

		/// <summary>
		/// For internal use only.  Generic unique ID assigned to objects to make identification easy
		/// </summary>
		protected int m_objectNumber = -1;
		protected RegionWrapper() { }

		/// <summary>
		/// Handler for the event triggered when the region changes.
		/// </summary>
		public delegate void RegionChangedHandler();
		/// <summary>
		/// Event triggered when the Region changes.
		/// </summary>
		public event RegionChangedHandler m_regionChanged;
        /// <summary>
        /// For internal use only by derived classes, notify subscribers that the region has changed.
        /// </summary>
		protected void RegionChanged()
		{
			// Subscribers include every RegionCollection holding this wrapper, and each of them
			// re-raises the change as rct_RegionModified.
			if (m_regionChanged != null)
				m_regionChanged();
		}
		/// <summary>
		/// The <see cref="Region"/> structure being handled by this RegionWrapper object.
		/// </summary>
		public Region Region { get { return m_region; } }

		/// <summary>
		/// For convenience, include the location of the bounding rectangle
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return base.ToString() + ": " + Region.BoundingRect.ToString();
		}
		
        public int IdNumber { get { return m_objectNumber; } internal set { m_objectNumber = value; } }
	}
}
