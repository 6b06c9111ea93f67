using System;
using System.Windows.Forms;
using Mango.Data;


namespace Mango.Views {
    /// <summary>
    /// Calculates scores using component1 and component2 and calls the histogram painter. 
    /// A coloring is created dependent on the results.
    /// </summary>
    public class DoubleHistogramCalculationStrategy : ScoreCalculationStrategy {
        public DoubleHistogramCalculationStrategy(ScoreViewSettings settings, SharedRowData data) : base(settings, data) { }


        #region Fields

        /// <summary>
        /// Cell intensity data for component 2 on each processregion
        /// </summary>
        private float[] m_regions2;

        #endregion Fields

        #region Properties

        /// <summary>
        /// This will store the previous Component2 ChosenComponent name.  
        /// If the new ChosenComponent does not match
        /// this value, then the cached regions are invalid.
        /// </summary>
        /// <value>The component2 name.</value>
        private string componentName2 { get; set; }

        /// <summary>
        /// This will store the previous ChosenCompartment type.  
        /// If the new ChosenCompartment does not match
        /// this value, then the cached regions are invalid.
        /// </summary>
        /// <value>The comp type2.</value>
        private Mango.Data.CellCompartment.CompartmentType compType2 { get; set; }


        /// <summary>
        /// local property to determine whether or not to recalculate needsRecalculation.
        /// </summary>
        /// <value>A Boolean value which indicates if recalculation should take place</value>
        protected override bool NeedsRecalculation {
            // Also forces recalculation when the second component's data has never been loaded,
            // which the base cannot know about.
            get {
                //Recalculate if returned val is true
                if (base.NeedsRecalculation) return true;

                //Recalculate if empty
                return m_regions2 == null;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether Settings are valid for this kind of calculation strategy
        /// (true), or whether valid settings do not exist (false).
        /// </summary>
        /// <returns>Whether valid settings are specified (true) or not (false).</returns>
        protected override bool SettingsValid() {
            // The base checks come first so the first component's settings are also required.
            if (!base.SettingsValid())
                return false;
            // The strategy only serves double-positivity histograms; other score types are
            // rejected here rather than miscounted.
            if (Settings.ScoreType != ScoreViewSettings.Histograms.DoublePositivity)
                return false;
            // A zero or negative full scale for component 2 makes the settings invalid.
            return Settings.FullScale2 > 0;
        }

        /// <summary>
        /// Reorders the four score values into the groups used for presentation.
        /// </summary>
        /// <param name="scoreValues">The score values.</param>
        /// <param name="numGroups">The number groups.</param>
        /// <returns>A float[] of grouped scores</returns>
        protected override float[] GetGroupedScores(float[] scoreValues, int numGroups) {
            // The reordering below is fixed to four slots, so any other count is refused.
            if (numGroups != 4)
                throw new ArgumentOutOfRangeException(
                        "numGroups", "Only configured for 4 groups at present.");

            // Check for empty return array.
            if (scoreValues.Length == 0)
                return new float[0];

            // Split up the results
            float[] stats = new float[4];
            // Input order is n, pn, np, p as returned by GetScoreValues; output order is pn, p, n,
            // np.
            stats[0] = scoreValues[1];
            stats[1] = scoreValues[3];
            stats[2] = scoreValues[0];
            stats[3] = scoreValues[2];

            return stats;
        }

        /// <summary>
        /// A posable method which is overridden and its intent (determining what results are to be
        /// calculated) decided.
        /// </summary>
        /// <returns></returns>
        protected override float[] GetScoreValues() {

            // Without thresholds no buckets can be formed, so an empty result is returned before
            // any recalculation.
            float[] thresholds = GetThresholdsFromSettings(Settings);
            if (thresholds.Length == 0)
                return new float[0];

            // Ensure valid data.
            if (NeedsRecalculation)
                RecalculateData();

            // Check for valid data.
            if (m_regions1 == null || m_regions1.Length == 0)
                return new float[0];
            // Both arrays are indexed by the same i below, so m_regions2 is assumed at least as
            // long as m_regions1.
            if (m_regions2 == null || m_regions2.Length == 0)
                return new float[0];

            // Categorize data into buckets.
            float fullScaleComp1 = thresholds[0];
            // thresholds[0] and thresholds[1] are the cutoffs for component 1 and component 2.
            float fullScaleComp2 = thresholds[1];

            // n is negative on both, p positive on both, np negative then positive, pn positive
            // then negative.
            int n = 0; int p = 0; int np = 0; int pn = 0;
            // Regions are counted by the length of the first array only.
            int numRegions = m_regions1.Length;

            // Negative values mark unusable cells and are skipped, so they count in no group and
            // in no total.
            for (int i = 0; i < numRegions; i++) {
                // Check for invalid values
                if (m_regions1[i] < 0 || m_regions2[i] < 0)
                    continue;

                // A value equal to the cutoff counts as positive.
                if (m_regions1[i] < fullScaleComp1) {
                    // For example values 5 and 12 with cutoffs 10 and 10 land in np.
                    if (m_regions2[i] < fullScaleComp2)
                        n++;
                    else
                        np++;
                }
                else {
                    // For example values 15 and 3 with cutoffs 10 and 10 land in pn.
                    if (m_regions2[i] < fullScaleComp2)
                        pn++;
                    else
                        p++;
                }
            }

            // Convert to percentages.
            float total = Math.Max(n + p + np + pn, 1);
            // The total is at least 1, so when every region was skipped all four fractions are 0
            // rather than a division by zero; otherwise they sum to 1.
            return new float[] 
	          {   n / total,
			      pn / total,
			      np / total,
			      p / total
	          };
        }

        /// <summary>
        /// Determines whether cached regions are still valid.
        /// </summary>
        /// <param name="cellDataWasInvalid">
        /// Whether there has been a change to cell data up to the last call
        /// to <see cref="ScoreCalculationStrategy.CacheAlreadyUpdated"/>.
        /// </param>
        /// <returns>
        /// <b>True</b> if the regions must be updated, <b>false</b> otherwise.
        /// </returns>
        protected override bool CachedRegionsAreInvalid(bool cellDataWasInvalid) {
            // Check for invalidity in the base cache.
            if (base.CachedRegionsAreInvalid(cellDataWasInvalid))
                return true;

            // Check for component name2 change.
            if (componentName2 != Settings.ComponentName2)
                return true;

            // Check for compartment type2 change.
            if (compType2 != Settings.CompartmentType2)
                return true;

            // Caches are both up to date.
            return false;
        }

        /// <summary>
        /// If regions need to be updated, the update is given to this class. 
        /// </summary>
        protected override void UpdateRegionData() {
            // First get regions1.
            base.UpdateRegionData();

            // Get the cell data.
            CellCompartmentCollection allCompartments =
                SnapshotVan.GetCellCompartments();
            // Component 2 values use the same inclusion mask as component 1, so both arrays
            // describe the same cells.
            m_regions2 = GetCellValues(m_useCellInScore, allCompartments,
                Settings.ComponentName2, Settings.CompartmentType2);

            // Store which component type and compartment are being used.
            componentName2 = Settings.ComponentName2;
            // Saved after loading so that the next validity check compares against the settings
            // actually used.
            compType2 = Settings.CompartmentType2;
        }
        #endregion Methods
    }
}
