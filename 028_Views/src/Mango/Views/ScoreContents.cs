/*
 * Supplies the shared per-row values of a score table, reading them from a score calculation
 * strategy and a ScoreViewSettings object that subclasses supply. The Settings setter moves the
 * subscription to the settings' change event, so each edit of the settings makes the strategy
 * recalculate and raises PropertyChanged for "AllBrushes". The display properties and the score
 * and threshold helpers return empty strings whenever the subclass reports its settings invalid.
 * Static helpers build column identifications for the compartment, stain component, tissue area
 * and cell count columns.
 */
using System;
using System.ComponentModel;
using Mango.Data;

namespace Mango.Views
{
    internal abstract class ScoreContents : BaseTableContents, INotifyPropertyChanged
    {
        /// <summary>
        /// Assign only through Settings, so that the event subscription follows the stored value.
        /// </summary>
        private ScoreViewSettings m_settings;
        /// <summary>
        /// Every getter and helper below checks this before touching Strategy or Settings, so while
        /// it is false neither is read.
        /// </summary>
        protected abstract bool SettingsValid { get; }
        protected abstract ScoreCalculationStrategy Strategy { get; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected ScoreViewSettings Settings
        {
            get { return m_settings; }
            private set
            {
                // Unsubscribe from the previous object first; otherwise it would keep calling
                // OnSettingsChanged on this instance after a swap.
                if (m_settings != null)
                {
                    m_settings.ViewSettingsChangedEvent -= OnSettingsChanged;
                }

                m_settings = value;
                if (m_settings != null)
                {
                    m_settings.ViewSettingsChangedEvent += OnSettingsChanged;
                }
            }
        }
        public string TissueCategory
        {
            get { return SettingsValid ? Settings.ClassName : string.Empty; }
        }
        public string NumberOfCells
        {
            get { return SettingsValid ? Strategy.NumberOfCells.ToString() : string.Empty; }
        }
        public string TissueAreaPercent
        {
            // Formatted with P2, so a fraction of 0.25 shows as 25.00 with a culture-dependent
            // percent sign.
            get { return SettingsValid ? GetTissueAreaPercent().ToString("P2") : string.Empty; }
        }
        protected ScoreContents(SharedRowData data, ScoreViewSettings settings)
          : base(data)
        {
            Settings = settings;
        }
        protected static TableContentIdentification GetCellCompartmentColumn(SharedRowData sharedData)
        {
            return new TableContentIdentification(
              ScoringColumnInfo.Name(ScoringColumns.CellCompartment, sharedData.CoordinateSpace),
              ScoringColumnInfo.ColumnTag(ScoringColumns.CellCompartment));
        }
        /// <summary>
        /// Same column as the single-argument overload, but the display name gets an ordinal from
        /// TableContentIDFactory for the given position. The tag stays the same, so both overloads
        /// identify the same kind of column.
        /// </summary>
        protected static TableContentIdentification GetCellCompartmentColumn(int position, SharedRowData sharedData)
        {
            string ordinal = TableContentIDFactory.GetOrdinal(position),
                   name = ScoringColumnInfo.Name(ScoringColumns.CellCompartment, sharedData.CoordinateSpace);
            return new TableContentIdentification(string.Format("{0} {1}", ordinal, name),
                                                  ScoringColumnInfo.ColumnTag(ScoringColumns.CellCompartment));
        }
        protected static TableContentIdentification GetStainComponentColumn(SharedRowData sharedData)
        {
            return new TableContentIdentification(
              ScoringColumnInfo.Name(ScoringColumns.StainComponent, sharedData.CoordinateSpace),
              ScoringColumnInfo.ColumnTag(ScoringColumns.StainComponent));
        }
        protected static TableContentIdentification GetStainComponentColumn(int position, SharedRowData sharedData)
        {
            string ordinal = TableContentIDFactory.GetOrdinal(position),
                   name = ScoringColumnInfo.Name(ScoringColumns.StainComponent, sharedData.CoordinateSpace);
            return new TableContentIdentification(string.Format("{0} {1}", ordinal, name),
                                                  ScoringColumnInfo.ColumnTag(ScoringColumns.StainComponent));
        }
        protected static TableContentIdentification GetTissueAreaPercentColumn(SharedRowData sharedData)
        {
            return new TableContentIdentification(
              ScoringColumnInfo.Name(ScoringColumns.TissueAreaPercent, sharedData.CoordinateSpace),
              ScoringColumnInfo.ColumnTag(ScoringColumns.TissueAreaPercent));
        }
        protected static TableContentIdentification GetNumberOfCellsColumn(SharedRowData sharedData)
        {
            return new TableContentIdentification(
              ScoringColumnInfo.Name(ScoringColumns.CellCount, sharedData.CoordinateSpace),
              ScoringColumnInfo.ColumnTag(ScoringColumns.CellCount));
        }
        protected string GetScoreStringAt(int index)
        {
            string sScore = string.Empty;
            // Scores is only checked for being non-empty, so callers must pass an index inside its
            // length.
            if (SettingsValid && (Strategy.Scores.Length != 0))
            {
                sScore = FormatPercent(Strategy.Scores[index]);
            }

            return sScore;
        }
        protected string GetThresholdString(int index)
        {
            // As with scores, only emptiness is checked, so the index must lie within Thresholds.
            if (SettingsValid && Strategy.Thresholds.Length != 0)
            {
                return Strategy.Thresholds[index].ToString();
            }
            return string.Empty;
        }
        protected string FormatPercent(float score)
        {
            return score.ToString("P2");
        }
        protected void UpdateColumns()
        {
            NotifyPropertyChanged("AllBrushes");
        }
        /// <summary>
        /// The strategy recalculates before UpdateColumns so that listeners reacting to
        /// "AllBrushes" read the new data. Nothing happens while the settings are invalid.
        /// </summary>
        protected void OnSettingsChanged(object sender, ViewChangeInfo changeType)
        {
            if (SettingsValid)
            {
                Strategy.RecalculateData();
                UpdateColumns();
            }
        }
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Fraction behind TissueAreaPercent. The denominator is ProcessPixelCount but at least 1,
        /// so zero processed pixels gives 0 instead of a division by zero. Example: with
        /// ScoreWithinSelectedClass true, ClassPixelCount 250 and ProcessPixelCount 1000, the
        /// result is 0.25. When the flag is false, the process count is divided by the same
        /// denominator.
        /// </summary>
        private float GetTissueAreaPercent()
        {
            float tissueAreaDenominator = Math.Max(1, Strategy.ProcessPixelCount);
            return Settings.ScoreWithinSelectedClass ? Strategy.ClassPixelCount / tissueAreaDenominator
                                                     : Strategy.ProcessPixelCount / tissueAreaDenominator;
        }
    }
}
