/*
 * Waste port deck location with a fixed name, ID and display name, and null where Well passes a
 * capacity.
 */
namespace Prinera.Fluidics
{
    public class WastePort : DeckLocation
    {
        public const string ID_STRING = "Waste_Port_ID";
        public const string NAME = "Waste_Port";
        public const string DISPLAY_NAME = "Waste Port";

        public WastePort() : base(NAME, null, ID_STRING, DISPLAY_NAME) { }
    }
}
