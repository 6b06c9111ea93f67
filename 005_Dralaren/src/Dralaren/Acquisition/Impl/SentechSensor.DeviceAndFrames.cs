using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using FenteRia;
using Mango.Data;
using StCam;

namespace Dralaren.Acquisition.Impl
{
	public partial class SentechSensor
	{
		/// <summary>Scan mode that reads a window (here the whole sensor) of the sensor.</summary>
		private const uint ScanModeRoi = 16U;

		/// <summary>Transfer-format flags, as SetBitDepth sends them and the camera reports them.</summary>
		private const uint Transfer8Bits = 1U;
		private const uint Transfer10Bits = 2U;
		private const uint Transfer12Bits = 4U;

		/// <summary>Gain factors offered when the camera's gain reaches them.</summary>
		private static readonly byte[] CandidateGains = { 1, 2, 3, 4, 6, 8 };

		/// <summary>How far (dB) the setting for a gain factor may miss the factor.</summary>
		private const float GainToleranceDb = 0.5f;

		/// <summary>How long a single-frame acquisition may take beyond its exposure.</summary>
		private const int FrameTimeoutMarginMs = 5000;

		private Api.RawCallback m_rawCallback;
		private IntPtr m_frameDest;
		private long m_frameBytes;
		private int m_frameBytesPerPixel;
		private string m_frameError;

		public unsafe SentechSensor()
			: base("SentechSensor")
		{
			m_devHandle = SentechSensor.BadDeviceHandle;
		}

		protected override unsafe void ConnectImpl(int devNumber)
		{
			void* handle = CameraDriverModule.StCam_Open((uint)m_deviceDescriptionList[devNumber].CameraId);
			if (handle == null || handle == SentechSensor.BadDeviceHandle)
			{
				throw new ImagingSensorException(SentechSensorError.CameraNotFound);
			}

			// The delegate is kept in a field so it stays alive while the driver holds it.
			m_rawCallback = new Api.RawCallback(RawFrameCallback);
			try
			{
				ProcessBeforeConnectAndHandleErrors(CameraDriverModule.StCam_AddRawCallback(handle, m_rawCallback, null));
			}
			catch
			{
				CameraDriverModule.StCam_Close(handle);
				throw;
			}
			m_devHandle = handle;
			GC.KeepAlive(this);
		}

		protected override unsafe void CreateDescription(int devNumber)
		{
			StringBuilder product = new StringBuilder(256);
			StringBuilder serial = new StringBuilder(256);
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetProductNameA(m_devHandle, product, (uint)product.Capacity));
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetSerialNumberA(m_devHandle, serial, (uint)serial.Capacity));

