/*
 * Drives a camera through a native capture API: it answers noise and dark-signal estimates, fills
 * fixed capability tables, turns gain, binning and trigger choices into property writes, and runs
 * multi-frame captures. AcquireMultipleFrames computes the frame geometry, releases the attached
 * native buffers only when settings or frame count changed, writes settings, attaches buffers,
 * opens a wait handle and starts capture. m_devHandle and m_buffersAttachedToApi are the shared
 * state most methods read; DisconnectImpl undoes the capture setup in reverse order. Most native
 * calls are followed by GC.KeepAlive(this), which keeps the instance reachable until the call has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition.Impl { 
	public unsafe partial class HamamatsuSensor:SensorBase, IImagingSensor, ITriggeredImagingSensor {

		public virtual event Action<float> ExposureTimeChangedEvent;
		public virtual event Action RequestTriggerEvent;

		public const string C11440_SENSOR_NAME = "FL280 sCMOS sensor";
		public const string C13752_SENSOR_NAME = "IMX265 sCMOS sensor";

		private const int DcamErrUnreach = unchecked((int)0x80001001);

		//
		//	IImagingSensor methods and properties.
		//

		public override bool IsConnected {
			get {
				// The handle holds the BadDeviceHandle sentinel, not null, whenever no device is
				// open; DisconnectImpl restores it.
				return m_devHandle != BadDeviceHandle;
			}
		}

		public virtual float ExpectedReadNoise(byte binning, byte gain, byte bits) {
			ValidateConnection();

			const double roadGainConst = 4.000;
			const double desertGainConst = 2.500;
			const double roadElectronFullWell = 18000;

			//	Verify that the requested gain is valid for the sensor having its Description object currently assigned.
			//	This may result in generating an exception under certain circumstances.
			Range<ushort> ignoredOffsetValue = AvailableOffsetRange;
			// Only the lowest available offset is passed, because the offset plays no part in the
			// estimate below.
			ValidateCameraSettings(binning, gain, bits, ignoredOffsetValue.Min);

			double g = gain;
			// Example: binning 1, gain 2, bits 12 gives noise = (4/2 + 2.5) * 1 = 4.5.
			float noise = (float)((roadGainConst / g + desertGainConst) * binning);
			// Same example: 18000 / 2 / 4096 ≈ 2.197, so the method returns 4.5 / 2.197 ≈ 2.05.
			float fullWell = (float)(roadElectronFullWell / g) / (1 << bits);
			return noise / fullWell;
		}

		public virtual float NominalDarkSignal(byte binning, byte gain, byte bits) {
			ValidateConnection();

			//	Verify that the requested gain is valid for the sensor having its Description object currently assigned.
			//	This may result in generating an exception under certain circumstances.

			const double desertNominalDarkE128 = 3.12f;
			const double roadNominalDarkE128 = 50;

			Range<ushort> offsetIgnored = AvailableOffsetRange;
			ValidateCameraSettings(binning, gain, bits, offsetIgnored.Min);

			if (m_description.SensorName == C11440_SENSOR_NAME) {
				//	Gain appears to have no effect on dark signal level.
				var s = (double)binning;
				// Binned pixels add their dark signal, so binning 2 gives 4 times the base: 4 * 50
				// = 200 above 8 bits, 4 * 3.12 ≈ 12.5 at 8 bits.
				var signal = (float)(s * s);
				return (bits == 8) ? (float)(signal * desertNominalDarkE128) : (float)(signal * roadNominalDarkE128);
			} else {
				//	Everything below designed for IMX265.
				return (bits == 8) ? (float)(binning * desertNominalDarkE128) : (float)(binning * roadNominalDarkE128);
			}

		}

		public virtual ushort RecommendedOffset(byte binning, byte gain) {
			ValidateConnection();

			// QueryCapabilities sets this range to (0, 0), so the result is 0 whatever binning or
			// gain is passed.
			return m_offsetRange.Min;
		}

		public virtual void EnableTriggerOut(bool enabled) {
		}

		public virtual void CancelAcquire() {
			Log.TraceDebug("Canceling acquisition on the {0} camera.", Description.CameraName);
			ThrowIfFailed(Methods.dcamcap_stop(m_devHandle));
			GC.KeepAlive(this);
		}

		public virtual void AcquireMultipleFrames(float expMs, CameraSettings settings, int nFrames) {
			Log.TraceDebug("Acquiring {0} frames with exposure {1:0.0} ms.", nFrames, expMs);

			// m_imageSize set here is what ValidateBufferSize later checks caller buffers against.
			m_acquireSize = CalculateAcquisitionExtent(settings);
			m_imageLocation = CalculateROILocation(settings);
			m_imageSize = CalculateROIExtent(settings);

			// Buffers stay attached between calls; they are stopped and released only when
			// settings or frame count changed, so a repeated capture with the same settings reuses
			// them.
			if (m_buffersAttachedToApi != 0) {
				if (MustDetachBuffersFromApi(expMs, settings, nFrames)) {
					CancelAcquire();
					DetachBuffersFromApi();
				}
			}

			PutSettingsToCamera(expMs, settings);
			// Buffers must be assigned before AttachBuffersToApi hands them to the native side.
			AssignBuffers((uint)nFrames);

			// After a detach the count is 0, so any nonzero frame request attaches again.
			if (nFrames != m_buffersAttachedToApi) {
				AttachBuffersToApi((uint)nFrames);
			}

			m_nextImageIndex = 0;
			m_frameCount = (ulong)nFrames;

			// The wait handle is created before the start so it exists once frames arrive.
			AssignWaitHandle();
			m_acquisitionUnderway = true;
			// Any other failure from dcamcap_start is passed to ThrowIfFailed; only the unreach code takes
			// the recovery path, which stops the capture and starts it once more.
			var err = Methods.dcamcap_start(m_devHandle, 0);
			if ((int)err == DcamErrUnreach) {
				//	https://dcam-api.com/tips/dcamerr-unreach/
				RecoverFromUnreachError(expMs, settings, nFrames);
			} else {
				ThrowIfFailed(err);
			}

			if (m_triggerInType != TriggerInType.FreeRun) {
				// In a triggered mode capture waits for a trigger, so subscribers are asked to
				// supply one after the start.
				RequestTriggerEvent?.Invoke();
			}

			GC.KeepAlive(this);
		}

		public virtual void ConfigureTriggerIn(TriggerInType trigType, float delayMs) {
			// FreeRun writes two properties and the triggered modes four; m_triggerInType changes
			// only after every write succeeded.
			switch (trigType) {
				case TriggerInType.FreeRun:
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100110, 1d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100210, 1d));
					break;
				case TriggerInType.Edge:
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100110, 2d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100210, 6d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100120, 1d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100220, 2d));
					break;
				case TriggerInType.OneStepStaged:
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100110, 2d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100210, 1d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100120, 3d));
					ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00100220, 2d));
					break;
				default:
					throw new ImagingSensorException(string.Format("Unrecognized output trigger type: {0} requested.", (int)trigType));
			}
			m_triggerInType = trigType;
			GC.KeepAlive(this);
		}

		public virtual void ConfigureTriggerOut(TriggerOutType trigType, float delayMs) {
			double mode;

			// Custom maps to 2 and ReadoutStart to 4; that value is also kept in
			// m_dcamOutputTriggerKind.
			switch (trigType) {
				case TriggerOutType.Custom:
					mode = 2d;
					break;
				case TriggerOutType.ReadoutStart:
					mode = 4d;
					break;
				default:
					throw new ImagingSensorException(string.Format("Unrecognized output trigger type: {0} requested.", (int)trigType));
			}

			ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x001C0160, mode));
			ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x001C0120, 2d));
			m_dcamOutputTriggerKind = mode;
			GC.KeepAlive(this);
		}

		protected override unsafe void DisconnectImpl() {
			// Teardown order: stop capture, release the wait handle, release native buffers, close
			// the device, then free the managed buffers once nothing on the native side uses them.
			if (IsConnected) {
				CancelAcquire();
				ReleaseWaitHandle();
				DetachBuffersFromApi();
				Log.TraceDebug("Closing DCL API camera handle {0:X8}.", (int)m_devHandle);
				ThrowIfFailed(Methods.dcamdev_close(m_devHandle));
				ReleaseBuffers();
				// Restoring the sentinel makes IsConnected false, so a second disconnect does
				// nothing.
				m_devHandle = BadDeviceHandle;
				m_description = null;
				m_availableBinSizes = null;
				m_availableBitDepths = null;
				m_availableGains = null;
				m_pixelInfo = new PixelInformation();
				m_offsetRange = new Range<ushort>();
				m_exposureTimeRangeMs = new Range<float>();
				m_nextImageIndex = 0;
				m_frameCount = 0;
				GC.KeepAlive(this);
			}
		}

		protected override void ReleaseApi() {
			Log.TraceDebug("Uninitializing DCL API.");
			Methods.dcamapi_uninit();
			Log.TraceDebug("DCL API uninitialized.");
			GC.KeepAlive(this);
		}

		protected override void QueryCapabilities() {

			m_availableBitDepths = new List<byte>();

			// Example: native 12 bits gives [8, 12]; native 8 bits gives only [8].
			m_availableBitDepths.Add((byte)m_description.NativeBits);
			if (m_description.NativeBits > 8) {
				m_availableBitDepths.Insert(0, 8);
			}

			m_exposureTimeRangeMs = new Range<float>(0.021f, 5000);

			m_availableBinSizes = new List<byte>();
			m_availableBinSizes.Add(1);
			m_availableBinSizes.Add(2);

			m_availableGains = new List<byte>();
			m_availableGains.Add(1);
			m_availableGains.Add(2);
			m_availableGains.Add(3);
			m_availableGains.Add(4);
			m_availableGains.Add(6);
			m_availableGains.Add(8);

			// The table has exactly the keys added to m_availableGains, mapping each gain factor
			// to the raw value that SetGain writes; the raw values depend on the sensor.
			m_gainTable = new Dictionary<byte, byte>();

			if (m_description.SensorName == C13752_SENSOR_NAME) {
				m_pixelInfo = new PixelInformation(3450, 3450, 10500, 10500, 0);
				m_gainTable[1] = 0;
				m_gainTable[2] = 62;
				m_gainTable[3] = 96;
				m_gainTable[4] = 121;
				m_gainTable[6] = 156;
				m_gainTable[8] = 181;
			} else {
				m_pixelInfo = new PixelInformation(3630, 3630, 18000, 18000, 0);
				m_gainTable[1] = 0;
				m_gainTable[2] = 85;
				m_gainTable[3] = 134;
				m_gainTable[4] = 170;
				m_gainTable[6] = 219;
				m_gainTable[8] = 255;
			}

			m_apiVersion = new CameraApiVersion(4, 0);
			// A (0, 0) range means SetOffset accepts only 0.
			m_offsetRange = new Range<ushort>(0, 0);
			m_triggerInDelayRange = new Range<float>(0, 10000);
			m_triggerOutDelayRange = new Range<float>(0, 10000);
		}

		protected override void ValidateROI(CameraSettings settings) {
			var size = m_description.SensorSize;
			Rectangle roi = settings.ROI;
			// Rectangle.Right is Left + Width, so an ROI ending exactly at the sensor edge (Right
			// == SensorSize.X) passes.
			if (roi.Top < 0 || roi.Left < 0 || roi.Right > size.X || roi.Bottom > size.Y) {
				throw new ImagingSensorException(string.Format("Requested ROI of {0} is not within the bounds of the sensor.", roi));
			}
		}

		protected override void ApplySettings(CameraSettings settings) {
			// Releasing the buffers first sets the attached count to 0, so the next acquisition
			// attaches fresh buffers sized for the new settings.
			DetachBuffersFromApi();
			base.ApplySettings(settings);
		}

		protected void ValidateBufferSize(Array image) {
			if (image.Width() != m_imageSize.Width || image.Height() != m_imageSize.Height) {
				var size = image.Size();
				throw new ImagingSensorException(string.Format("Provided buffer size of {0} does not match image size of {1}.", size, m_imageSize));
			}
		}

		protected override void SetGain(byte gainFactor) {
			ValidateConnection();

			if (!AvailableGains.Contains(gainFactor)) {
				throw new ImagingSensorException("Requested gain is not one of the AvailableGains values.");
			}

			// The Contains check above keeps this lookup from missing a key.
			byte raw = m_gainTable[gainFactor];

			ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00300120, raw));
			GC.KeepAlive(this);
		}

		protected override void SetBinning(byte binFactor) {
			ValidateConnection();

			if (!AvailableBinSizes.Contains(binFactor)) {
				throw new ImagingSensorException("Requested binning is not one of the AvailableBinSizes values.");
			}

			ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, DcamIdPropBinning, binFactor));

			GC.KeepAlive(this);
		}

		protected override void SetOffset(ushort offset) {
			ValidateConnection();
			// Only range-checks the value; no property is written.
			if (!AvailableOffsetRange.Contains(offset)) {
				throw new ImagingSensorException("Requested offset value is out of range.");
			}
		}

		protected override void SetBitDepth(byte bitDepth) {
			// The requested depth is stored locally, while the property write sends 12 regardless
			// of bitDepth.
			m_bitDepth = bitDepth;
			ThrowIfFailed(Methods.dcamprop_setvalue(m_devHandle, 0x00420130, 12d));
			GC.KeepAlive(this);
		}

		protected override uint GetNumberOfCameras() {
			return m_numCameras;
		}

		//
		//	Camera acquisition support methods.
		//	

		private void ReleaseWaitHandle() {
			if (m_devWaitHandle != null) {
				Log.TraceDebug("Releasing DCL API wait handle.");
				// Abort first wakes any thread blocked on the handle; the close then runs under
				// m_waitHandleLock so it cannot overlap code holding that lock.
				ThrowIfFailed(Methods.dcamwait_abort(m_devWaitHandle));
				lock (m_waitHandleLock) {
					ThrowIfFailed(Methods.dcamwait_close(m_devWaitHandle));
					Log.TraceDebug("Wait handle released.");
				}
			}
			m_devWaitHandle = null;
			GC.KeepAlive(this);
		}

		//	https://dcam-api.com/tips/dcamerr-unreach/#c-

		private void RecoverFromUnreachError(float expMs, CameraSettings settings, int frameCount) {
			Log.TraceInformation("Attempting to recover from an UNREACH error.");
			// Stops the capture that failed to start, then starts once more.
			CancelAcquire();
			// This second start is passed to ThrowIfFailed, so a repeated failure is not retried again but
			// surfaces through ThrowIfFailed.
			ThrowIfFailed(Methods.dcamcap_start(m_devHandle, 0));
			Log.TraceInformation("Recovered from an UNREACH error.");
			GC.KeepAlive(this);
		}

		private unsafe bool MustDetachBuffersFromApi(float expMs, CameraSettings settings, int frames) {
			// True when buffers are attached and either the settings differ from the last ones or
			// the frame count changed.
			return (m_buffersAttachedToApi == 0)
				? false
				: SettingsDifferFromLast(settings) || frames != m_buffersAttachedToApi;
		}

		private unsafe void DetachBuffersFromApi() {
			ThrowIfFailed(Methods.dcambuf_release(m_devHandle, 0));
			// The count is reset so AcquireMultipleFrames knows it must attach again.
			m_buffersAttachedToApi = 0;
			GC.KeepAlive(this);
		}

		#region FIELDS

		/// <summary>
		/// Sentinel pointer used as "no device"; it cannot be a valid handle.
		/// </summary>
		private static tag_dcam* BadDeviceHandle = (tag_dcam*)(-1);
		private tag_dcam* m_devHandle;
		private uint m_numCameras;
		private Dictionary<byte, byte> m_gainTable;
		private FrameBufferSlot* m_imageBufferList;
		private ulong m_nextImageIndex;
		private ulong m_frameCount;
		private byte m_bitDepth;
		private Size m_acquireSize;
		private Point m_imageLocation;
		private Size m_imageSize;
		/// <summary>
		/// Number of frames currently attached to the native side; 0 means none.
		/// </summary>
		private ushort m_buffersAttachedToApi;
		private int m_existingBufSize;
		private DCAMWAIT* m_devWaitHandle;
		/// <summary>
		/// Guards the close of m_devWaitHandle in ReleaseWaitHandle.
		/// </summary>
		private object m_waitHandleLock;
		private bool m_acquisitionUnderway;
		private double m_dcamOutputTriggerKind;
		private Range<float> m_triggerInDelayRange;
		private Range<float> m_triggerOutDelayRange;
		private int m_timeoutTimeMs;
		private TriggerInType m_triggerInType;

		#endregion


		#region DYNAMIC PULL-UP INSTANCE PROPERTIES

		public virtual float MaxTriggerInDelayMs {
			// QueryCapabilities sets this range to (0, 10000), so after it runs this returns
			// 10000; the same holds for the output delay below.
			get { return m_triggerInDelayRange.Max; }
		}

		public virtual float MaxTriggerOutDelayMs {
			get { return m_triggerOutDelayRange.Max; }
		}

		//
		//	Local state members.
		//

		public int TimeoutTimeMs {
			get {				return m_timeoutTimeMs;			}
			set {				m_timeoutTimeMs = value;			}
		}

		#endregion
	} // public partial class HamamatsuSensor
} // namespace Dralaren.Acquisition.Impl
