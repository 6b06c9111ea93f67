/*
 * Builds unmixed bands of a tile, each a weighted sum of input band images. The weights and source
 * plane names come from an UnmixingDescription keyed by channel name. The constructor maps band
 * index to channel name and back. UnmixTileList runs UnmixSingleTile for every band in order,
 * using the word variant when the first frame has more than 8 bits per sample.
 */
using Cyvirel.ImageMath;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PelbeTor
{
  public class TileUnmixer
  {
    private readonly string[] m_channels;
    private readonly bool m_isWord;
    private readonly Dictionary<string, int> m_ndxLookup;
    private readonly UnmixingDescription m_unmixingInfo;

    public TileUnmixer(UnmixingDescription unmixInfo, DRALARENSlideInfo slideInfo)
    {
      m_unmixingInfo = unmixInfo;
      m_isWord = (slideInfo.FrameInfo[0].BitsPerSample > 8);
      var numChannels = slideInfo.NumberOfBands;
      m_channels = new string[numChannels];
      m_ndxLookup = new Dictionary<string, int>();
      for (var i = 0; i < numChannels; i++)
      {
        // If two bands share a name, the later index wins in m_ndxLookup.
        var frameIdx = slideInfo.GetFrameIndex(0, i);
        m_channels[i] = slideInfo.FrameInfo[frameIdx].Name;
        m_ndxLookup[m_channels[i]] = i;
      }

      // Just try to trigger exception on bad unmixing info.
      var firstWeights = m_unmixingInfo[m_channels[0]].Select(item => m_ndxLookup[item.Plane]).ToArray();
    }

    public List<byte[]> UnmixTileList(List<byte[]> tileList)
    {
      // Both checks compare against the band count; the second can only differ when duplicate
      // channel names shrank the lookup.
      if (tileList.Count != m_channels.ToList().Count)
      {
        throw new Exception("Requested unmixing of tile list with a number of channels different from what was expected.");
      }

      if (tileList.Count != m_ndxLookup.Count)
      {
        throw new Exception("Serious oops, internal state confused during unmixing.");
      }

      var unmixedTiles = new List<byte[]>();
      // Output order matches input band order.
      for (var bandNdx = 0; bandNdx < tileList.Count; bandNdx++)
      {
        var unmixed = UnmixSingleTile(tileList, bandNdx);
        unmixedTiles.Add(unmixed);
      }

      return unmixedTiles;
    }

    public byte[] UnmixSingleTile(List<byte[]> tileList, int bandNdx)
    {
      var inputs = m_unmixingInfo[m_channels[bandNdx]];
      // E.g. inputs [("A", 0.9), ("B", -0.1)] give the tiles at A's and B's band indices and
      // weights [0.9, -0.1]. An unknown plane name throws from the dictionary, and a band with no
      // description throws ArgumentException.
      var srcNdxs = inputs.Select(v => m_ndxLookup[v.Plane]).ToArray();
      var srcImages = srcNdxs.Select(v => tileList[v]).ToArray();
      var weightAry = inputs.Select(ndx => ndx.Weight).ToArray();

      // It starts null and is passed by ref for PixelMath to fill.
      byte[] result = null;
      if (m_isWord)
      {
        PixelMath.UnmixPlanesAsWord(ref result, srcImages, weightAry);
      }
      else
      {
        PixelMath.UnmixPlanes(ref result, srcImages, weightAry);
      }
      return result;
    }


  }
}
