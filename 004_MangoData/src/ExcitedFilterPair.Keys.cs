namespace Mango.Data
{
  public partial class ExcitedFilterPair
  {
    /// <summary>Names the class in version mismatch errors.</summary>
    private const string k_ClassVersionMismatchIdentifier = nameof(ExcitedFilterPair);
  }

  public partial struct ExposureFilterStatePair
  {
    /// <summary>Names the struct in version mismatch errors.</summary>
    private const string k_ClassVersionMismatchIdentifier = nameof(ExposureFilterStatePair);
  }
}
