using System.Collections.Generic;
using Cyvirel.ImageMath;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Implementation of the ISetTable interface for the double positivity score display.
    /// </summary>
    internal class DoublePositivityContents : ScoreContents
    {
        #region Protected Fields
        /// <summary>
        /// Created once in the constructor and returned by Strategy, so the base class always
        /// scores with the double-histogram calculation built from the same settings and shared
        /// data.
        /// </summary>
        protected DoubleHistogramCalculationStrategy   m_strategy;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new DoublePositivityContents instance.
        /// </summary>
        /// <param name="data">The singleton data.</param>
        /// <param name="settings">The settings and strategy for calculating the scores.</param>
        public DoublePositivityContents(SharedRowData data, ScoreViewSettings settings) : base(data, settings)
        {
            // Built after the base constructor runs, so base-class code that reads Strategy during
            // construction would still see null here.
            m_strategy = new DoubleHistogramCalculationStrategy(settings, data);
        }
        #endregion
  
        #region Protected Properties
        /// <summary>
        /// Gets the strategy for calculating the scores.
        /// </summary>        
        protected override ScoreCalculationStrategy Strategy
        {
            get { return m_strategy; }
        }
         
        /// <summary>
        /// Gets whether the settings are valid.  Returns true if the current settings are valid.
        /// </summary>
        protected override bool SettingsValid
        {
            // Every display property checks this first, so a wrong score type or missing settings
            // shows empty cells rather than scores or names from an unrelated histogram.
            get { return Settings != null && Settings.ScoreType == ScoreViewSettings.Histograms.DoublePositivity; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the stain component for the first component.  Returns the value as needed for display.
        /// </summary>
        public string StainComponent1
        {
            get { return SettingsValid ? Settings.ComponentName : string.Empty; }
        }

        /// <summary>
        /// Gets the cellular compartment for the first component.  Returns the value as needed for display.
        /// </summary>
        public string CellCompartment1
        {
            // Only the first compartment is a nullable value read through Value; this getter
            // throws if it has no value while the settings are otherwise valid.
            get { return SettingsValid ? CellCompartment.GetPublicName(Settings.CompartmentType.Value) : string.Empty; }
        }

        /// <summary>
        /// Gets the stain component for the second component.  Returns the value as needed for display.
        /// </summary>
        public string StainComponent2
        {
            get { return SettingsValid ? Settings.ComponentName2 : string.Empty; }
        }

        /// <summary>
        /// Gets the cellular compartment for the second component.  Returns the value as needed for display.
        /// </summary>
        public string CellCompartment2
        {
            get { return SettingsValid ? CellCompartment.GetPublicName(Settings.CompartmentType2)  : string.Empty; }
        }

        /// <summary>
        /// Gets the double negative percentage from the scores.  Returns the value as needed for display.
        /// </summary>
        public string DoubleNegative
        {
            // The four score getters read fixed positions in the score array, named by the
            // DoubleHistogramSet indices, so the array must follow that same order.
            get { return SettingsValid ? GetScoreStringAt((int)DoubleHistogramSet.DoubleNegativeScoreIndex) : string.Empty; }
        }

        /// <summary>
        /// Gets the percentage of positivity for the first component from the scores.  Returns the value as needed for display.
        /// </summary>
        public string ComponentSinglePositivity1
        {
            get { return SettingsValid ? GetScoreStringAt((int)DoubleHistogramSet.PositivityScoreIndex1) : string.Empty; }
        }

        /// <summary>
        /// Gets the percentage of positivity for the second component from the scores.  Returns the value as needed for display.
        /// </summary>
        public string ComponentSinglePositivity2
        {
            get { return SettingsValid ? GetScoreStringAt((int)DoubleHistogramSet.PositivityScoreIndex2 ) : string.Empty; }
        }

        /// <summary>
        /// Gets the double positivity percentage from the scores.  Returns the value as needed for display.
        /// </summary>
        public string DoublePositive
        {
            get { return SettingsValid ? GetScoreStringAt((int)DoubleHistogramSet.DoublePositiveScoreIndex) : string.Empty; }
        }

        /// <summary>
        /// Gets the threshold string for the first component.
        /// </summary>
        public string ComponentThreshold1
        {
            // The threshold getters do not check SettingsValid and pass the axis index straight to
            // the base formatting, unlike the score and name getters.
            get { return GetThresholdString((int)DoubleHistogramSet.ComponentAxis1); }
        }

        /// <summary>
        /// Gets the threshold string for the second component.
        /// </summary>
        public string ComponentThreshold2
        {
            get { return GetThresholdString((int)DoubleHistogramSet.ComponentAxis2); }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Gets the enumerable of TableContentIdentification objects needed to construct the table that displays the score contents.
        /// </summary>
        /// <param name="settings">The current settings.</param>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The enumerable of TableContentIdentification objects.</returns>
        public static IEnumerable<TableContentIdentification> GetColumns(ScoreViewSettings settings, SharedRowData sharedData)
        {
            // The order of these groups sets the left-to-right column order of the table: class
            // and component information, scores, area and cell count, thresholds, then slide,
            // annotation and TMA columns.
            List<TableContentIdentification> ids = new List<TableContentIdentification>();
            ids.AddRange(BuildInformationalInfo(sharedData));
            ids.AddRange(BuildScoringInfo(settings));
            ids.AddRange(BuildGeneralColumnInfo(sharedData));
            ids.AddRange(BuildThresholdColumnInfo(settings));
            ids.AddRange(BaseTableContents.BuildSlideInfoColumns());
            ids.AddRange(BaseTableContents.BuildAnnotationIDColumn(sharedData));
            ids.AddRange(BaseTableContents.BuildTMAColumns());
            
            return ids;
        }
        #endregion  

        #region Private Static Methods   
        /// <summary>
        /// Builds the top columns that describe the tissue class and the cell compartment and stain component of each component.
        /// </summary>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The columns that describe the tissue class and the cell compartment and stain component of each component.</returns>
        private static IEnumerable<TableContentIdentification> BuildInformationalInfo( 
               SharedRowData sharedData)
        {
            List<TableContentIdentification> informationalInfo = new List<TableContentIdentification>();
            informationalInfo.Add(BuildContainingClassNameColumn());
            // Positions 1 and 2 match the two stain components; each pair adds its compartment
            // column before its stain column.
            for (int i = 1; i < 3; i++)
            {
                informationalInfo.Add(BuildCellCompartmentColumn(i, sharedData));
                informationalInfo.Add(BuildStainComponentColumn(i, sharedData));
            }
            return informationalInfo;
        }

        /// <summary>
        /// Builds the columns that describe the positivity scores for the tissue score.
        /// </summary>
        /// <param name="settings">The settings holding the names of the two protein components.</param>
        /// <returns>The columns that describe the positivity scores for the tissue score.</returns>
        private static IEnumerable<TableContentIdentification> BuildScoringInfo(ScoreViewSettings settings)
        {
            List<TableContentIdentification> scoringInfo = new List<TableContentIdentification>();
            // The scores are added in the order double negative, first component only, second
            // component only, double positive, matching the order of the score getters.
            TableContentIdentification DN = new TableContentIdentification("DN", "DN");
            DN.SetIndexLabel(CPTEXT.Static.gaObs_Scores_DN_ToolTip);
            scoringInfo.Add(DN);

            // Headers use the component name, so "CD8" gives "CD8-only". If both components share
            // a name, the two headers are identical.
            string component1SingleName = string.Format("{0}-only", settings.ComponentName);
            TableContentIdentification component1Single = new TableContentIdentification(component1SingleName, component1SingleName);
            component1Single.SetIndexLabel(CPTEXT.Static.gaObs_Scores_Component1Single_ToolTip);
            scoringInfo.Add(component1Single);

            string component2SingleName = string.Format("{0}-only", settings.ComponentName2);
            TableContentIdentification component2Single = new TableContentIdentification(component2SingleName, component2SingleName);
            component2Single.SetIndexLabel(CPTEXT.Static.gaObs_Scores_Component2Single_ToolTip);
            scoringInfo.Add(component2Single);

            TableContentIdentification DP = new TableContentIdentification("DP", "DP");
            DP.SetIndexLabel(CPTEXT.Static.gaObs_Scores_DP_ToolTip);
            scoringInfo.Add(DP);
            return scoringInfo;
        }

        /// <summary>
        /// Builds the columns that describe the threshold for the each component.
        /// </summary>
        /// <param name="settings">The settings holding the names of the two protein components.</param>
        /// <returns>The columns that describe the threshold for each component.</returns>
        private static IEnumerable<TableContentIdentification> BuildThresholdColumnInfo(ScoreViewSettings settings)
        {
            List<TableContentIdentification> thresholdInfo = new List<TableContentIdentification>();
            // A component named "CD8" gives the header "CD8 Th"; the same tooltip serves both
            // threshold columns.
            string thresholdName1 = string.Format("{0} Th", settings.ComponentName);
            TableContentIdentification threshold1 = new TableContentIdentification(thresholdName1, thresholdName1);
            threshold1.SetIndexLabel(CPTEXT.Static.gaObs_General_ComponentThreshold_ToolTip);
            thresholdInfo.Add(threshold1);

            string thresholdName2 = string.Format("{0} Th", settings.ComponentName2);
            TableContentIdentification threshold2 = new TableContentIdentification(thresholdName2, thresholdName2);
            threshold2.SetIndexLabel(CPTEXT.Static.gaObs_General_ComponentThreshold_ToolTip);
            thresholdInfo.Add(threshold2);
            return thresholdInfo;
        }

        /// <summary>
        /// Builds the columns that describe the tissue area percent and the number of cells.
        /// </summary>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The columns that describe the tissue area percent and the number of cells.</returns>
        private static IEnumerable<TableContentIdentification> BuildGeneralColumnInfo(SharedRowData sharedData)
        {
            List<TableContentIdentification> generalInfo = new List<TableContentIdentification>();
            generalInfo.Add(BuildTissueAreaPercentColumn(sharedData));
            generalInfo.Add(BuildNumberOfCellsColumn(sharedData));
            return generalInfo;
        }

        /// <summary>
        /// Builds a column to display the name of the containing class. 
        /// </summary>
        /// <returns>The column built to display the name of the containing class.</returns>
        private static TableContentIdentification BuildContainingClassNameColumn()
        {
            TableContentIdentification column = TableContentIDFactory.GetTissueCategoryColumn();
            column.SetIndexLabel(CPTEXT.Static.gaObs_General_TissueCategory_ToolTip);
            return column;
        }

        /// <summary>
        /// Builds the column that describes the cell compartment at a given position
        /// </summary>
        /// <param name="position">The position to get the column at.</param>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The column that describes the cell compartment.</returns>
        private static TableContentIdentification BuildCellCompartmentColumn(int position, SharedRowData sharedData)
        {
            TableContentIdentification column = GetCellCompartmentColumn(position, sharedData);
            // The position fills the placeholder in the tooltip text, so each compartment column
            // names the component it belongs to.
            column.SetIndexLabel(string.Format(CPTEXT.Static.gaObs_General_CellCompartment_ToolTip, position));
            return column;
        }

        /// <summary>
        /// Builds the column that describes the stain component at a given position.
        /// </summary>
        /// <param name="position">The position to get the column at.</param>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The column that describes the stain component.</returns>
        private static TableContentIdentification BuildStainComponentColumn(int position, SharedRowData sharedData)
        {
            TableContentIdentification column = GetStainComponentColumn(position, sharedData);
            // Same as the compartment column: the position is put into the tooltip text.
            column.SetIndexLabel(string.Format(CPTEXT.Static.gaObs_General_StainComponent_ToolTip, position));
            return column;
        }

        
        /// <summary>
        /// Builds the column that describes the tissue area as a percentage.
        /// </summary>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The column that describes the tissue area percentage.</returns>
        private static TableContentIdentification BuildTissueAreaPercentColumn(SharedRowData sharedData)
        {
            TableContentIdentification column = GetTissueAreaPercentColumn(sharedData);
            column.SetIndexLabel(CPTEXT.Static.gaObs_General_TissueAreaPct_ToolTip);
            return column;
        }

        /// <summary>
        /// Builds the column that describes the number of cells.
        /// </summary>
        /// <param name="sharedData">Data that is shared its the table contents.</param>
        /// <returns>The column that describes the number of cells.</returns>
        private static TableContentIdentification BuildNumberOfCellsColumn(SharedRowData sharedData)
        {
            TableContentIdentification column = GetNumberOfCellsColumn(sharedData);
            column.SetIndexLabel(CPTEXT.Static.gaObs_General_NumberEMs_ToolTip);
            return column;
        }
        #endregion
    }
}
