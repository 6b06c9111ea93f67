using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition.Impl
{
	public unsafe partial class HamamatsuSensor
	{
		// DCAM string and property ids.
		private const int DcamIdStrCameraId = 0x04000102;
		private const int DcamIdStrModel = 0x04000104;
		private const int DcamIdStrCameraVersion = 0x04000105;
		private const int DcamIdStrDriverVersion = 0x04000106;
		private const int DcamIdPropExposureTime = 0x001F0110;
		private const int DcamIdPropBinning = 0x00401110;
		private const int DcamIdPropImageWidth = 0x00420210;
		private const int DcamIdPropImageHeight = 0x00420220;
		private const int DcamIdPropImageRowBytes = 0x00420230;
		private const int DcamIdPropImageFrameBytes = 0x00420240;

		private const int DcamWaitCapEventFrameReady = 0x0002;
		private const int DcamErrNoCamera = unchecked((int)0x80000206);

		/// <summary>The depth SetBitDepth puts to the camera; 8-bit images take its top 8 bits.</summary>
		private const int NativeBits = 12;

		/// <summary>How long GetNextFrame waits for a frame unless TimeoutTimeMs is set.</summary>
		private const int DefaultTimeoutMs = 10000;

		private uint m_allocatedBufferCount;
		private int m_rowBytes;

		public HamamatsuSensor()
			: base("HamamatsuSensor")
		{
			m_devHandle = BadDeviceHandle;
			m_devWaitHandle = null;
			m_waitHandleLock = new object();
			m_timeoutTimeMs = DefaultTimeoutMs;
			m_triggerInType = TriggerInType.FreeRun;
			InitializeApi();
		}

		/// <summary>
		/// Starts DCAM and counts the cameras. DCAM answers "no camera" when none is attached; that
		/// is a count of zero, not a failure.
		/// </summary>
		private void InitializeApi()
		{
			DCAMAPI_INIT param = default(DCAMAPI_INIT);
			param.size = sizeof(DCAMAPI_INIT);
			DCAMERR err = Methods.dcamapi_init(&param);
			if ((int)err == DcamErrNoCamera)
			{
				Log.TraceInformation("DCAM API found no camera.");
				m_numCameras = 0;
				return;
			}
			ThrowIfFailed(err);
			m_numCameras = (uint)param.iDeviceCount;
			Log.TraceInformation("DCAM API found {0} camera(s).", m_numCameras);
		}

		/// <summary>Throws for a failing DCAM return code (top bit set); success passes.</summary>
		private static void ThrowIfFailed(DCAMERR err)
		{
			if ((int)err < 0)
			{
				throw new ImagingSensorException((HamamatsuSensorError)(int)err);
			}
		}

		protected override void CreateDeviceList(uint deviceCount)
		{
			m_deviceDescriptionList = new List<CameraDescription>();
			for (int index = 0; index < (int)deviceCount; ++index)
			{
				DCAMDEV_OPEN open = default(DCAMDEV_OPEN);
				open.size = sizeof(DCAMDEV_OPEN);
				open.index = index;
				// A camera that will not open (for instance one held by another program) is left out.
				if ((int)Methods.dcamdev_open(&open) < 0)
				{
					Log.TraceWarning("DCAM camera {0} could not be opened.", index);
					continue;
				}
				try
				{
					string model = ReadString(open.hdcam, DcamIdStrModel);
					// Sensor size is the image size unbinned.
					ThrowIfFailed(Methods.dcamprop_setvalue(open.hdcam, DcamIdPropBinning, 1d));
					Point sensorSize = new Point((int)ReadProperty(open.hdcam, DcamIdPropImageWidth),
						(int)ReadProperty(open.hdcam, DcamIdPropImageHeight));
					Log.TraceDebug("Detected camera {0} with serial number {1}.", model, ReadString(open.hdcam, DcamIdStrCameraId));
					m_deviceDescriptionList.Add(new CameraDescription(index,
						ReadString(open.hdcam, DcamIdStrCameraVersion),
						ReadString(open.hdcam, DcamIdStrDriverVersion),
						ReadString(open.hdcam, DcamIdStrCameraId),
						NativeBits, sensorSize, SensorNameOfModel(model), model));
				}
				finally
				{
					ThrowIfFailed(Methods.dcamdev_close(open.hdcam));
				}
			}
			GC.KeepAlive(this);
		}

		/// <summary>The sensor of a camera model: C11440 carries the FL280, C13752 the IMX265.</summary>
		internal static string SensorNameOfModel(string model)
		{
			if (model != null && model.IndexOf("C11440", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return C11440_SENSOR_NAME;
			}
			if (model != null && model.IndexOf("C13752", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return C13752_SENSOR_NAME;
			}
			return "Unknown or unrecognized sensor";
		}

		protected override void ConnectImpl(int devNumber)
		{
			DCAMDEV_OPEN open = default(DCAMDEV_OPEN);
			open.size = sizeof(DCAMDEV_OPEN);
			open.index = m_deviceDescriptionList[devNumber].CameraId;
			ThrowIfFailed(Methods.dcamdev_open(&open));
			m_devHandle = open.hdcam;
			m_buffersAttachedToApi = 0;
			m_acquisitionUnderway = false;
			try
			{
				// A fresh connection runs free until a trigger mode is asked for.
				ConfigureTriggerIn(TriggerInType.FreeRun, 0f);
			}
			catch
			{
				// A camera that cannot be set up is closed again, so the sensor stays unconnected.
				Methods.dcamdev_close(m_devHandle);
				m_devHandle = BadDeviceHandle;
				throw;
			}
			InvalidateSettingsAndExposure();
			GC.KeepAlive(this);
		}

		protected override void CreateDescription(int devNumber)
		{
			CameraDescription d = m_deviceDescriptionList[devNumber];
			m_description = new CameraDescription(d.CameraId, d.FirmwareVersion, d.DriverVersion, d.SerialCode,
				d.NativeBits, d.SensorSize, d.SensorName, d.CameraName);
		}

		protected override float SetExposureTimeMs(float expMs)
		{
			ValidateConnection();
			// DCAM takes seconds and answers with the exposure it actually set.
			double seconds = expMs / 1000.0;
			ThrowIfFailed(Methods.dcamprop_setgetvalue(m_devHandle, DcamIdPropExposureTime, &seconds, 0));
			GC.KeepAlive(this);
			return (float)(seconds * 1000.0);
		}

		public virtual void WaitForLastExposureComplete(int waitMs)
		{
			if (m_acquisitionUnderway)
			{
				WaitForFrames(m_frameCount, waitMs);
				m_acquisitionUnderway = false;
			}
		}

		/// <summary>
		/// Waits for the next frame of the series and returns it, cut to the ROI (binned, 16 bits a
		/// pixel, rows packed).
		/// </summary>
		public virtual IntPtr GetNextFrame()
		{
			if (m_nextImageIndex >= m_frameCount)
			{
				throw new ImagingSensorException("GetNextFrame called but no images are pending.");
			}
			WaitForFrames(m_nextImageIndex + 1, m_timeoutTimeMs);
			byte* frame = (byte*)m_imageBufferList[m_nextImageIndex].Frame;
			CropToRoi(frame, m_rowBytes, m_imageLocation, m_imageSize);
			++m_nextImageIndex;
			GC.KeepAlive(this);
			return new IntPtr(frame);
		}

		protected override void AcquireWordImpl(float expMs, CameraSettings settings, ushort[,] im)
		{
			ushort* frame = AcquireSingleFrame(expMs, settings, im);
			fixed (ushort* dst = im)
			{
				long bytes = (long)im.Length * sizeof(ushort);
				Buffer.MemoryCopy(frame, dst, bytes, bytes);
			}
		}

		protected override void AcquireByteImpl(float expMs, CameraSettings settings, byte[,] im)
		{
			ushort* frame = AcquireSingleFrame(expMs, settings, im);
			int shift = NativeBits - 8;
			fixed (byte* dst = im)
			{
				for (int i = 0; i < im.Length; ++i)
				{
					int v = frame[i] >> shift;
					dst[i] = (byte)(v > 255 ? 255 : v);
				}
			}
		}

		private ushort* AcquireSingleFrame(float expMs, CameraSettings settings, Array im)
		{
			AcquireMultipleFrames(expMs, settings, 1);
			ValidateBufferSize(im);
			IntPtr frame = GetNextFrame();
			WaitForLastExposureComplete(m_timeoutTimeMs);
			return (ushort*)frame;
		}

		/// <summary>
		/// Makes sure nFrames frame buffers of the size the camera now delivers exist, keeping the
		/// ones there when they are enough.
		/// </summary>
		private void AssignBuffers(uint nFrames)
		{
			int frameBytes = (int)ReadProperty(m_devHandle, DcamIdPropImageFrameBytes);
			m_rowBytes = (int)ReadProperty(m_devHandle, DcamIdPropImageRowBytes);
			if (m_imageBufferList != null && (nFrames > m_allocatedBufferCount || frameBytes > m_existingBufSize))
			{
				if (m_buffersAttachedToApi != 0)
				{
					DetachBuffersFromApi();
				}
				ReleaseBuffers();
			}
			if (m_imageBufferList == null)
			{
				Log.TraceDebug("Allocating {0} buffers with {1} bytes per image.", nFrames, frameBytes);
				m_imageBufferList = (FrameBufferSlot*)Marshal.AllocHGlobal((int)nFrames * sizeof(FrameBufferSlot));
				for (uint i = 0; i < nFrames; ++i)
				{
					m_imageBufferList[i].Frame = null;
				}
				m_allocatedBufferCount = nFrames;
				for (uint i = 0; i < nFrames; ++i)
				{
					m_imageBufferList[i].Frame = (void*)Marshal.AllocHGlobal(frameBytes);
				}
				m_existingBufSize = frameBytes;
			}
			GC.KeepAlive(this);
		}

		private void AttachBuffersToApi(uint nFrames)
		{
			DCAMBUF_ATTACH attach = default(DCAMBUF_ATTACH);
			attach.size = sizeof(DCAMBUF_ATTACH);
			attach.iKind = 0;
			attach.buffer = (void**)m_imageBufferList;
			attach.buffercount = (int)nFrames;
			ThrowIfFailed(Methods.dcambuf_attach(m_devHandle, &attach));
			m_buffersAttachedToApi = (ushort)nFrames;
			GC.KeepAlive(this);
		}

		private void ReleaseBuffers()
		{
			if (m_imageBufferList != null)
			{
				for (uint i = 0; i < m_allocatedBufferCount; ++i)
				{
					if (m_imageBufferList[i].Frame != null)
					{
						Marshal.FreeHGlobal((IntPtr)m_imageBufferList[i].Frame);
					}
				}
				Marshal.FreeHGlobal((IntPtr)m_imageBufferList);
			}
			m_imageBufferList = null;
			m_allocatedBufferCount = 0;
			m_existingBufSize = 0;
		}

		private void AssignWaitHandle()
		{
			if (m_devWaitHandle == null)
			{
				DCAMWAIT_OPEN open = default(DCAMWAIT_OPEN);
				open.size = sizeof(DCAMWAIT_OPEN);
				open.hdcam = m_devHandle;
				ThrowIfFailed(Methods.dcamwait_open(&open));
				m_devWaitHandle = open.hwait;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Waits until the camera has delivered count frames of the series; DCAM's timeout or an
		/// abort (disconnect) surfaces as its error.
		/// </summary>
		private void WaitForFrames(ulong count, int timeoutMs)
		{
			using (new Lock(m_waitHandleLock))
			{
				while ((ulong)TransferredFrameCount() < count)
				{
					if (m_devWaitHandle == null)
					{
						throw new ImagingSensorException(HamamatsuSensorError.Abort);
					}
					DCAMWAIT_START wait = default(DCAMWAIT_START);
					wait.size = sizeof(DCAMWAIT_START);
					wait.eventmask = DcamWaitCapEventFrameReady;
					wait.timeout = timeoutMs;
					ThrowIfFailed(Methods.dcamwait_start(m_devWaitHandle, &wait));
				}
			}
			GC.KeepAlive(this);
		}

		private int TransferredFrameCount()
		{
			DCAMCAP_TRANSFERINFO info = default(DCAMCAP_TRANSFERINFO);
			info.size = sizeof(DCAMCAP_TRANSFERINFO);
			info.iKind = 0;
			ThrowIfFailed(Methods.dcamcap_transferinfo(m_devHandle, &info));
			GC.KeepAlive(this);
			return info.nFrameCount;
		}

		/// <summary>
		/// Moves the ROI's rows of a 16-bit frame (rowBytes a row) to the start of the frame, packed.
		/// Each row moves towards the start, so the move is safe in place.
		/// </summary>
		internal static void CropToRoi(byte* frame, int rowBytes, Point location, Size size)
		{
			int packedRowBytes = size.Width * sizeof(ushort);
			for (int row = 0; row < size.Height; ++row)
			{
				byte* src = frame + (long)(location.Y + row) * rowBytes + location.X * sizeof(ushort);
				byte* dst = frame + (long)row * packedRowBytes;
				if (src != dst)
				{
					Buffer.MemoryCopy(src, dst, packedRowBytes, packedRowBytes);
				}
			}
		}

		private static double ReadProperty(tag_dcam* handle, int propertyId)
		{
			double value = 0;
			ThrowIfFailed(Methods.dcamprop_getvalue(handle, propertyId, &value));
			return value;
		}

		private static string ReadString(tag_dcam* handle, int stringId)
		{
			const int textBytes = 256;
			sbyte* text = stackalloc sbyte[textBytes];
			DCAMDEV_STRING param = default(DCAMDEV_STRING);
			param.size = sizeof(DCAMDEV_STRING);
			param.iString = stringId;
			param.text = text;
			param.textbytes = textBytes;
			ThrowIfFailed(Methods.dcamdev_getstring(handle, &param));
			return new string(text);
		}
	}
}
