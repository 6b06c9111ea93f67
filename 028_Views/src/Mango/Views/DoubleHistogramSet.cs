namespace Mango.Views
{
    /// <summary>
    /// Indexes into the scores and thresholds of a double positivity calculation. The scores are
    /// ordered negative on both, positive on the first only, positive on the second only, positive
    /// on both; the thresholds hold the first and the second component's cutoff.
    /// </summary>
    public enum DoubleHistogramSet
    {
        DoubleNegativeScoreIndex = 0,
        PositivityScoreIndex1 = 1,
        PositivityScoreIndex2 = 2,
        DoublePositiveScoreIndex = 3,

        ComponentAxis1 = 0,
        ComponentAxis2 = 1
    }
}
