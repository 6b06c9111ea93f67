/*
 * Writes scanned image bands into one TIFF result through a background assembler. Each band has
 * its own waitable queue, keyed by band name, that derived classes fill while builders consume
 * from it. Overview and label images are copied in through the setters, and Prepare then passes
 * the current arrays and the builder list to a new assembler and starts it. Finish and Dispose put
 * a null into every queue as an end marker. Finish then waits for the assembler's task, unless the
 * run was cancelled.
 */
using System;
using System.Collections.Generic;

using FenteRia;

using PelbeTor;

namespace Scanner.Data
{
	public abstract class BufferedTiffCreatorBase<FieldRasterType> : IDisposable where FieldRasterType : class, IDisposable
	{


		#region Declarations

		/// <summary>
		/// Keyed by band name and filled by derived classes; Dispose sets it to null, so the object
		/// cannot be used after Dispose.
		/// </summary>
		protected Dictionary<string, WaitableQueue<FieldRasterType>> m_bandTable = new Dictionary<string, WaitableQueue<FieldRasterType>>();

		List<IPelbeTorBuilder> builders;
		byte[] overviewImage;
		PelbeTorInfo overviewInfo;
		byte[] labelImage;
		PelbeTorInfo labelInfo;
		int throttleQueueLimit;
		Protocol protocol;
		IArrayPool<byte> arrayPool;
		bool omitHashCalculation;
		PelbeTorDirectToFileAssembler assembler;
		#endregion // Declarations

		protected BufferedTiffCreatorBase(Protocol protocol, IArrayPool<byte> pool)
		{
			Protocol = protocol;
			ArrayPool = pool;
		}


		/// <summary>
		/// The assembler exists only from Prepare until Dispose, so reading Errors outside that
		/// window throws NullReferenceException.
		/// </summary>
		public AggregateException Errors => assembler.Errors;

		#region properties

		protected List<IPelbeTorBuilder> Builders { get => builders; set => builders = value; }

		protected byte[] OverviewImage { get => overviewImage; private set => overviewImage = value; }

		protected PelbeTorInfo OverviewInfo { get => overviewInfo; private set => overviewInfo = value; }

		protected byte[] LabelImage { get => labelImage; private set => labelImage = value; }

		protected PelbeTorInfo LabelInfo { get => labelInfo; private set => labelInfo = value; }

		protected int ThrottleQueueLimit { get => throttleQueueLimit; set => throttleQueueLimit = value; }

		protected Protocol Protocol { get => protocol; private set => protocol = value; }

		protected IArrayPool<byte> ArrayPool { get => arrayPool; private set => arrayPool = value; }

		public bool OmitHash { get => omitHashCalculation; protected set => omitHashCalculation = value; }
		
		#endregion // properties
		/// <summary>
		/// Buffer.BlockCopy flattens the 3D array in row-major order into a new buffer, so a
		/// 10x20x3 image becomes 600 bytes and later edits to the caller's array do not reach it;
		/// call this before Prepare for the image to be included.
		/// </summary>
		public void SetOverview(byte[,,] image, PelbeTorInfo info)
		{
			OverviewImage = new byte[image.Length];
			Buffer.BlockCopy(image, 0, OverviewImage, 0, OverviewImage.Length);
			OverviewInfo = info;
		}

		public void SetLabelImage(byte[,,] image, PelbeTorInfo info)
		{
			LabelImage = new byte[image.Length];
			Buffer.BlockCopy(image, 0, LabelImage, 0, LabelImage.Length);
			LabelInfo = info;
		}

		/// <summary>
		/// Blocks the producing thread, polling every 10 ms with no timeout, and returns only once
		/// the queue holds no more items than ThrottleQueueLimit. With a limit of 5 and 8 queued,
		/// it waits until the count drops to 5. An unknown band name throws KeyNotFoundException.
		/// </summary>
		protected void ThrottleQueue(string bandName)
		{
			WaitableQueue<FieldRasterType> queue = m_bandTable[bandName];
			if (queue.Count > ThrottleQueueLimit)
			{
				Log.TraceDebug("Processor too busy for {0} count={1}", bandName, queue.Count);
				while (queue.Count > ThrottleQueueLimit)
					System.Threading.Thread.Sleep(10);
			}
		}


		public void Prepare(string resultPath)
		{
			// OmitHash is read only here, so it must be set before Prepare to have any effect.
			assembler = new PelbeTorDirectToFileAssembler() { OmitHashCalculation = OmitHash };

			// queue.Builder is dependent on OverviewImage etc. having been set since
			//  its thread will already be running, but we don't want to analyze the
			//  next data set before we've reset those fields; so, pass in references
			assembler.Initialize(Builders, OverviewImage, OverviewInfo,
								   LabelImage, LabelInfo, resultPath);
			Action<Mango.Tiff.Tiff> postAction = PelbeTorDirectToFileAssembler.MakeJPEGPostAction(this.Protocol.JPEGQuality);
			assembler.Start(postAction);
		}

		public void Finish(bool cancel)
		{
			System.Threading.Tasks.Task task = null;

			// The assembler is told about the cancel before the end markers are queued.
			if (cancel)
				assembler.PrepareToCancel();
			foreach (WaitableQueue<FieldRasterType> q in m_bandTable.Values)
				q.AddOne(null); // tell builders to finish

			try
			{
				// Exceptions from finishing or waiting are logged, not rethrown. When cancelling,
				// the returned task is not awaited.
				task = assembler.Finish(cancel);
				if (!cancel)
				{
					Log.TraceInformation("Waiting for TiffBackgroundSaver to exit");
					if (task != null)
						task.Wait();
				}
			}
			catch (Exception e)
			{
				Log.TraceError("Error in Finishing", e);
			}
		}

		/// <summary>
		/// Each queue gets another null end marker before it is disposed. An exception in that loop
		/// is logged, and the images and assembler are still released afterwards.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (m_bandTable != null)
				{
					foreach (WaitableQueue<FieldRasterType> queue in m_bandTable.Values)
					{
						queue.AddOne(null);
						queue.Dispose();
					}
					m_bandTable.Clear();
					m_bandTable = null;
				}
			}
			catch (Exception e)
			{
				Log.TraceError("Error in Dispose", e);
			}

			OverviewImage = null;
			LabelImage = null;

			assembler?.Dispose();
			assembler = null;
		}
	}
}
