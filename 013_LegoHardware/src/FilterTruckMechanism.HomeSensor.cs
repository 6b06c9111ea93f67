namespace Lego.Hardware
{
    // The home-sensor read and the known-position check the filter truck controls ask for.
    public partial class FilterTruckMechanism
    {
        /// <summary>
        /// True when the truck stands exactly on one of its table positions (LCTF, clear, wide FOV).
        /// </summary>
        internal bool InKnownPosition => IsAtTablePosition();

        /// <summary>
        /// Reads the home sensor with the opto enabled only for the read, as MoveIntoLimit does for
        /// its move.
        /// </summary>
        internal bool EnableSensorAndReadAtHome()
        {
            SetFilterTruckOptoEnable(true);
            try
            {
                return AtHome;
            }
            finally
            {
                SetFilterTruckOptoEnable(false);
            }
        }
    }
}
