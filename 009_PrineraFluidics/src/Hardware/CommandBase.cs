/*
 * Builds device command strings by filling a format template with the supplied arguments.
 */
using System.Diagnostics.CodeAnalysis;

namespace Prinera.Fluidics.Hardware
{
    internal abstract class CommandBase
    {
        protected string CreateCommand([SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Know what we're doing here")] string cmd, params object[] args)
        {
            // string.Format throws FormatException when a placeholder index exceeds the argument
            // count.
            return string.Format(cmd, args);
        }
    }
}
