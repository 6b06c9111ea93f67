namespace Mango.Data
{
    public partial class SnapshotVan
    {
        /// <summary>A van whose first cart holds the cube of the given source.</summary>
        public SnapshotVan(ICubeSource cubeSource) : this(new DataCart(cubeSource)) { }

        /// <summary>A van starting with the given cart.</summary>
        public SnapshotVan(DataCart cart) : this()
        {
            AddCart(cart);
        }
    }
}
