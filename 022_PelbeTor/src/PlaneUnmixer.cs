/*
 * Produces unmixed band data for a tile or a striped plane: the requested band is computed from
 * the raw data of every band at that location. Raw data comes from two delegates supplied by the
 * owner. Tiled requests use the shared TileCache for results and keep only the current tile's raw
 * bands in a local array. Striped requests keep raw planes and unmixed results per band, and both
 * caches reset whenever the requested layer changes.
 */
using System;
using System.Collections.Generic;

namespace PelbeTor
{
    public class PlaneUnmixer
    {
        Func<int, int, int, byte[]> RetrieveRawTileFunc { get; }
        Func<int, int, byte[]> RetrieveRawStippedFunc { get; }

        TileCache TileCache { get; set; }
        
        string[] m_bandNames;
        Dictionary<string, int> m_bandNameToIndex;
        UnmixingDescription m_unmixInfo;

        /// <summary>
        /// Identify the single tile whose raw bands sit in m_rawTileCache; -1 makes the first tile
        /// request allocate that array.
        /// </summary>
        int m_layerNdxCur = -1;
        int m_tileNdxCur = -1;

        /// <summary>
        /// Unmixed planes are keyed by band only and hold results for the current striped layer.
        /// </summary>
        Dictionary<int, byte[]> m_unmixedStripResultCache;
        /// <summary>
        /// Raw planes are keyed by band only as well; they are dropped when the striped layer changes.
        /// </summary>
        byte[][] m_rawStripCache;
        /// <summary>
        /// -1 makes the first striped request reset the striped caches and record its layer.
        /// </summary>
        int m_stripLayerNdxCur = -1;

        byte[][] m_rawTileCache;
        TileUnmixer m_unmixer;

        public PlaneUnmixer(UnmixingDescription unmixInfo, TileCache cache, DRALARENSlideInfo slideInfo, Func<int, int, int, byte[]> retrieveRawTileFunc, Func<int, int, byte[]> retrieveRawStripedFunc)
        {
            TileCache = cache;

            RetrieveRawTileFunc = retrieveRawTileFunc;

            RetrieveRawStippedFunc = retrieveRawStripedFunc;

            m_unmixInfo = unmixInfo;

            int bands = slideInfo.NumberOfBands;
            m_bandNames = new string[bands];

            m_bandNameToIndex = new Dictionary<string, int>();

            m_unmixedStripResultCache = new Dictionary<int, byte[]>();
            m_rawStripCache = new byte[bands][];

            for (int band = 0; band < bands; band++)
            {
                // Band names are read from layer 0's frames; if two bands share a name, the
                // dictionary keeps the later band's index.
                m_bandNames[band] = slideInfo.FrameInfo[slideInfo.GetFrameIndex(0, band)].Name;
                m_bandNameToIndex[m_bandNames[band]] = band;
            }

            m_unmixer = new TileUnmixer(unmixInfo, slideInfo);
        }

        /// <summary>
        /// Unmixes and caches the given tile
        /// </summary>
        /// <param name="pyramidLayerNdx"></param>
        /// <param name="tileNdx"></param>
        /// <param name="bandNdx"></param>
        /// <returns></returns>
        public byte[] ReadAndCacheTile(int pyramidLayerNdx, int tileNdx, int bandNdx)
        {
            // A hit in the shared cache returns at once, without reading any raw data.
            byte[] cached = TileCache.Retrieve(pyramidLayerNdx, tileNdx, bandNdx);
            if (cached != null) return cached;


            List<byte[]> bandData = new List<byte[]>();

            // All bands are gathered because the unmixed band depends on each of them. Requesting
            // bands 0, 1 and 2 of one tile in turn reads each raw band only once, since
            // RetrieveRawCachedTile keeps the current tile.
            for (int i = 0; i < m_bandNames.Length; i++)
            {
                bandData.Add(this.RetrieveRawCachedTile(pyramidLayerNdx, tileNdx, i));
            }

            byte[] result = m_unmixer.UnmixSingleTile(bandData, bandNdx);

            TileCache.Store(pyramidLayerNdx, tileNdx, bandNdx, result);
            return result;
        }

        public byte[] FillStripedImage(int pyramidLayerNdx, int bandNdx)
        {
            // Switching layers drops both striped caches, so returning to an earlier layer reads
            // and unmixes it again.
            if (pyramidLayerNdx != m_stripLayerNdxCur)
            {
                m_unmixedStripResultCache.Clear();
                m_rawStripCache = new byte[m_bandNames.Length][];
                m_stripLayerNdxCur = pyramidLayerNdx;
            }
            if (m_unmixedStripResultCache.ContainsKey(bandNdx)) return m_unmixedStripResultCache[bandNdx];

            List<byte[]> bandData = new List<byte[]>();
            for (int band = 0; band < m_bandNames.Length; band++)
            {
                bandData.Add(this.RetrieveRawCachedStripedImage(pyramidLayerNdx, band));
            }

            // Striped results are kept in the local dictionary, not in the shared TileCache.
            byte[] result = m_unmixer.UnmixSingleTile(bandData, bandNdx);
            m_unmixedStripResultCache[bandNdx] = result;
            return result;
        }

        /// <summary>
        /// Retrieves and caches the given raw tile
        /// </summary>
        /// <param name="layerNdx"></param>
        /// <param name="tileNdx"></param>
        /// <param name="bandNdx"></param>
        /// <returns></returns>
        byte[] RetrieveRawCachedTile(int layerNdx, int tileNdx, int bandNdx)
        {
            // Only one tile's raw bands are held; asking for another tile or layer discards them.
            if (layerNdx != m_layerNdxCur || tileNdx != m_tileNdxCur)
            {
                m_rawTileCache = new byte[m_bandNames.Length][];
                m_tileNdxCur = tileNdx;
                m_layerNdxCur = layerNdx;
            }

            // Get tile data from DRALAREN file if it's not already in the local cache
            if (m_rawTileCache[bandNdx] == null)
                m_rawTileCache[bandNdx] = RetrieveRawTileFunc(layerNdx, tileNdx, bandNdx);

            return m_rawTileCache[bandNdx];
        }

        byte[] RetrieveRawCachedStripedImage(int pyramidLayerNdx, int bandNdx)
        {
            // This relies on FillStripedImage clearing m_rawStripCache on a layer change, so a
            // non-null entry always belongs to pyramidLayerNdx.
            if (m_rawStripCache[bandNdx] == null)
                m_rawStripCache[bandNdx] = RetrieveRawStippedFunc(pyramidLayerNdx, bandNdx);

            return m_rawStripCache[bandNdx];
        }
    }
}
