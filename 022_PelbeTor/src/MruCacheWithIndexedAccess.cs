using System.Collections.Generic;
using System.Linq;

namespace PelbeTor
{ 
    // A class for managing an ordinary MRU stack of arbitrary depth, keyed by
    // pyramid layer, tile, and band indices.
    public class MruCacheWithIndexedAccess<T> where T : class
    {
        private int cacheDepth;

        /// <summary>
        /// The list order is the recency order; its last entry is evicted first.
        /// </summary>
        List<string> keys = new List<string>(); // Stores the keys, most recently used first.

        private Dictionary<string, T> sharedMemCache = new Dictionary<string, T>();


        protected MruCacheWithIndexedAccess(int depth)
        {
            this.cacheDepth = depth;
        }

        public int Depth { get { return cacheDepth; } }

        protected void StoreImpl(int pyramidLayerNdx, int tileNdx, int bandNdx, T val)
        {
            // A depth of zero turns the cache off: stores are dropped and lookups always miss.
            if (cacheDepth == 0) return;

            string key = keyBuilder(pyramidLayerNdx, tileNdx, bandNdx);
            // Removing the existing key first means a re-store of the same key counts as a
            // refresh, not a new entry, so nothing is evicted for it.
            keys.Remove(key);
            
            // The stack is about to overflow, so remove the bottom element
            // and its key from the MRU stack.
            if (keys.Count == cacheDepth)
            {
                string lastKey = keys.Last();
                keys.RemoveAt(cacheDepth - 1);
                sharedMemCache.Remove(lastKey);
            }

            sharedMemCache[key] = val;
            keys.Insert(0, key);
        }

        protected T RetrieveImpl(int pyramedLayerNdx, int tileNdx, int bandNdx)
        {
            if (cacheDepth == 0) return null; 
            
            string key = keyBuilder(pyramedLayerNdx, tileNdx, bandNdx);

            // If the desired artifact is unavailable ...
            if (!sharedMemCache.ContainsKey(key))
            {
                return null;
            }


            
            // A hit moves the key to the front, so reads also keep entries alive; this costs
            // linear time in the depth.
            keys.Remove(key);
            keys.Insert(0, key);
            return sharedMemCache[key];

        }

        public void Clear()
        {
            sharedMemCache.Clear();
            keys.Clear();
        }

        private string keyBuilder(int a, int b, int c)
        {
            // Underscores keep keys distinct, e.g. (1,23,4) gives "1_23_4" and (12,3,4) gives
            // "12_3_4".
            return string.Format("{0}_{1}_{2}", a, b, c);
        }
    }
}
