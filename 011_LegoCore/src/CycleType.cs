/*
 * Distinguishes blank cycles, value 0, from normal cycles, value 1.
 */
namespace Lego.Core
{
    public enum CycleType
    {
        Blank = 0,
        Normal = 1
    }
}
