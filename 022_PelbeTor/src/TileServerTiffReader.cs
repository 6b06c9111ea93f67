/*
 * Puts an in-process memory cache in front of the base reader's GetImage, keyed by full file path,
 * pyramid layer and band, so a repeated request returns the stored array instead of reading again.
 */
using System;
using System.IO;
using Microsoft.Extensions.Caching.Memory;


namespace PelbeTor
{
  public class TileServerTiffReader : PelbeTorReader
  {
    private IMemoryCache memCache;
    private string fName;
    private string keySeparator = "_@!@_";

    public TileServerTiffReader(string path, IMemoryCache memoryCache) : base(path, 0)
    {
      fName = Path.GetFullPath(path);
      memCache = memoryCache;
    }

    public override byte[] GetImage(int pyramidLayerNdx, int bandNdx)
    {
      if (pyramidLayerNdx < 0 || bandNdx < 0)
      {
        throw new ArgumentOutOfRangeException("All requested indices must be nonnegative.");
      }

      byte[] image = null;
      // E.g. layer 2, band 0 gives "<full path>_@!@_2_@!@_0".
      var cacheKey = fName + keySeparator + pyramidLayerNdx.ToString() + keySeparator + bandNdx.ToString();
      if (!memCache.TryGetValue(cacheKey, out image))
      {
        image = base.GetImage(pyramidLayerNdx, bandNdx);
        // High priority only makes compaction remove it later; no expiration is set.
        var cacheEntryOptions = new MemoryCacheEntryOptions().SetPriority(CacheItemPriority.High);
        memCache.Set(cacheKey, image, cacheEntryOptions);
      }

      return image;
    }
  }
}
