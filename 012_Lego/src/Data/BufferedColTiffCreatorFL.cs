/*
 * Buffers fluorescence columns per band: the constructor creates one queue per band name and one
 * column builder reading it. RecordColumn checks that the band exists and calls the base throttle
 * on that band. It then turns the band's image tiles into a single column of fields and queues it
 * for that band's builder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using PelbeTor;
using static Dralaren.Acquisition.Instrument;
using Mango.Data;
using Mango.Serialization;
using Scanner.Data;
using Field = PelbeTor.Field;

namespace Lego.Data
{
  public class BufferedColTiffCreatorFL : BufferedTiffCreatorBase<FieldColumn>
  {
    /// <summary>
    /// Sample type of every field that is built; its byte size sets each field's sample size.
    /// </summary>
    TypeCode m_resultDataType;

    public BufferedColTiffCreatorFL(Protocol protocol, IEnumerable<PelbeTorInfo> bandInfoList, IArrayPool<byte> arrayPool, TypeCode resultDataType, int throttleQueueLimit, bool omitHash)
      : base(protocol, arrayPool)
    {
      m_resultDataType = resultDataType;
      OmitHash = omitHash;
      Builders = new List<IPelbeTorBuilder>();
      foreach (var bandInfo in bandInfoList)
      {
        var bandQueue = new WaitableQueue<FieldColumn>();
        m_bandTable[bandInfo.Name] = bandQueue;
        Builders.Add(new PelbeTorColBuilder(bandInfo, bandQueue));
      }
      // throttle to a certain size
      ThrottleQueueLimit = throttleQueueLimit;
    }

    public void RecordColumn(string bandName, List<ImageTile<byte[]>> images)
    {
      // Unknown band names fail here, before any throttling or queueing.
      if (!m_bandTable.ContainsKey(bandName))
        throw new KeyNotFoundException(string.Format(TextLookup.GetKeyString(-824910107), bandName));

      ThrottleQueue(bandName);

      FieldColumn lastTile = default(FieldColumn);
      foreach (var tile in ColFromImageTiles(images))
      {
        lastTile = tile;
        m_bandTable[bandName].AddOne(lastTile);
      }
    }

    private IEnumerable<FieldColumn> ColFromImageTiles(List<ImageTile<byte[]>> images)
    {
      var imageSampleSize = m_resultDataType.BytesPerSample();
      var fields = images.Select(im => new Field(im.Image, im.Extent, im.Extent, 1, imageSampleSize, m_resultDataType, ArrayPool)).ToList();
      var currCell = new FieldColumn(fields);
      // Always yields exactly one column, holding one field per image in image order.
      return new List<FieldColumn>() { currCell };
    }
  }
}