			ushort vendorId, productId, fpgaVersion, firmVersion;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetCameraVersion(m_devHandle, out vendorId, out productId, out fpgaVersion, out firmVersion));
			uint driverMS, driverLS;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetDriverVersion(m_devHandle, out driverMS, out driverLS));

			uint width, height;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetMaximumImageSize(m_devHandle, out width, out height));

			string firmware = string.Format("{0}.{1} (FPGA {2})", firmVersion >> 8, firmVersion & 0xFF, fpgaVersion);
			string driver = string.Format("{0}.{1}.{2}.{3}", driverMS >> 16, driverMS & 0xFFFF, driverLS >> 16, driverLS & 0xFFFF);
			m_description = new CameraDescription(m_deviceDescriptionList[devNumber].CameraId, firmware, driver, serial.ToString(),
				NativeBitsFromFlags(ReadTransferBitFlags()), new Point((int)width, (int)height), m_deviceDescriptionList[devNumber].SensorName,
				product.ToString());
			GC.KeepAlive(this);
		}

		protected override unsafe float SetExposureTimeMs(float expMs)
		{
			uint clock;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetExposureClockFromTime(m_devHandle, expMs / 1000f, out clock));
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetExposureClock(m_devHandle, clock));
			float seconds;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetExposureTimeFromClock(m_devHandle, clock, out seconds));
			GC.KeepAlive(this);
			return seconds * 1000f;
		}

		protected override void AcquireByteImpl(float expMs, CameraSettings settings, byte[,] im)
		{
			GCHandle pin = GCHandle.Alloc(im, GCHandleType.Pinned);
			try
			{
				AcquireFrame(expMs, settings, pin.AddrOfPinnedObject(), im.Length, 1);
			}
			finally
			{
				pin.Free();
			}
		}

		protected override void AcquireWordImpl(float expMs, CameraSettings settings, ushort[,] im)
		{
			GCHandle pin = GCHandle.Alloc(im, GCHandleType.Pinned);
			try
			{
				AcquireFrame(expMs, settings, pin.AddrOfPinnedObject(), im.Length, 2);
			}
			finally
			{
				pin.Free();
			}
		}

		/// <summary>
		/// Offers binning 2 besides 1 when the camera accepts a 2x2 binned readout of the whole
		/// sensor, the way SetBinning applies it; the camera is left unbinned.
		/// </summary>
		private unsafe void SetAvailableBinning()
		{
			m_availableBinSizes = new List<byte> { 1 };
			uint width = (uint)m_description.SensorSize.X;
			uint height = (uint)m_description.SensorSize.Y;
			if (CameraDriverModule.StCam_SetImageSize(m_devHandle, 0U, ScanModeRoi, 0U, 0U, width, height) != 0
				&& CameraDriverModule.StCam_SetSkippingAndBinning(m_devHandle, 1, 1, 2, 2) != 0)
			{
				m_availableBinSizes.Add(2);
				ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_SetSkippingAndBinning(m_devHandle, 1, 1, 1, 1));
			}
			GC.KeepAlive(this);
		}

		private void SetAvailableBitDepths()
		{
			m_availableBitDepths = BitDepthsFromFlags(ReadTransferBitFlags());
			if (m_availableBitDepths.Count == 0)
			{
				throw new ImagingSensorException("The camera offers none of the 8, 10 or 12 bit transfer formats.");
			}
		}

		private unsafe void SetExposureTimeRange()
		{
			uint maxClock;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetMaxLongExposureClock(m_devHandle, out maxClock));
			float minSeconds, maxSeconds;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetExposureTimeFromClock(m_devHandle, 1U, out minSeconds));
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetExposureTimeFromClock(m_devHandle, maxClock, out maxSeconds));
			m_exposureTimeRangeMs = new Range<float>(minSeconds * 1000f, maxSeconds * 1000f);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// A camera that reports no black-level range has a fixed offset (range 0 to 0).
		/// </summary>
		private unsafe void SetOffsetRange()
		{
			uint maxLevel;
			if (CameraDriverModule.StCam_GetMaxAnalogBlackLevel(m_devHandle, out maxLevel) == 0)
			{
				maxLevel = 0;
			}
			m_offsetRange = new Range<ushort>(0, (ushort)Math.Min(maxLevel, ushort.MaxValue));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Maps each gain factor the camera can set to the gain setting nearest its dB (20 log10 of
		/// the factor).
		/// </summary>
		private unsafe void CreateGainTable()
		{
			ushort maxGain;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetMaxGain(m_devHandle, out maxGain));
			void* handle = m_devHandle;
			m_gainTable = BuildGainTable(maxGain, value =>
			{
				float db;
				ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetGainDBFromSettingValue(handle, value, out db));
				return db;
			});
			m_availableGains = new List<byte>(m_gainTable.Keys);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gain table over settings 0..maxSetting whose dB rise with the setting: each candidate
		/// factor gets the setting nearest its dB, and is offered only when that setting comes within
		/// GainToleranceDb of it. Factors past the top of the range end the table.
		/// </summary>
		internal static Dictionary<byte, ushort> BuildGainTable(ushort maxSetting, Func<ushort, float> dbOfSetting)
		{
			var table = new Dictionary<byte, ushort>();
			float maxDb = dbOfSetting(maxSetting);
			foreach (byte factor in CandidateGains)
			{
				float wantDb = (float)(20.0 * Math.Log10(factor));
				int lo = 0, hi = maxSetting;
				while (lo < hi)
				{
					int mid = (lo + hi) / 2;
					if (dbOfSetting((ushort)mid) >= wantDb)
					{
						hi = mid;
					}
					else
					{
						lo = mid + 1;
					}
				}
				float loDb = dbOfSetting((ushort)lo);
				if (lo > 0 && wantDb - dbOfSetting((ushort)(lo - 1)) < Math.Abs(loDb - wantDb))
				{
					--lo;
					loDb = dbOfSetting((ushort)lo);
				}
				if (Math.Abs(loDb - wantDb) > GainToleranceDb)
				{
					if (wantDb > maxDb)
					{
						break;
					}
					continue;
				}
				table[factor] = (ushort)lo;
			}
			return table;
		}

		private string GetWindowsErrorDescription(uint code)
		{
			return string.Format("Windows error {0}: {1}", code, new Win32Exception((int)code).Message);
		}

		private unsafe uint ReadTransferBitFlags()
		{
			uint flags;
			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_GetEnableTransferBitsPerPixel(m_devHandle, out flags));
			GC.KeepAlive(this);
			return flags;
		}

		/// <summary>The bit depths whose transfer flags are set, ascending.</summary>
		internal static List<byte> BitDepthsFromFlags(uint flags)
		{
			var depths = new List<byte>();
			if ((flags & Transfer8Bits) != 0) depths.Add(8);
			if ((flags & Transfer10Bits) != 0) depths.Add(10);
			if ((flags & Transfer12Bits) != 0) depths.Add(12);
			return depths;
		}

		/// <summary>The deepest transfer format offered; 8 when none is reported.</summary>
		private static int NativeBitsFromFlags(uint flags)
		{
			List<byte> depths = BitDepthsFromFlags(flags);
			return depths.Count == 0 ? 8 : depths[depths.Count - 1];
		}

		/// <summary>
		/// Puts the settings, runs one transfer into the pinned image and waits until the raw-frame
		/// callback has filled it.
		/// </summary>
		private unsafe void AcquireFrame(float expMs, CameraSettings settings, IntPtr dest, int pixels, int bytesPerPixel)
		{
			PutSettingsToCamera(expMs, settings);

			m_frameDest = dest;
			m_frameBytes = (long)pixels * bytesPerPixel;
			m_frameBytesPerPixel = bytesPerPixel;
			m_frameError = null;
			CameraDriverModule.frameComplete = 0;

			ProcessFunctionAndHandleErrors(CameraDriverModule.StCam_StartTransfer(m_devHandle));
			try
			{
				WaitForLastExposureComplete((int)expMs + FrameTimeoutMarginMs);
			}
			finally
			{
				CancelAcquire();
				m_frameDest = IntPtr.Zero;
			}

			if (m_frameError != null)
			{
				throw new ImagingSensorException(m_frameError);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Runs on the driver's thread: copies the frame into the image being acquired, then marks
		/// the frame complete. A frame of another size is refused and reported to the acquirer.
		/// </summary>
		private unsafe void RawFrameCallback(IntPtr rawData, ref STCAM_IMAGE_INFO info, IntPtr context)
		{
			if (m_frameDest == IntPtr.Zero || CameraDriverModule.frameComplete != 0)
			{
				return;
			}
			long bytes = (long)info.dwWidth * info.dwHeight * m_frameBytesPerPixel;
			if (bytes != m_frameBytes)
			{
				m_frameError = string.Format("Frame of {0}x{1} pixels does not fit the {2}-byte image buffer.", info.dwWidth, info.dwHeight, m_frameBytes);
			}
			else
			{
				Buffer.MemoryCopy((void*)rawData, (void*)m_frameDest, m_frameBytes, bytes);
			}
			CameraDriverModule.frameComplete = 1;
		}
	}
}
