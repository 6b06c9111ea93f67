namespace Prinera.Fluidics
{
    /// <summary>
    /// A location on the deck that the robot can reach: wells, the waste port and home. Its Name is
    /// the key of its calibrated position in the deck layout.
    /// </summary>
    public abstract class DeckLocation : Location
    {
        protected DeckLocation() { } // for deserialization

        protected DeckLocation(string name, double? capacityMl, string id, string displayName)
            : base(name, capacityMl, id, true, displayName)
        {
        }
    }
}
