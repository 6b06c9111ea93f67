/*
 * Plate formats; WellTypeHelper maps each one to row and column counts and capacity.
 */
namespace Prinera.Fluidics
{
    public enum WellType
    {
        SLAS6       = 0,
        SLAS12      = 1,
        SLAS96      = 2
    }
}
