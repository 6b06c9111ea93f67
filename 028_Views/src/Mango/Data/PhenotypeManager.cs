namespace Mango.Data.Thresholds
{
    /// <summary>
    /// Names of the phenotype table layers: the cell type and the detection confidence of each
    /// phenotype schema, numbered by schema index.
    /// </summary>
    public static class PhenotypeManager
    {
        public const string LAYER_NAME = "Phenotype{0}";
        public const string DETECTION_CONFIDENCE_NAME = "Confidence{0}";
    }
}
