using System.Collections.Generic;

namespace Mango.Views
{
    /// <summary>
    /// Base of the table rows that describe wrapped regions (objects, categories, quantities),
    /// with the builders of their common columns. Each builder sets the index label of a column
    /// from the label given for its statistic.
    /// </summary>
    internal abstract class RegionWrapperTableContents : BaseTableContents
    {
        protected RegionWrapperTableContents()
            : base(null)
        {
        }

        protected RegionWrapperTableContents(SharedRowData data)
            : base(data)
        {
        }

        public static TableContentIdentification BuildContainingClassNameColumn()
        {
            TableContentIdentification column = TableContentIDFactory.GetTissueCategoryColumn();
            column.SetIndexLabel(TableContentIDFactory.ContainingClassName);
            return column;
        }

        public static TableContentIdentification BuildIDColumn(string heading)
        {
            TableContentIdentification column = TableContentIDFactory.GetIdColumn(heading);
            column.SetIndexLabel(TableContentIDFactory.IdName);
            return column;
        }

        /// <summary>
        /// The column naming each row's region; bound to the RegionName property.
        /// </summary>
        protected static TableContentIdentification BuildRegionNameColumn()
        {
            TableContentIdentification column = TableContentIDFactory.GetRegionNameColumn();
            column.SetIndexLabel("RegionName");
            return column;
        }

        protected static IEnumerable<TableContentIdentification> BuildPositionColumns(string prefix, Dictionary<TableContentIDFactory.PositionStatsType, string> stats, CoordinateSpace space)
        {
            var columns = new List<TableContentIdentification>();
            foreach (var stat in stats.Keys)
            {
                TableContentIdentification column = TableContentIDFactory.GetPositionColumn(prefix, stat, space);
                column.SetIndexLabel(stats[stat]);
                columns.Add(column);
            }
            return columns;
        }

        protected static IEnumerable<TableContentIdentification> BuildShapeColumns(string prefix, Dictionary<TableContentIDFactory.ShapeStatsType, string> stats, CoordinateSpace space)
        {
            var columns = new List<TableContentIdentification>();
            foreach (var stat in stats.Keys)
            {
                TableContentIdentification column = TableContentIDFactory.GetShapeColumn(prefix, stat, space);
                column.SetIndexLabel(stats[stat]);
                columns.Add(column);
            }
            return columns;
        }

        /// <summary>
        /// One column per component and statistic, components outermost; the index label is the
        /// statistic's label followed by the component's id.
        /// </summary>
        protected static IEnumerable<TableContentIdentification> BuildComponentColumns(string prefix, Dictionary<TableContentIDFactory.ComponentStatsType, string> stats, SharedRowData sharedData)
        {
            var columns = new List<TableContentIdentification>();
            if (sharedData == null || sharedData.AllComponents == null)
                return columns;
            foreach (string component in sharedData.AllComponents)
            {
                foreach (var stat in stats.Keys)
                {
                    TableContentIdentification column = TableContentIDFactory.GetComponentColumn(prefix, stat, component, sharedData.Units);
                    column.SetIndexLabel(stats[stat] + sharedData.GetIDForComponent(component));
                    columns.Add(column);
                }
            }
            return columns;
        }
    }
}
