namespace Mango.Data
{
    /// <summary>The composite score kept with a DataCart.</summary>
    public class ScoreInfo
    {
        public ScoreInfo(bool scoringPerformed)
        {
            ScoringPerformed = scoringPerformed;
        }

        /// <summary>True once scoring has been run on the field.</summary>
        public bool ScoringPerformed { get; private set; }
    }
}
