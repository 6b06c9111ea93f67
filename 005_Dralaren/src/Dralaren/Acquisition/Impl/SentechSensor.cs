/*
 * Drives a Sentech camera through static CameraDriverModule native calls and presents it as an
 * imaging sensor on top of SensorBase. A raw device handle is the shared state: it is compared
 * with a sentinel to report the connection, passed to each driver call, and reset to the sentinel
 * on disconnect. Most setters forward a value to the driver and pass the return code to
 * ProcessFunctionAndHandleErrors, which turns a failed call into an ImagingSensorException.
 * QueryCapabilities fills in binning, bit depth, exposure, offset, gain and pixel data, while the
 * noise and dark-signal methods return fixed models per bit depth.
 */
using FenteRia;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dralaren.Acquisition.Impl
{
	public partial class SentechSensor : SensorBase, IImagingSensor
	{
		/// <summary>
		/// Reports a connection whenever the handle differs from BadDeviceHandle, so DisconnectImpl
		/// resetting the handle is what makes this false.
		/// </summary>
		public override unsafe bool IsConnected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return !(this.m_devHandle == SentechSensor.BadDeviceHandle);
			}
		}

		/// <summary>
		/// For any depth other than 8 bits, noise scales linearly with gain, e.g. gain 2 gives 8;
		/// at 8 bits a constant is returned.
		/// </summary>
		public virtual float ExpectedReadNoise(byte binning, byte gain, byte bits)
		{
			if (bits != 8)
			{
				return gain * 4f;
			}
			return 0.2887f;
		}

		/// <summary>
		/// A linear model in gain per supported depth, e.g. gain 3 at 10 bits gives 2 × 0.3286 +
		/// 0.25 = 0.9072; unsupported depths give 1.
		/// </summary>
		public virtual float NominalDarkSignal(byte binning, byte gain, byte bits)
		{
			switch (bits)
			{
			case 8:
				return (gain - 1) * 0.07143f - 0.35f;
			case 10:
				return (gain - 1) * 0.3286f + 0.25f;
			case 12:
				return (gain - 1) * 1.35f + 1.75f;
			}
			return 1f;
		}

		public virtual ushort RecommendedOffset(byte binning, byte gain)
		{
			return this.m_offsetRange.Min;
		}

		public virtual void EnableTriggerOut([MarshalAs(UnmanagedType.U1)] bool enabled)
		{
		}

		public virtual unsafe void CancelAcquire()
		{
			// GC.KeepAlive keeps this instance reachable until the native call using its handle
			// has returned.
			this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_StopTransfer(this.m_devHandle));
			GC.KeepAlive(this);
		}

		public virtual void WaitForLastExposureComplete(int waitMs)
		{
			// Polls the driver's static frame flag every 10 ms; a negative waitMs waits with no
			// limit, and e.g. waitMs 50 throws after about five polls without completion.
			if (CameraDriverModule.frameComplete == 0)
			{
				System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
				for (;;)
				{
					System.Threading.Thread.Sleep(10);
					if (CameraDriverModule.frameComplete != 0)
					{
						break;
					}
					if (waitMs >= 0 && stopwatch.ElapsedMilliseconds >= waitMs)
					{
						throw new ImagingSensorException("The exposure did not complete within " + waitMs + " ms.");
					}
				}
			}
		}

		protected override void CreateDeviceList(uint deviceCount)
		{
			this.m_deviceDescriptionList = new List<CameraDescription>();
			// Each entry carries only its index plus fixed default text, 8 bits and an empty
			// sensor size.
			for (uint i = 0U; i < deviceCount; i += 1U)
			{
				string firmwareVersion = "Unknown firmware version";
				string driverVersion = "Unknown driver version";
				string cameraSerialNumber = "Unknown serial number";
				byte bitdepth = 8;
				Point sensorSize = Point.Empty;
				string sensorName = "Unknown sensor";
				string cameraName = "Unknown Sentech camera";
				CameraDescription item = new CameraDescription((int)i, firmwareVersion, driverVersion, cameraSerialNumber, bitdepth, sensorSize, sensorName, cameraName);
				this.m_deviceDescriptionList.Add(item);
			}
		}

		protected override unsafe void DisconnectImpl()
		{
			// Callbacks are removed before the device is closed, and the handle is reset
			// afterwards so IsConnected reports false.
			CameraDriverModule.StCam_RemoveAllRawCallback(this.m_devHandle);
			CameraDriverModule.StCam_Close(this.m_devHandle);
			this.m_devHandle = SentechSensor.BadDeviceHandle;
			GC.KeepAlive(this);
		}

		protected override void ReleaseApi()
		{
		}

		protected override void QueryCapabilities()
		{
			this.SetAvailableBinning();
			this.SetAvailableBitDepths();
			this.SetExposureTimeRange();
			this.SetOffsetRange();
			this.CreateGainTable();
			this.SetPixelInfo();
		}

		protected unsafe void ProcessFunctionAndHandleErrors(int result)
		{
			// A nonzero driver result counts as success; only zero leads to the error lookup
			// below.
			if (result != 0)
			{
				return;
			}
			if (!this.IsConnected)
			{
				throw new ImagingSensorException("Processing error noted - but connection has been lost");
			}
			uint errorCode = CameraDriverModule.StCam_GetLastError(this.m_devHandle);
			// Codes with any bit of this mask set are driver-specific and map to
			// SentechSensorError; other codes are described as Windows errors.
			if ((errorCode & 3758096384U) != 0U)
			{
				throw new ImagingSensorException((SentechSensorError)errorCode);
			}
			throw new ImagingSensorException(this.GetWindowsErrorDescription(errorCode));
		}

		protected void ProcessBeforeConnectAndHandleErrors(int result)
		{
			if (result != 0)
			{
				return;
			}
			throw new ImagingSensorException("Sentech API error during setup phase before connecting");
		}

		protected override unsafe void SetGain(byte gainFactor)
		{
			// The gain factor is looked up in m_gainTable, so a factor missing from the table
			// throws KeyNotFoundException before the driver is called.
			this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetGain(this.m_devHandle, this.m_gainTable[gainFactor]));
			GC.KeepAlive(this);
		}

		protected override unsafe void SetBinning(byte binFactor)
		{
			// Runs whenever the available bin size count is anything other than exactly one; the
			// image size is first reset to the full sensor, then the same factor is applied to
			// both axes with no skipping.
			if (this.m_availableBinSizes.Count != 1)
			{
				this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetImageSize(this.m_devHandle, 0U, ScanModeRoi, 0U, 0U, (uint)this.m_description.SensorSize.X, (uint)this.m_description.SensorSize.Y));
				this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetSkippingAndBinning(this.m_devHandle, 1, 1, binFactor, binFactor));
				GC.KeepAlive(this);
			}
		}

		protected override unsafe void SetOffset(ushort offset)
		{
			Range<ushort> availableOffsetRange = base.AvailableOffsetRange;
			// A maximum of 0 in the offset range skips the driver call, so the offset is silently
			// ignored.
			if (availableOffsetRange.Max != 0)
			{
				this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetAnalogBlackLevel(this.m_devHandle, offset));
				GC.KeepAlive(this);
			}
		}

		protected override unsafe void SetBitDepth(byte bitDepth)
		{
			uint bitsPerPixel;
			if (bitDepth != 8)
			{
				if (bitDepth != 10)
				{
					if (bitDepth != 12)
					{
						throw new ImagingSensorException(string.Format("Unsupported data format of {0} bits requested.", bitDepth));
					}
					bitsPerPixel = Transfer12Bits;
				}
				else
				{
					bitsPerPixel = Transfer10Bits;
				}
			}
			else
			{
				bitsPerPixel = Transfer8Bits;
			}
			this.ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetTransferBitsPerPixel(this.m_devHandle, bitsPerPixel));
			GC.KeepAlive(this);
		}

		protected override uint GetNumberOfCameras()
		{
			uint result = CameraDriverModule.StCam_CameraCount();
			GC.KeepAlive(this);
			return result;
		}

		private void SetPixelInfo()
		{
			// Pixel size is chosen from the sensor width, e.g. a width of 1024 falls into the
			// second band and gets 4650 by 4650.
			if (this.m_description.SensorSize.X < 1000)
			{
				this.m_pixelInfo = new PixelInformation(7400, 7400, 18000, 18000, 18000);
				return;
			}
			if (this.m_description.SensorSize.X < 1200)
			{
				this.m_pixelInfo = new PixelInformation(4650, 4650, 18000, 18000, 18000);
				return;
			}
			this.m_pixelInfo = new PixelInformation(4400, 4400, 18000, 18000, 18000);
		}

		private Dictionary<byte, ushort> m_gainTable;

		private unsafe void* m_devHandle;

		private static unsafe void* BadDeviceHandle = (void*)(-1L);
	}
}
