/*
 * Scores a single histogram by binning region values against the thresholds in the settings and
 * returning the fraction of values in each bin. GetScoreValues produces those fractions,
 * GetGroupedScores merges neighboring bins into a requested number of groups, and GetHScore
 * weights four bins into one score. Settings of the double-positivity type are treated as invalid
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Views
{
    public class SingleHistogramCalculationStrategy : ScoreCalculationStrategy
    {
        public SingleHistogramCalculationStrategy(ScoreViewSettings settings, SharedRowData data) : base(settings, data) { }

        /// <summary>
        /// Returns -1 unless the settings are valid and there are exactly four scores, weighted 0,
        /// 100, 200 and 300 from the lowest to the highest bin; fractions [0.1, 0.2, 0.3, 0.4] give
        /// 20 + 60 + 120 = 200, so fractions summing to 1 score between 0 and 300.
        /// </summary>
        public int GetHScore()
        {
            int hScore = -1;
            if (SettingsValid() && Scores.Length == 4)
            {
                hScore = (int)Math.Round(300f * Scores[3] + 200f * Scores[2] + 100f * Scores[1]);
            }

            return hScore;
        }

        protected override bool SettingsValid()
        {
            if (base.SettingsValid())
            {
                return Settings.ScoreType != ScoreViewSettings.Histograms.DoublePositivity;
            }

            return false;
        }

        protected override float[] GetGroupedScores(float[] scoreValues, int numGroups)
        {
            // When there are no more values than groups, the input array itself is returned
            // unchanged.
            float[] grouped = scoreValues;
            if (scoreValues.Length > numGroups)
            {
                // Width uses integer division: 10 values into 4 groups gives width 2, so the
                // groups sum indices 0–1, 2–3, 4–5 and 6–7.
                int groupWidth = scoreValues.Length / numGroups;
                grouped = new float[numGroups];
                for (int i = 0; i < numGroups; i++)
                {
                    float sum = 0f;
                    int start = i * groupWidth;
                    int end = Math.Min(start + groupWidth, scoreValues.Length);
                    for (int j = start; j < end; j++)
                    {
                        sum += scoreValues[j];
                    }

                    grouped[i] = sum;
                }
            }

            return grouped;
        }

        protected override float[] GetScoreValues()
        {
            float[] thresholdsFromSettings = ScoreCalculationStrategy.GetThresholdsFromSettings(Settings);
            if (thresholdsFromSettings.Length == 0)
            {
                return new float[0];
            }

            // Data is recalculated first when flagged; after that, a null or empty region array
            // yields no bins.
            if (NeedsRecalculation)
            {
                RecalculateData();
            }

            if (m_regions1 == null || m_regions1.Length == 0)
            {
                return new float[0];
            }

            // N thresholds give N+1 bins, the last one for values at or above every threshold.
            List<float> fractions = new float[thresholdsFromSettings.Length + 1].ToList();
            int[] counts = new int[thresholdsFromSettings.Length + 1];
            foreach (float value in m_regions1)
            {
                // Negative values are skipped and count toward no bin.
                if (!(value < 0f))
                {
                    bool counted = false;
                    // A value goes to the first threshold it is below; with thresholds [1, 2, 3],
                    // 2.5 lands in bin 2 and 5 in the last bin, 3.
                    for (int i = 0; i < thresholdsFromSettings.Length; i++)
                    {
                        if (value < thresholdsFromSettings[i])
                        {
                            counts[i]++;
                            counted = true;
                            break;
                        }
                    }

                    if (!counted)
                    {
                        counts[thresholdsFromSettings.Length]++;
                    }
                }
            }

            float total = counts.Sum();
            // If every value was negative the counts are all zero; dividing by 1 then gives
            // all-zero fractions instead of NaN.
            if (total == 0.0)
            {
                total = 1f;
            }

            for (int j = 0; j < counts.Length; j++)
            {
                fractions[j] = counts[j] / total;
            }

            return fractions.ToArray();
        }
    }
}
