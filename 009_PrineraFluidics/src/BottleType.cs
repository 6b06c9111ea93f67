/*
 * Bottle categories; ReagentBottle uses Reagents and VacuumWasteBottle uses VacuumWaste.
 */
namespace Prinera.Fluidics
{
    public enum BottleType
    {
        Reagents   = 0,
        Waste      = 1,

        VacuumWaste = 2
    }
}
