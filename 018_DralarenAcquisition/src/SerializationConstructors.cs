// Parameterless constructors the Mango serializer needs (it creates objects with
// Activator.CreateInstance(type, true) before calling Deserialize).

namespace Dralaren.Acquisition
{
    partial class SimulatedStage
    {
        /// <summary>For the serializer.</summary>
        protected SimulatedStage() : this(default(SlideOrientation)) { }
    }
    partial class SimulatedScope
    {
        /// <summary>For the serializer.</summary>
        protected SimulatedScope() : this(new FenteRia.Range<int>(0, 1)) { }
    }
}
