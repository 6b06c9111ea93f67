/*
 * Splits each brightfield field row into tiles and feeds them to a single row builder through one
 * queue registered under a fixed band key. RecordRow throttles on that key first, then adds every
 * tile it produces.
 */
using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using PelbeTor;
using static Dralaren.Acquisition.Instrument;
using Scanner.Data;

namespace Lego.Data
{
  public class BufferedRowTiffCreatorBF : BufferedTiffCreatorBase<FieldRow>
  {
    int m_fieldWidth;
    int m_fieldHeight;

    public BufferedRowTiffCreatorBF(Protocol protocol, PelbeTorInfo info, int fieldHeight, IArrayPool<byte> arrayPool, int throttleRowLimit = 1) : base(protocol, arrayPool)
    {
      // The tile height RecordRow uses is a quarter of fieldHeight, so 2048 gives 512; heights
      // that are not a multiple of 4 are rejected.
      m_fieldHeight = fieldHeight / 4; 

      if (fieldHeight % 4 != 0)
        throw new ArgumentException(TextLookup.GetKeyString(-824910332));

      var tileSize = info.TileSize;
      // Row tiles span the builder's full tile width.
      m_fieldWidth = tileSize.Width;

      // throttle to a certain size; pad the queue size so there's just a bit of a buffer
      ThrottleQueueLimit = throttleRowLimit * 4;

      var bandQueue = new WaitableQueue<FieldRow>();
      m_bandTable[TextLookup.GetKeyString(-824910085)] = bandQueue;

      Builders = new List<IPelbeTorBuilder>
      {
        new PelbeTorBuilder(info, bandQueue)
      };
    }

    public void RecordRow(FieldRow row)
    {
      ThrottleQueue(TextLookup.GetKeyString(-824910085));

      FieldRow lastTile = default(FieldRow);
      // The row is wrapped as a one-element array and tiled with the protocol's scan binning.
      var rows = new TileRowSource(new[] { row }, new System.Drawing.Size(m_fieldWidth, m_fieldHeight), Protocol.ScanResolution.Binning);
      foreach (var tile in rows)
      {
        lastTile = tile;
        m_bandTable[TextLookup.GetKeyString(-824910085)].AddOne(lastTile);
      }
    }
  }
}
