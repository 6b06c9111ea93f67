namespace Mango.Data
{
    // Serializer keys.
    public partial class Region
    {
        private const string VERSION_KEY = "Version";
        private const string BITMASK_KEY = "Bitmask";
        private const string BORDERWIDTH_KEY = "Borderwidth";
        private const string IMMUTABLE_KEY = "Immutable";
        private const string MOVEABLE_KEY = "Moveable";
        private const string PERIMETER_KEY = "Perimeter";
        private const string BOUNDING_KEY = "Bounding";
        private const string SELECTED_KEY = "Selected";
        private const string XTRA_EDGE_KEY = "XtraEdge";
    }
}
