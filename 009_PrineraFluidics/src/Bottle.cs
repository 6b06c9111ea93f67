namespace Prinera.Fluidics
{
    /// <summary>
    ///     Defines details of a bottle that can supply liquid to the liquid handling system, in particular
    ///     various weight limits.
    /// </summary>
    public abstract class Bottle : Location
    {
        /// <summary>
        /// The name is passed both as the location name and as the identifier, so a bottle's ID
        /// always equals its scale configuration name.
        /// </summary>
        protected Bottle(string name, double capacityMl, double emptyWeightGrams,
            BottleType bottleType, string displayName)
            : base(name, capacityMl, name, false, displayName: displayName)
        {
            EmptyWeightGrams = emptyWeightGrams;
            BottleType = bottleType;
        }

        /// <summary>
        /// Weight of the empty bottle, used by the layouts as the per-bottle tare in grams.
        /// </summary>
        public double EmptyWeightGrams { get; }

        public BottleType BottleType { get; }
    }
}
