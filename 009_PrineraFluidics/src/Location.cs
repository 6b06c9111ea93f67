using Mango.Serialization;

namespace Prinera.Fluidics
{
     /// <summary>
	/// A base class implementing ILocation with support for serialization.
	/// </summary>
    public abstract class Location : ILocation, IMangoSerializable
    {
        /// <summary>
        /// Setters are private except ID, so only this class and its deserializer set these after
        /// construction.
        /// </summary>
        private string m_name;
        private string m_displayName;
        private double? m_capacityMl;
        private string m_id;

        /// <summary>
        /// Constructs a new Location
        /// </summary>
        /// <param name="name"></param>
        /// <param name="capacityMl"></param>
        /// <param name="id"></param>
        /// <param name="onDeck"></param>
        /// <param name="displayName"></param>
        protected Location() { } // for deserialization

        protected Location(string name, double? capacityMl, string id, bool onDeck, string displayName)
        {
            Name = name;
            CapacityMl = capacityMl;
            ID = id;
            DisplayName = displayName;
        }

        /// <summary>
		/// Get the key for this location
		/// </summary>
        public string Name { get { return m_name; } private set { m_name = value; } }

        /// <summary>
		/// Gets the name for this location.
		/// </summary>
		public string DisplayName { get { return m_displayName; } private set { m_displayName = value; } }

        /// <summary>
        /// Gets the capacity, in milliliters, of this location.
        /// </summary>
        public double? CapacityMl { get { return m_capacityMl; } private set { m_capacityMl = value; } }

        /// <summary>
        /// Gets the catalog ID of the plate associated with this location.
        /// </summary>
        public string ID { get { return m_id; } protected set { m_id = value; } }

        #region IMangoSerlizable

        /// <summary>
        /// Serialize the ILocation via Serializer.
        /// </summary>
        /// <param name="ser"></param>
        public virtual void Serialize(Serializer ser)
        {
            // The version tag is written first and must stay first, because Deserialize reads it
            // before anything else to choose the format.
            ser.Serialize(1, "verNumber");
            ser.Serialize(Name, nameof(Name));
            // CapacityMl is written as a nullable, so a null capacity round-trips as null rather
            // than zero.
            ser.Serialize(CapacityMl, nameof(CapacityMl));
            ser.Serialize(ID, nameof(ID));
            ser.Serialize(DisplayName, nameof(DisplayName));
        }

        /// <summary>
        /// Initializes a deck using Serializer to deserialize the parameters.
        /// </summary>
        /// <param name="ser">the serializer from which to deserialize the object.</param>
        public virtual void Deserialize(Serializer ser)
        {
            // Field order and names must match Serialize exactly; any version other than 1 throws
            // a bad-version exception.
            int verNumber = ser.Deserialize<int>(nameof(verNumber));
            if (verNumber == 1)
            {
                Name = ser.Deserialize<string>(nameof(Name));
                CapacityMl = ser.Deserialize<double?>(nameof(CapacityMl));
                ID = ser.Deserialize<string>(nameof(ID));
                DisplayName = ser.Deserialize<string>(nameof(DisplayName));
                return;
            }
            throw SerializerUtilities.MakeBadVersionException(this, verNumber, nameof(verNumber));
        }
        #endregion
    }
}
