/*
 * Splits each brightfield field column into tiles and feeds them to a single column builder
 * through one shared queue. The constructor registers that queue under a fixed band key and gives
 * the same queue to the builder, so every tile RecordCol adds reaches that builder in order.
 * RecordCol calls the base throttle on that key before it adds any tile.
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
  public class BufferedColTiffCreatorBF : BufferedTiffCreatorBase<FieldColumn>
  {
    System.Drawing.Size m_tileSize;
    int m_fieldHeight;

    public BufferedColTiffCreatorBF(Protocol protocol, PelbeTorInfo info, int fieldWidth, IArrayPool<byte> arrayPool, int throttleRowLimit = 1) : base(protocol, arrayPool)
    {
      // The tile width RecordCol uses is a quarter of fieldWidth, so 2048 gives 512; widths that
      // are not a multiple of 4 are rejected.
      m_fieldHeight = fieldWidth / 4;
      if (fieldWidth % 4 != 0)
        throw new ArgumentException(TextLookup.GetKeyString(-824910127));

      m_tileSize = info.TileSize;

      // pad the queue size so there's just a bit of a buffer
      ThrottleQueueLimit = throttleRowLimit * 4;

      var bandQueue = new WaitableQueue<FieldColumn>();
      m_bandTable[TextLookup.GetKeyString(-824910085)] = bandQueue;

      Builders = new List<IPelbeTorBuilder>
        {
          new PelbeTorColBuilder(info, bandQueue)
        };
    }

    public void RecordCol(FieldColumn col)
    {
      ThrottleQueue(TextLookup.GetKeyString(-824910085));

      FieldColumn lastTile = default(FieldColumn);
      var cols = new TileColumnSource(new[] { col }, new System.Drawing.Size(m_fieldHeight, m_tileSize.Height), Protocol.ScanResolution.Binning);
      foreach (var tile in cols)
      {
        lastTile = tile;
        m_bandTable[TextLookup.GetKeyString(-824910085)].AddOne(lastTile);
      }
    }
  }
}
