/*
 * Abstract base for score table contents that work on one cell compartment and one stain
 * component, backed by a single-histogram calculation strategy. The constructor passes the same
 * settings and row data to the base class and to the strategy it creates, and the Strategy
 * override returns that strategy. Two string properties report the configured component and
 * compartment, or an empty string when the settings are not valid. Static helpers assemble the
 * column identifications that subclasses use for their tables, each relabelled with a looked-up
 * string.
 */
using Mango.Data;
using System.Collections.Generic;

namespace Mango.Views
{
    internal abstract class SingleCompartmentScoreContents : ScoreContents
    {
        private SingleHistogramCalculationStrategy m_strategy;

        protected override ScoreCalculationStrategy Strategy => m_strategy;

        public string StainComponent
        {
            get
            {
                // Returns an empty string instead of reading Settings when they are not valid.
                if (!SettingsValid)
                {
                    return string.Empty;
                }

                return Settings.ComponentName;
            }
        }

        public string CellCompartment
        {
            get
            {
                // CompartmentType is read through .Value only after the validity check, then
                // converted to its public display name.
                if (!SettingsValid)
                {
                    return string.Empty;
                }

                return Mango.Data.CellCompartment.GetPublicName(Settings.CompartmentType.Value);
            }
        }

        /// <summary>
        /// Columns come out in a fixed order: tissue category, cell compartment, stain component.
        /// </summary>
        protected static IEnumerable<TableContentIdentification> BuildScoringInformationColumnInfo(SharedRowData sharedData)
        {
            List<TableContentIdentification> list = new List<TableContentIdentification>
            {
                BuildContainingClassNameColumn()
            };
            list.Add(BuildCellCompartmentColumn(sharedData));
            list.Add(BuildStainComponentColumn(sharedData));
            return list;
        }

        /// <summary>
        /// Returns the tissue area percent column followed by the number of cells column.
        /// </summary>
        protected static IEnumerable<TableContentIdentification> BuildGeneralColumnInfo(SharedRowData sharedData)
        {
            List<TableContentIdentification> list = new List<TableContentIdentification>();
            list.Add(BuildTissueAreaPercentColumn(sharedData));
            list.Add(BuildNumberOfCellsColumn(sharedData));
            return list;
        }

        /// <summary>
        /// Each Build*Column helper takes a column identification from the factory or base class
        /// and replaces its index label with a looked-up string.
        /// </summary>
        private static TableContentIdentification BuildContainingClassNameColumn()
        {
            TableContentIdentification tissueCategoryColumn = TableContentIDFactory.GetTissueCategoryColumn();
            tissueCategoryColumn.SetIndexLabel(StringLookup.GetString(311633336));
            return tissueCategoryColumn;
        }

        private static TableContentIdentification BuildCellCompartmentColumn(SharedRowData sharedData)
        {
            TableContentIdentification cellCompartmentColumn = ScoreContents.GetCellCompartmentColumn(sharedData);
            cellCompartmentColumn.SetIndexLabel(StringLookup.GetString(311631590));
            return cellCompartmentColumn;
        }

        private static TableContentIdentification BuildStainComponentColumn(SharedRowData sharedData)
        {
            TableContentIdentification stainComponentColumn = ScoreContents.GetStainComponentColumn(sharedData);
            stainComponentColumn.SetIndexLabel(StringLookup.GetString(311631833));
            return stainComponentColumn;
        }

        private static TableContentIdentification BuildTissueAreaPercentColumn(SharedRowData sharedData)
        {
            TableContentIdentification tissueAreaPercentColumn = ScoreContents.GetTissueAreaPercentColumn(sharedData);
            tissueAreaPercentColumn.SetIndexLabel(StringLookup.GetString(311633534));
            return tissueAreaPercentColumn;
        }

        private static TableContentIdentification BuildNumberOfCellsColumn(SharedRowData sharedData)
        {
            TableContentIdentification numberOfCellsColumn = ScoreContents.GetNumberOfCellsColumn(sharedData);
            numberOfCellsColumn.SetIndexLabel(StringLookup.GetString(311633494));
            return numberOfCellsColumn;
        }

        protected SingleCompartmentScoreContents(SharedRowData data, ScoreViewSettings settings)
            : base(data, settings)
        {
            // Built from the same settings and data given to the base constructor, so the strategy
            // and the contents share one configuration.
            m_strategy = new SingleHistogramCalculationStrategy(settings, data);
        }
    }
}
