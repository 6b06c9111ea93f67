/*
 * Lists the binning styles; SubsampleBinning has the same underlying value as Summing, which is 0.
 */
using Scanner.Data;

namespace Scanner.Acquisition
{
  public enum FLOverviewBinningStyle : int
  {
    Summing,
    Averaging,
    SubsampleBinning = Summing
  }
}
