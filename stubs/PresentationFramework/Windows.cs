// Stands in for WPF's PresentationFramework assembly, which Mono does not have, so that the alignment
// program's view models run in the test suite under Mono. Only the types the view models and the
// dialog-service contract reach are here; Mono binds this unsigned assembly to the references that
// name PresentationFramework 4.0.0.0. It is copied beside the tests only, never beside the program.
using System.Reflection;
using System.Windows.Threading;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    /// <summary>The answer a message box returns (values as WPF's).</summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    /// <summary>
    /// The WPF application object of the process; <see cref="Current"/> is the one created, and stays
    /// null where no WPF application runs (as in the tests).
    /// </summary>
    public class Application : DispatcherObject
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
    }
}
