/*
 * Tracks where a slide is relative to its fixed home cassette and slot, and maps each place to a
 * display string. The current place starts at Cassette. ChangedEvent is raised only when a newly
 * assigned place differs from the old one.
 */
using FenteRia;
using Mango.Resources;
using System;

namespace Mango.Data
{
    public class Location : IValueEqualityComparable<Location>
    {
        public enum ELocation
        {
            Cassette,
            Stage,
            Missing
        };

        readonly int m_homeCassette;
        readonly int m_homeSlot;

        ELocation m_presentLocation = ELocation.Cassette;

        public Location(int cassette, int slot)
        {
            m_homeCassette = cassette;
            m_homeSlot = slot;
        }

        public event Action<Location> ChangedEvent;

        public ELocation PresentLocation
        {
            get { return m_presentLocation; }
            set
            {
                if (value != PresentLocation)
                {
                    m_presentLocation = value;
                    OnChanged();
                }
            }
        }

        public int HomeCassette => m_homeCassette;

        public int HomeSlot => m_homeSlot;

        public bool ValueEquals(Location rhs)
        {
            // Equality covers the current place as well as the home position, so the same slide
            // recorded in two different places compares unequal.
            return PresentLocation == rhs.PresentLocation && HomeCassette == rhs.HomeCassette && HomeSlot == rhs.HomeSlot;
        }

        void OnChanged()
        {
            // With no subscribers the event field is null, so it is checked before the event is
            // invoked.
            if (ChangedEvent != null)
            {
                ChangedEvent(this);
            }
        }
    }

    public static class LocationHelper
    {
        public static string PublicName(this Location.ELocation location)
        {
            switch (location)
            {
                case Location.ELocation.Cassette:
                    return Strings.Loc_FPCassette;
                case Location.ELocation.Stage:
                    return Strings.Loc_Stage;
                case Location.ELocation.Missing:
                    return Strings.Loc_Missing;
                default:
                    // Reached only for integer values cast to the enum that fall outside its three
                    // named members.
                    throw new ArgumentOutOfRangeException(nameof(location), $"{location} is not a valid Location.");
            }
        }
    }
}
