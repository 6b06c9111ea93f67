namespace Prinera.Fluidics
{
    /// <summary>
    /// A location holding a sample, reached through the pump rather than by the robot.
    /// </summary>
    public abstract class Sample : Location
    {
        protected Sample() { } // for deserialization

        protected Sample(string name, double? capacityMl, string id, string displayName)
            : base(name, capacityMl, id, false, displayName)
        {
        }
    }
}
