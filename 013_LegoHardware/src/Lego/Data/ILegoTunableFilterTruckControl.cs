using Scanner.Hardware;

namespace Lego.Data
{
    /// <summary>
    /// Lego interface for hardware control of the tunable filter truck
    /// </summary>
    public interface ILegoTunableFilterTruckControl: Dralaren.Acquisition.ITunableFilterTruckControl, IAcceptCommandProcessor
    {
        /// <summary>
        /// Home status of the filter truck
        /// </summary>
        bool AtHome
        {
            // Reports whether the truck is at its home position.
            get;
        }   
    }
}
