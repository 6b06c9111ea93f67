/*
 * Wraps a region and its object number with a component name, and serializes them under version 2.
 * On reading it still accepts version 1, where the component was stored as an integer, and turns
 * that number into a name.
 */
using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// Region with an additional Tag for comonent
	/// </summary>
	public partial class ComponentRegion : RegionWrapper, IMangoSerializable
	{
		string m_component;

		public ComponentRegion (Region r, int objectNumber, string component)
		{
			m_region = r;
			m_objectNumber = objectNumber;
			Component = component;
		}
		
		/// <summary>
		/// Copies the region, object number and component from an existing instance.
		/// </summary>
		public ComponentRegion (ComponentRegion r)
		{
			m_region = r.m_region;
			m_objectNumber = r.m_objectNumber;
			Component = r.Component;
		}
		
		public string Component {
            get { return m_component; }
            set { m_component = value; }
		}
		
	#region Serialization
		public virtual void Serialize (Mango.Serialization.Serializer ser)
		{
			// New data is always written as version 2, with the component stored as a string.
			ser.Serialize (2, "Version");
			
			ser.Serialize (m_objectNumber, "m_objectNumber");
            ser.Serialize(m_region, "m_region");
			ser.Serialize (Component, "Component");
		}
		
		public virtual void Deserialize (Mango.Serialization.Serializer ser)
		{
			int version = ser.Deserialize<int>("Version");
			
			if (version == 1 || version == 2)
			{
                m_objectNumber = ser.Deserialize<int>("m_objectNumber");
                m_region = ser.Deserialize<Region>("m_region");

				if (version  == 1)
				{
					// Version 1 stored an integer, so it becomes a name by adding a prefix; for
					// example, a stored 3 becomes "Component3".
					Component = "Component" + ser.Deserialize<int>("Component").ToString ();
				}
				else
				{
					Component = ser.Deserialize<string>("Component");
				}
			}
			else
				throw new ArgumentOutOfRangeException ("version", string.Format ("unrecognized serialization mode. Found {0}.", version));
		}
	#endregion
	}
}
