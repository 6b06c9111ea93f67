using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// This is just some code we can fake to see
    /// what qc report data we will receive for a cell experimented.
    /// It will be populated when the user hits 'Run'
    /// It will be saved to instrument folder to match old file naming convention
    /// until we have a better "study" standard
    /// </summary>
    public class ExperimentSettings
    {
        public ExperimentSettings(ExperimentDescription description, SaturationProtectionType protectionType )
        {
            // The description is fixed for the object's lifetime, while the saturation protection
            // type may be changed after construction.
            ExperimentDescription = description;
            // The saturation type is stored as given, with no check against the description.
            SaturationType = protectionType;
        }
        public ExperimentDescription ExperimentDescription { get; }
        public SaturationProtectionType SaturationType { get; set; }
    }
}
