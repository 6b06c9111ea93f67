/*
 * Home deck location with a fixed name, ID and display name, and null where Well passes a
 * capacity.
 */
namespace Prinera.Fluidics
{
    public class Home : DeckLocation
    {
        public const string ID_STRING = "Home_Location";
        public const string NAME = "Home_Location";
        public const string DISPLAY_NAME = "Home";

        public Home() : base(NAME, null, ID_STRING, DISPLAY_NAME) { }
    }
}
