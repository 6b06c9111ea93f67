/*
 * Groups one IAxisConfiguration for each robot axis, X, Y and Z.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public interface IRobotConfiguration
    {
        IAxisConfiguration XAxisConfiguration { get; }
        IAxisConfiguration YAxisConfiguration { get; }
        IAxisConfiguration ZAxisConfiguration { get; }
    }
}
