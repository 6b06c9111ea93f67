/*
 * Feeds field-based scan data into the base class's band queues. The constructor creates one queue
 * and one builder for each band info and registers the queue under the band's name. RecordRow
 * rejects unknown bands, throttles the band's queue, and then enqueues the rows that Split builds
 * from the tile list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using FenteRia;

using Mango.Data;

using PelbeTor;
using Field = PelbeTor.Field;

namespace Scanner.Data
{
	public class BufferedTiffCreatorFL : BufferedTiffCreatorBase<FieldRow>
	{
		/// <summary>
		/// Sample type for every Field built; its byte size comes from DataExtensionHelper.
		/// </summary>
		TypeCode resultDataType;

		public BufferedTiffCreatorFL(Protocol protocol, IEnumerable<PelbeTorInfo> bandInfoList, IArrayPool<byte> arrayPool,
			TypeCode resultDataType, int throttleQueueLimit) : base(protocol, arrayPool)
		{
			this.resultDataType = resultDataType;

			Builders = new List<IPelbeTorBuilder>();
			foreach (PelbeTorInfo info in bandInfoList)
			{
				WaitableQueue<FieldRow> queue = new WaitableQueue<FieldRow>();
				m_bandTable[info.Name] = queue;
				Builders.Add(new PelbeTorBuilder(info, queue));
			}

			ThrottleQueueLimit = throttleQueueLimit;
		}

		public void RecordRow(string bandName, List<ImageTile<byte[]>> images)
		{
			if (!m_bandTable.ContainsKey(bandName))
			{
				throw new KeyNotFoundException(string.Format("No image data queue found for band {0}", bandName));
			}
			// Throttling happens before enqueuing, so a call can push the queue above the limit by
			// the rows it adds, here exactly one.
			ThrottleQueue(bandName);
			FieldRow row;
			foreach (FieldRow theRow in Split(images))
			{
				row = theRow;

				m_bandTable[bandName].AddOne(row);
			}
		}

		// For field rows, each ImageTile is a field
		IEnumerable<FieldRow> Split(List<ImageTile<byte[]>> images)
		{
			// Each tile becomes one Field that uses its Extent for both extent arguments. Split
			// always returns exactly one row, so an empty tile list still yields one row with zero
			// fields.
			int bytesPerSample = DataExtensionHelper.BytesPerSample(resultDataType);
			List<Field> fields = images.Select(image =>
				new Field(image.Image, image.Extent, image.Extent, 1, bytesPerSample, resultDataType, ArrayPool)
			).ToList();
			return new List<FieldRow>() { new FieldRow(fields) };
		}
	}
}
