namespace PelbeTor
{
    /// <summary>
    /// Class that caches recently read rendered tiles, indexed by pyramid layer and by the ordinal number of the tile within that layer.
    /// </summary>
    public class RenderedTileCache : MruCacheWithIndexedAccess<byte[]>
    {
        public RenderedTileCache(int depth) : base(depth)
        {
        }

        public void Store(int pyramidLayerNdx, int tileNdx, byte[] data)
        {
            // The band slot is fixed at 0, since rendered tiles are not stored per band.
            StoreImpl(pyramidLayerNdx, tileNdx, 0, data);
        }

        public byte[] Retrieve(int pyramidLayerNdx, int tileNdx)
        {
            return RetrieveImpl(pyramidLayerNdx, tileNdx, 0);
        }
    }
}
