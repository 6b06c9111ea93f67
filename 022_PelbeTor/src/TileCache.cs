/*
 * Caches tile byte arrays in a most-recently-used cache of the given depth, keyed by pyramid
 * layer, tile and band indices.
 */
namespace PelbeTor
{
	public class TileCache : MruCacheWithIndexedAccess<byte[]>
	{
		public TileCache(int depth) : base(depth)
		{
		}

		public void Store(int pyramidLayerNdx, int tileNdx, int bandNdx, byte[] data)
		{
			StoreImpl(pyramidLayerNdx, tileNdx, bandNdx, data);
		}

		public byte[] Retrieve(int pyramedLayerNdx, int tileNdx, int bandNdx)
		{
			return RetrieveImpl(pyramedLayerNdx, tileNdx, bandNdx);
		}
	}
}
