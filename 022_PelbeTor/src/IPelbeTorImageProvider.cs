/*
 * Disposable pixel source addressed by pyramid layer, tile and band: tiles or whole layers as
 * bytes in raw and plain forms, an in-place buffer fill, overview, label and thumbnail arrays, and
 * per-band data for a virtual tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FenteRia;

namespace PelbeTor
{
   public interface IPelbeTorImageProvider : IDisposable
   {
      byte[] GetTile(int pyramidLayerNdx, int tileNdx, int bandNdx);
      byte[] GetImage(int pyramidLayerNdx, int bandNdx);
      byte[] GetRawTile(int pyramidLayerNdx, int tileNdx, int bandNdx);
      byte[] GetRawImage(int pyramidLayerNdx, int bandNdx);
      void ReadTileIntoBuffer(ref byte[] buf, int pyramidLayerNdx, int tileNdx, int bandNdx);
      byte[,,] GetOverviewImage();
      byte[,,] GetLabelImage();
      byte[,,] GetThumbnail();

      List<byte[]> GetStripOrTileByteData(VirtualTileLocation virtualTileLocation,
                                          IEnumerable<int> bandIndices);
   }
}
