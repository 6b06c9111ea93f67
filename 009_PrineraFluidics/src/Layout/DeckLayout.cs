using System;
using System.Collections.Generic;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Base class for deck layouts.
    /// </summary>
    public abstract class DeckLayout
    {
        /// <summary>
        /// Location keys, by plate type.
        /// </summary>
        internal const string PLATE_WELL_STR = "Plate_Well";

        /// <summary>
        /// The location of well A1, on a glass plate.
        /// </summary>
        internal const string WELL_PLATE_A1_STR = "Plate_Well_A0";
        
        /// <summary>
        /// The location of well A12, on a glass plate.
        /// </summary>
        internal const string WELL_PLATE_A12_STR = "Plate_Well_A11";

        /// <summary>
        /// The location of well H1, on a glass plate.
        /// </summary>
        internal const string WELL_PLATE_H1_STR = "Plate_Well_H0";

        /// <summary>
        /// The location of well H12, on a glass plate.
        /// </summary>
        internal const string WELL_PLATE_H12_STR = "Plate_Well_H11";

        /// <summary>
        /// The home location, used for surfaces which need such a location.
        /// </summary>
        internal const string HOME_STR = "Home_Location";

        /// <summary>
        /// Part of the name of every 96-well plate well. Those wells are placed from the three
        /// calibrated plate corners; every other deck location has its own stored position.
        /// </summary>
        internal const string RESERVOIR_KEY = PLATE_WELL_STR;

        /// <summary>
        /// The calibrated plate corners Plate96Locator takes, in its order: A1, A12, H1.
        /// </summary>
        internal const string LOC_96_WELL_UPPER_LEFT = WELL_PLATE_A1_STR;
        internal const string LOC_96_WELL_BOTTOM_LEFT = WELL_PLATE_A12_STR;
        internal const string LOC_96_WELL_BOTTOM_RIGHT = WELL_PLATE_H1_STR;

        /// <summary>
        /// Set by each derived constructor; VerifyDeckLocation reads it without a null check.
        /// </summary>
        private List<string> m_locationsList;
        private QuadReservoir m_quadReservoir;
        private DualReservoir m_dualReservoir;

        /// <summary>
        /// Indicates that the particular deck is a reservoir, not a plate.
        /// Reservoirs may use a special plate holder to position them to save space. It is useful to know
        /// when a plate holder is for a reservoir.
        /// </summary>
        /// <param name="name">the name of the deck position containing the reservoir</param>
        /// <returns>true if the server is a reservoir site, false if it is a plate holder.</returns>
        public abstract bool IsReservoir(string name);

        /// <summary>
        /// Gets all deck locations associated with a particular container.
        /// </summary>
        /// <param name="name">the name of a particular deck holder that holds a container</param>
        /// <returns>all deck locations for the container.</returns>
        /// <throws>System.ArgumentException if the name is unknown.</throws>
        public abstract List<string> GetLocationsForReservoir(string name);

        /// <summary>
        /// Derived layouts replace this list wholesale; membership here is the only test
        /// VerifyDeckLocation applies.
        /// </summary>
        internal virtual List<string> m_serializableDeckPositions
        {
            get { return m_locationsList; }
            set { this.m_locationsList = value; }
        }
        /// <summary>
        /// Defines the four standard reservoirs for this device.
        /// </summary>
        public QuadReservoir Reservoirs { get { return m_quadReservoir; } 
            // Only layouts in this assembly assign the reservoirs, so callers see them as
            // read-only.
            internal set { m_quadReservoir = value;  }
        }

        /// <summary>
        /// Defines the alternative dual and quad reservoir definition.
        /// </summary>
        public DualReservoir DualReservoir { get => m_dualReservoir; internal set => m_dualReservoir = value; }

        /// <summary>
        /// Verifies the passed deck location is valid in the context of this deck layout.
        /// </summary>
        /// <param name="loc">a deck location</param>
        /// <exception cref="System.ArgumentNullException">if loc is null</exception>
        /// <exception cref="System.ArgumentException">if loc is not a valid location</exception>
        public void VerifyDeckLocation(DeckLocation loc)
        {
            if (loc is null)
                throw new System.ArgumentNullException("loc", "loc must be a valid deck location.");
            // A null loc.Name reaches Contains on the list without error, but the Contains call on
            // the name below would then throw NullReferenceException.
            if (!m_serializableDeckPositions.Contains(loc.Name))
            {
                // Check bad name
                if (loc.Name.Contains(WELL_PLATE_A1_STR))
                    throw new System.ArgumentException("Deck location for wells must include column and row.");
                else
                    throw new System.ArgumentException("Invalid deck location");
            }
        }
    }
}
