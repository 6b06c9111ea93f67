/*
 * Deck location contract: a name, an ID and an optional capacity in milliliters.
 */
namespace Prinera.Fluidics
{
    public interface ILocation
    {
        string Name { get; }
        double? CapacityMl { get; }
        string ID { get; }
    }
}
