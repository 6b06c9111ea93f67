namespace Mango.Data
{
    // Serializer keys.
    public partial class TMACore
    {
        private const string versionKey = "Version";
        private const string rowKey = "Row";
        private const string columnKey = "Column";
        private const string sectorKey = "Sector";
        private const string rectangleKey = "Rectangle";
    }
}
