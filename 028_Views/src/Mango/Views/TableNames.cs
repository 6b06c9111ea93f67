namespace Mango.Views
{
    /// <summary>
    /// Names of the sub-tables that group statistic columns.
    /// </summary>
    internal static class TableIDs
    {
        internal static class PositionStats
        {
            public const string SubTableName = "Position";
        }

        internal static class ShapeStats
        {
            public const string SubTableName = "Shape";
        }
    }

    /// <summary>
    /// Compartment name given to the columns that hold a cell's location.
    /// </summary>
    internal static class DataConstants
    {
        public const string ColumnNames_Location = "Location";
    }

    /// <summary>
    /// Tag of the component statistic that counts the objects positive for each component.
    /// </summary>
    internal static class AqNaming
    {
        public const string CxPositivePerComponent = "PositivePerComponent";
    }
}
