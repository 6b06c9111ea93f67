/*
 * Selects which vacuum path IInstrument.EnableVacuum turns on.
 */
namespace Prinera.Fluidics
{
    public enum VacuumSource
    {
        SampleAspirate,
        SampleError,
        WastePort,
        VacuumPump
    }
}
