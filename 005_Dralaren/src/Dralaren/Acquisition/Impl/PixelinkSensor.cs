using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using Mango.Data;
using FenteRia;
using PixeLINK;
using Cyvirel.ImageMath;

using static CameraDriverModule;

namespace Dralaren.Acquisition.Impl
{
  /// <summary>
  /// Class for interacting with the PixeLINK API.
  /// </summary>
  public partial class PixeLinkSensor : SensorBase, ITriggeredImagingSensor
  {
    #region Types

    public enum ErrorCodes
    {
      /// <summary>
      /// Error code for connection timeout that is detectable through the PixeLINK API.
      /// </summary>
      Timeout = 0x5B4,
    }

    /// <summary>
    /// List of possible HDR sensor readout modes.
    /// </summary>
    public enum HdrReadoutMode
    {
      None = 0,
      Camera = 1,
      Interleaved = 2,
      Undefined = -1
    }

    /// <summary>
    /// List of possible sensor well depths.
    /// </summary>
    public enum SensorWellDepth
    {
      Shallow = 6000,
      Deep = 24000,
      Undefined = 0
    }

    #endregion // Types

    #region Fields

    /// <summary>
    /// The imaging sensor part name for the PixeLINK D3011 camera.
    /// </summary>
    /// <remarks>
    /// PixeLINK does not expose a way to query this string the way XIMEA does, so we must
    /// hardcode it for this sensor.
    /// </remarks>
    public const string PL_D953_SENSOR_NAME = "IMX421";

    private Action<float> m_exposureTimeChanged;

    private Action m_requestTrigger;

    private Api.Callback m_cbDelegate;

    private int m_devHandle;

    private const int BadDeviceHandle = -1;

    // Dictionary mapping gain values to target voltages for the gain setting.
    private Dictionary<byte, float> m_gainTable;

    // We dispose images by returning them to a list to pick off of.  It complicates
    // the memory management, but it avoids a per-frame IntPtr allocation that we
    // were seeing as a notable portion of the runtime before.
    private List<IntPtr> m_imageBufferList;

    private ushort m_frameCount;

    // Array of where each frame is in whether/not it's been received by the callback.
    // The callback zeroes this, then the consumer in the polling loop high-s it upon
    // desire.
    private bool[] m_frameReceivedTable;

    // The highest frame index we've seen in calls to the callback. These reset on
    // a new call to StartStream.
    private int m_callbackMaxFrameIndex;
    private int m_callbackFrameIndexPedestal; // the zeroth value for the count in this thing.

    // The value of the frame count consumer index, used with the m_frameReceivedTable.
    private ushort m_nextImageIndex;

    private bool m_cancelAcquireRequested;

    private bool m_streamingEnabled;

    private byte m_bitDepth;

    private Size m_imageSize;

    // We only ever want one command in-flight to the camera at a time,
    // so we have a single lock on our camera interaction methods, to ensure that there's
    // only one caller at a time.
    private readonly object m_getNextFrameLock = new object();

    private bool m_acquisitionUnderway;

    // The valid ranges for these will be set by QueryCapabilities.
    Range<float> m_triggerInDelayRange;

    Range<float> m_triggerOutDelayRange;

    // GetNextFrame timeout in ms
    int m_timeoutTimeMs;

    // Single value variables to expose the current state.  By default the camera
    // isn't engaged.
    private TriggerInType m_triggerInType = TriggerInType.Software;

    private TriggerOutType m_triggerOutType = TriggerOutType.AutoOn;

    // The sensor-reported HDR gain setting, which we will scale against to obtain
    // the merged HDR frames.
    private double m_hdrGain;

    // The sensor-reported offset per-row settings.
    private ushort m_offsetNormal;

    private ushort m_offsetHdr;

    private HdrReadoutMode m_hdrMode;

    private SensorWellDepth m_wellDepth;

    private PixelFormat m_pixelFormat;

    // Cache of a float[ ] we use during SDK calls.
    float[ ] m_featureParams;

    #endregion // Fields

    #region Constructors

    #endregion // Constructors

    #region Events

    /// <summary>
    /// Event that should be raised whenever features of the camera change such that the read noise or nominal dark signal should
    /// be re-evaluated.
    /// </summary>
    /// <remarks>
    /// The event handler should recover the exposure value through an expected mechanism.
    /// Ideally the acquisition settings should immediately be modified if they violate system
    /// constraints.
    ///
    /// We demand this functionality of the Xiris cameras, but the Orca cameras do not support changing
    /// the exposure asynchronously and therefore don't guarantee this behavior.
    /// </remarks>
    public virtual event Action<float> ExposureTimeChangedEvent
    {
      add => m_exposureTimeChanged += value;
      remove => m_exposureTimeChanged -= value;
    }

    protected virtual void RaiseExposureTimeChangedEvent(float value)
    {
      Action<float> handler = m_exposureTimeChanged;
      if (handler != null)
      {
        handler(value);
      }
    }

    /// <summary>
    /// Event that clients of this object can register for to be notified that the camera is requesting a triggering
    /// action (e.g. the camera has been in progress on an exposure too long and the client has specified input
    /// triggering).
    /// </summary>
    public virtual event Action RequestTriggerEvent
    {
      add { m_requestTrigger += value; }
      remove { m_requestTrigger -= value; }
    }

    protected virtual void RaiseRequestTriggerEvent()
    {
      Action handler = m_requestTrigger;
      if (handler != null)
      {
        handler();
      }
    }

    #endregion // Events

    #region API Members

    /// <summary>
    /// Is this sensor is ready to acquire. This is the same as (this.Mode == SensorMode.Standby). In fact Mode is
    /// defined in terms of this.
    /// </summary>
    public override bool IsConnected
    {
      get { return m_devHandle != BadDeviceHandle; }
    }

    /// <summary>
    /// Unsettable property dictating the maximum delay in milliseconds between the event of interest on the external
    /// trigger and the beginning of the frame.
    ///
    /// Uses the trigger input mechanism.
    /// </summary>
    public virtual float MaxTriggerInDelayMs
    {
      get { return m_triggerInDelayRange.Max; }
    }

    /// <summary>
    /// Unsettable property dictating the maximum delay in milliseconds between the event of interest on the external
    /// trigger and the beginning of the pulse.
    ///
    /// Uses the trigger output mechanism.
    /// </summary>
    public virtual float MaxTriggerOutDelayMs
    {
      get { return m_triggerOutDelayRange.Max; }
    }

    /// <summary>
    /// GetNextFrame waits until this timeout.
    /// </summary>
    public int TimeoutTimeMs
    {
      get { return m_timeoutTimeMs; }
      set { m_timeoutTimeMs = value; }
    }

    /// <summary>
    /// Set and get the current HDR readout mode of the sensor.
    /// </summary>
    public HdrReadoutMode HdrMode
    {
      get { return m_hdrMode; }
      set
      {
        ValidateConnection();

        if (value != m_hdrMode)
        {
          switch (value)
          {
            case HdrReadoutMode.None:
            case HdrReadoutMode.Camera:
            case HdrReadoutMode.Interleaved:
              // Changing the HDR mode requires a stopped stream, so the next AcquireMultipleFrames
              // restarts it and resets the frame numbering.
              StopStream();
              int numParams = 1;
              m_featureParams[0] = (int) value;
              ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.GainHDR, FeatureFlags.Manual, numParams,
                                            m_featureParams));

              // The value is read back so that the device's accepted value ends up in
              // m_featureParams. m_hdrMode is updated only after both calls succeed.
              FeatureFlags flagsOut = 0;
              ThrowIfRetFail(Api.GetFeature(m_devHandle, Feature.GainHDR, ref flagsOut, ref numParams,
                                            m_featureParams));

              Log.TraceDebug("HdrMode set to {0}", value);

              // If the set or get call throws, m_hdrMode keeps its previous value, so a retry with
              // the same value is attempted again.
              m_hdrMode = value;

              GC.KeepAlive(this);
              break;

            case HdrReadoutMode.Undefined:
              throw new ArgumentOutOfRangeException(String.Format("Attempt to set HdrMode to invalid value: {0}.",
                                                                  value));
            default:
              throw new ArgumentOutOfRangeException(String.Format("Attempt to set HdrMode to invalid value: {0}.",
                                                                  (int) value));
          }
        }
      }
    }

    /// <summary>
    /// Set the current well depth.
    /// </summary>
    public SensorWellDepth WellDepth
    {
      get { return m_wellDepth; }
      set
      {
        Log.TraceDebug("Selecting well depth of {0}.", value);

        // Setting the value it already holds skips the device call. After a disconnect the value
        // is Undefined, so the next connect always applies it.
        if (value != m_wellDepth)
        {
          int depthNum;
          switch (value)
          {
            case SensorWellDepth.Shallow:
              // The SDK's depth selector is inverted compared with the enum: Shallow maps to 1 and
              // Deep maps to 0.
              depthNum = 1;
              break;
            case SensorWellDepth.Deep:
              depthNum = 0;
              break;
            case SensorWellDepth.Undefined:
              throw new InvalidOperationException("Attempt to set SensorWellDepth to invalid value: Undefined.");
            default:
              throw new ArgumentOutOfRangeException(String.Format("Attempt to set WellDepth to invalid value: {0}.",
                                                                  (int) value));
          }
          // The return value of this call is not checked, so m_wellDepth is updated even if the
          // device rejected the change.
          PL_SensorExtendedSetWellDepth(m_devHandle, depthNum);

          m_wellDepth = value;
        }

        Log.TraceDebug("Well depth selected.");

        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Allow the external client logic to record the HDR gain once determined.
    /// </summary>
    /// <param name="gain">The gain, as returned from GetHdrMergeAndLaserScanMatrix.</param>
    public void RecordGain(double gain)
    {
      m_hdrGain = gain;
    }

    /// <summary>
    /// Allow the external client logic to record the offset settings once determined.
    /// </summary>
    /// <param name="offsetNormalGain">The offset at normal gain, as returned from GetHdrMergeAndLaserScanMatrix.</param>
    /// <param name="offsetHdrGain">The offset value for the HDR gain, as returned from
    /// GetHdrMergeAndLaserScanMatrix.</param>
    public void RecordOffset(ushort offsetNormalGain, ushort offsetHdrGain)
    {
      m_offsetNormal = offsetNormalGain;
      m_offsetHdr = offsetHdrGain;
    }

    /// <summary>
    /// In electrons/ADU, the expected read noise that the camera will see at the current settings.
    /// </summary>
    /// <param name="binning">Binning settings.</param>
    /// <param name="gain">Gain settings.</param>
    /// <param name="bits">Bit-depth settings.</param>
    /// <returns>The expected read-noise at the specified parameter.</returns>
    public virtual float ExpectedReadNoise(byte binning, byte gain, byte bits)
    {
      ValidateConnection();
      Range<ushort> offsetRange = this.AvailableOffsetRange;
      ValidateCameraSettings(binning, gain, bits, offsetRange.Min);
      // These numbers are informed by the sensor datasheet.
      // We include the square root of the binning correction to be consistent with formula (F.12)
      // in the SOW.
      float varComponent = gain;
      // With binning, the gain value is divided by the square root of the bin factor. For example,
      // gain 4 with bin 2 gives about 2.83.
      return binning == 1 ? varComponent : (float) (varComponent / System.Math.Sqrt(binning));
    }

    /// <summary>
    /// The readout offset value, given the optical characteristics of the thresholding mode
    /// employed by the camera and bits-per-pixel setting.
    /// </summary>
    /// <param name="binning">Binning settings.</param>
    /// <param name="gain">Gain settings.</param>
    /// <param name="bits">Bit-depth settings.</param>
    /// <returns>The expected noninterpolated dark signal.</returns>
    public virtual float NominalDarkSignal(byte binning, byte gain, byte bits)
    {
      ValidateConnection();
      Range<ushort> offsetRange = this.AvailableOffsetRange;
      ValidateCameraSettings(binning, gain, bits, offsetRange.Min);
      // These numbers are informed by the sensor datasheet.
      ushort offset = bits == 14 ? m_offsetHdr : m_offsetNormal;
      // The dark signal scales with the number of binned pixels, so a 2x2 bin gives 4 times the
      // offset. At 8 bits it is divided by 16, the 12-to-8-bit reduction.
      float gainScale = binning * binning;
      return bits == 8 ? gainScale * offset * 0.0625f : gainScale * offset;
    }

    /// <summary>
    /// The recommend offset setting to create a frame as of a reasonable readout mode for
    /// the camera, given binning and gain settings (since cameras are defined to maintain
    /// the dark signal range independent of gain).
    /// </summary>
    /// <param name="binning">Binning settings.</param>
    /// <param name="gain">Gain settings.</param>
    /// <returns>The recommended offset setting for the camera to achieve the noted dark signal.
    /// </returns>
    public virtual ushort RecommendedOffset(byte binning, byte gain)
    {
      ValidateConnection();
      // This may need to be changed to be configurable in the future.
      return m_offsetRange.Min;
    }

    /// <summary>
    /// Enables or disables the trigger output signal.
    /// </summary>
    /// <param name="enabled">True if and only if the output should be enabled.</param>
    public virtual void EnableTriggerOut(bool enabled)
    {
      // Make sure the camera is in the right mode, since we don't have a specific
      // command to accomplish this.
      if (enabled)
      {
        ConfigureTriggerOut(m_triggerOutType, 0f);
      }
      else
      {
        TriggerOutType savedType = m_triggerOutType;
        ConfigureTriggerOut(TriggerOutType.AlwaysOff, 0f);
        m_triggerOutType = savedType;
      }
    }

    /// <summary>
    /// Axe whatever frames we currently have pending on the camera. Doesn't
    /// guarantee that there isn't a transaction in progress, but does guarantee
    /// that any in-transaction frames will be dropped.
    /// </summary>
    public virtual void CancelAcquire()
    {
      Log.TraceDebug("Canceling acquisition on the {0} camera.", this.Description.CameraName);
      StopStream();
      // Resetting both indices to 0 makes GetNextFrame throw until a new series is started.
      // Setting the cancel flag releases any poll already in progress.
      m_acquisitionUnderway = false;
      m_nextImageIndex = 0;
      m_frameCount = 0;
      m_cancelAcquireRequested = true;
    }

    /// <summary>
    /// Determines if the imaging sensor has completed its exposure, and waits if not.
    /// </summary>
    /// <param name="waitMs">Maximum number of milliseconds to wait for exposure to finish.</param>
    /// <remarks>
    /// If the method completes within the specified number of milliseconds, returns.
    /// Otherwise, throws an ImagingSensorException.
    /// </remarks>
    /// <exception cref="ImagingSensorException">If the exposure does not complete within the time specified</exception>
    public virtual void WaitForLastExposureComplete(int waitMs)
    {
      // Given what we know of the camera so far, the act of calling GetNextFrame when
      // the possibility is that the exposure may not currently be completed (e.g. in
      // the hardware triggering case) blocks until the next frame is actually available.
      // It's slightly looser than what the interface implies, then, in that we allow
      // any amount of time, but don't do anything else with the GetNextFrame() call until
      // the next call to that function.
      if (m_acquisitionUnderway)
      {
        // The wait uses local DateTime.Now, while GetNextFrame uses UtcNow. Each wait is
        // internally consistent, but the two clocks differ.
        TimeSpan ts = new TimeSpan(0, 0, 0, 0, waitMs);
        DateTime endTime = DateTime.Now + ts;

        // This spins with Sleep(0) until GetNextFrame has consumed every pending frame, or until
        // waitMs passes. Nothing here moves m_nextImageIndex forward, so another thread has to be
        // calling GetNextFrame for this wait to finish.
        while (m_nextImageIndex < m_frameCount)
        {
          Thread.Sleep(0);

          if (endTime < DateTime.Now)
          {
            throw new ImagingSensorException(ErrorCodes.Timeout);
          }
        }

        m_acquisitionUnderway = false;
      }
    }

    /// <summary>
    /// Returns the current temperature over the imaging sensor, in deg C.
    /// </summary>
    public override float ReadTemperature()
    {
      int numParams = 1;
      FeatureFlags flags = 0;
      ThrowIfRetFail(Api.GetFeature(m_devHandle, Feature.Temperature, ref flags, ref numParams, m_featureParams));
      GC.KeepAlive(this);
      return m_featureParams[0];
    }

    /// <summary>
    /// Get nFrames from the sensor.  The behavior mimics that of the derived
    /// classes "doing their own thing" in Acquire, so we don't spray our
    /// message with SendCameraStateMessage. Doesn't do the read, doesn't return.
    /// </summary>
    /// <param name="expMs">Exposure time, in ms.</param>
    /// <param name="settings">CameraSettings instance, describes the full acquisition parameter
    /// configuration. </param>
    /// <param name="nFrames">The number of frames to acquire.</param>
    public virtual void AcquireMultipleFrames(float expMs, CameraSettings settings, int nFrames)
    {
      Log.TraceDebug("Acquiring {0} frames with exposure {1:0.0} ms.", nFrames, expMs);
      ushort frameCount;
      Size roiSize = CalculateROIExtent(settings);
      m_imageSize = roiSize;
      PutSettingsToCamera(expMs, settings);

      // Buffers must be sized after PutSettingsToCamera, because ResultBytesForCurrentSettings
      // reads the bit depth and HDR mode that the settings apply.
      AllocateBuffers((uint) nFrames);

      m_nextImageIndex = 0;
      // The frame count is truncated to ushort, so values above 65535 wrap. A count of 0 leaves
      // nothing pending, and GetNextFrame then throws.
      frameCount = (ushort) nFrames;
      m_frameCount = frameCount;
      m_acquisitionUnderway = true;

      uint ct = 0;
      // The received flags are cleared only for this series' slots, and before the stream starts,
      // so stale flags from an earlier series cannot satisfy GetNextFrame.
      if (ct < frameCount)
      {
        do
        {
          m_frameReceivedTable[ct] = false;
          ++ct;
        } while (ct < m_frameCount);
      }

      // The cancel flag is cleared before streaming starts. Otherwise a cancel left over from a
      // previous run would make GetNextFrame return immediately.
      m_cancelAcquireRequested = false;

      // Apply changes to the stream state, to make sure this is ready to go.
      StartStream();

      // This must come after StartStream. A fresh start resets m_callbackMaxFrameIndex to -1,
      // which makes the pedestal 0. When the stream was already running, the pedestal becomes one
      // past the highest frame number seen so far, so older frames fall below slot 0.
      m_callbackFrameIndexPedestal = m_callbackMaxFrameIndex + 1;

      // If we're hardware triggering, start any triggering actions now.
      if (m_triggerInType != TriggerInType.Software)
      {
        RaiseRequestTriggerEvent();
      }
    }

    /// <summary>
    /// Receives and returns a pending camera frame.
    /// </summary>
    /// <returns>A pointer to the pixel buffer.</returns>
    public virtual IntPtr GetNextFrame()
    {
      using (Lock l = new Lock(m_getNextFrameLock))
      {
        // This throws instead of waiting when nothing is pending, for example after the whole
        // series has been read or after CancelAcquire has reset the counts to zero.
        if (m_nextImageIndex >= m_frameCount)
        {
          // Can't block or anything here.
          throw new ImagingSensorException("GetNextFrame called but no images are pending,");
        }

        // SlowSoftware triggering, for now, can wait in here until the exposure
        // completes to start.
        if (m_triggerInType == TriggerInType.Software)
        {
          FireSoftwareTrigger();
        }

        TimeSpan ts = new TimeSpan(m_timeoutTimeMs * TimeSpan.TicksPerMillisecond);
        DateTime pollEnd = DateTime.UtcNow + ts;

        // The received table is checked before waiting, so a frame that the callback has already
        // delivered is returned without any sleep.
        if (!m_frameReceivedTable[m_nextImageIndex])
        {
          // The loop polls every 1 ms until the slot is marked received, CancelAcquire is called,
          // or m_timeoutTimeMs passes. On timeout the stream is stopped before the exception is
          // thrown, so the caller has to run AcquireMultipleFrames again.
          while (!m_cancelAcquireRequested)
          {
            Thread.Sleep(1);

            if (DateTime.UtcNow > pollEnd)
            {
              StopStream();

              throw new ImagingSensorException(ErrorCodes.Timeout);
            }

            if (m_frameReceivedTable[m_nextImageIndex])
            {
              break;
            }
          }
        }

        // After a cancel, slot 0 is returned without advancing the index. Its contents are
        // whatever that slot last held, and callers must not treat it as a real frame.
        if (m_cancelAcquireRequested)
        {
          return m_imageBufferList[0];
        }

        IntPtr buf = ReceiveAndProcessFrame();
        ++m_nextImageIndex;
        return buf;
      }
    }

    public virtual void ConfigureTriggerIn(TriggerInType trigType, float delayMs)
    {
      // Decode the trigger type and default the mode.
      int mode;
      switch (trigType)
      {
      case TriggerInType.Software:
        mode = 0;
        break;
      case TriggerInType.Hardware:
        mode = 0;
        break;
      case TriggerInType.SlowSoftware:
        mode = 1;
        break;
      default:
        throw new ImagingSensorException(String.Format("Unrecognized or unsupported input trigger type: {0} requested.", trigType));
      }

      m_featureParams[0] = mode;
      // The second parameter is 1 for Software and 2 for the other trigger types. The delay is
      // given in ms and sent in seconds, so 2.5 ms becomes 0.0025.
      m_featureParams[1] = trigType == TriggerInType.Software ? 1 : 2;
      m_featureParams[2] = 1;
      m_featureParams[3] = delayMs / 1000.0f;
      m_featureParams[4] = 0;

      // The stream is stopped before reconfiguring, so the trigger change takes effect on the next
      // AcquireMultipleFrames.
      StopStream();
      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.Trigger, FeatureFlags.Manual, 5,
                                    m_featureParams));
      m_triggerInType = trigType;

      GC.KeepAlive(this);
    }

    public virtual void ConfigureTriggerOut(TriggerOutType trigType, float delayMs)
    {
      // Only AutoOn and AlwaysOff are accepted. AutoOn sends mode 3 with a rising edge, and
      // AlwaysOff sends mode 1 with a falling edge. delayMs is ignored because the out-delay range
      // is 0..0.
      if (trigType == TriggerOutType.AutoOn || trigType == TriggerOutType.AlwaysOff)
      {
        int _1_manual_0_auto = 1;
        int _0_falling_1_rising;
        if (trigType == TriggerOutType.AutoOn)
        {
          _1_manual_0_auto = 3;
          _0_falling_1_rising = 1;
        }
        else
        {
          _0_falling_1_rising = 0;
        }

        m_featureParams[0] = 1.0f;// enable
        m_featureParams[1] = _1_manual_0_auto;
        m_featureParams[2] = _0_falling_1_rising;

        StopStream();

        // The count passed is 6, but only the first three slots are written here. The rest keep
        // whatever earlier calls left in the shared array.
        ThrowIfRetFail(Api.SetFeature(m_devHandle,
                                      Feature.Gpio, FeatureFlags.Manual, 6,
                                      m_featureParams));
        m_triggerOutType = trigType;

        GC.KeepAlive(this);
      }
      else
      {
        throw new ImagingSensorException(String.Format("Unrecognized output trigger type: {0} requested.", (int) trigType));
      }
    }

    #endregion // API Members

    #region Camera Protected Members
    protected override void CreateDeviceList(uint deviceCount)
    {
      m_deviceDescriptionList = new List<CameraDescription>();

      int uiNumberOfCameras = (int)deviceCount;
      int[] deviceNumbers = new int[deviceCount];
      ThrowIfRetFail(Api.GetNumberCameras(deviceNumbers, ref uiNumberOfCameras));
      CameraInformation camInfo = default(CameraInformation);
      
      for (uint numDetected = 0; numDetected < deviceCount; ++numDetected)
      {
        int tmpHandle = BadDeviceHandle;
        if ((int)Api.Initialize(deviceNumbers[numDetected], ref tmpHandle) >= 0)
        {
          if ((int)Api.GetCameraInformation(tmpHandle, ref camInfo) >= 0)
          {
            string sensorName = "Unknown or unrecognized sensor";
            Point paddedSensorSize = Point.Empty;
            int numBits = 8;
            // The D3010 and D3011 are the only models given a sensor name, the 1936x1464 padded
            // size and 12 native bits. Others get 8 bits and an empty size.
            if (NameHelpers.NamesMatch(camInfo.ModelName, "D3011") || NameHelpers.NamesMatch(camInfo.ModelName, "D3010"))
            {
              sensorName = PL_D953_SENSOR_NAME;
              paddedSensorSize.X = 1936;
              paddedSensorSize.Y = 1464;
              numBits = 12;
            }

            Log.TraceDebug("Detected camera {0} with serial number {1}.", camInfo.ModelName, camInfo.SerialNumber);

            m_deviceDescriptionList.Add(new CameraDescription(deviceNumbers[numDetected],
                                                              camInfo.FirmwareVersion,
                                                              camInfo.FpgaVersion.Substring(1),  // Drop the comma
                                                              camInfo.SerialNumber,
                                                              numBits, paddedSensorSize,
                                                              sensorName, camInfo.ModelName));
          }

          // Every probe handle is released even when the information query fails. A failed release
          // aborts the enumeration.
          ThrowIfRetFail(Api.Uninitialize(tmpHandle));
        }
      }

      GC.KeepAlive(this);
    }

    protected override void ConnectImpl(Int32 devNumber)
    {
      string sn = m_deviceDescriptionList[devNumber].SerialCode;
      m_devHandle = BadDeviceHandle; 
      int tmpHandle = 0;
      // The serial lookup above already indexes the list before this range check, so an
      // out-of-range devNumber throws from the indexer first.
      if (devNumber >= 0 && devNumber < m_deviceDescriptionList.Count)
      {
        ThrowIfRetFail(Api.Initialize(m_deviceDescriptionList[devNumber].CameraId, ref tmpHandle));
        m_devHandle = tmpHandle;

        Api.Callback cbDelegate = new Api.Callback(FrameCallback);
        // The delegate is kept in a field so the garbage collector cannot collect it while native
        // code still holds the callback.
        m_cbDelegate = cbDelegate;
        ThrowIfRetFail(Api.SetCallback2(m_devHandle, Callbacks.Frame, 0, cbDelegate));

        // Finish configuring the camera.
        HdrMode = HdrReadoutMode.None;
        // HdrMode and WellDepth go through their setters here, and their change checks force the
        // device writes after a disconnect has reset them to Undefined.
        WellDepth = SensorWellDepth.Deep;
        SetPixelFormat(PixelFormat.Mono12PackedMsfirst); // Fixed for this implementation.
        // The default shutter is 10 ms, sent in seconds.
        m_featureParams[0] = 1.0f / 100.0f; // (s)
        ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.Shutter, FeatureFlags.Manual, 1, m_featureParams));
        
        GC.KeepAlive(this);
      }
      else
      {
        throw new ArgumentOutOfRangeException(String.Format("devNumber was {0} but must be in range [0, {1}].", devNumber,
                                                            m_deviceDescriptionList.Count));
      }
    }

    protected override void DisconnectImpl()
    {
      if (IsConnected)
      {
        // The callback is removed only after the stream has stopped, so no frame can write into
        // buffers that are about to be freed.
        CancelAcquire();

        // Turn off the stream, release callbacks, and release buffers.
        StopStream();
        ThrowIfRetFail(Api.SetCallback2(m_devHandle, Callbacks.Frame, 0, null));
        // Buffers are freed after the callback has been removed, because the callback writes into
        // them.
        ReleaseBuffers();

        // Close the camera.
        Log.TraceDebug("Closing PixeLink API camera.");
        int handle = m_devHandle;
        if (handle != BadDeviceHandle)
        {
          ThrowIfRetFail(Api.Uninitialize(handle));
        }
        m_devHandle = BadDeviceHandle;

        // Reset cached values.
        m_description = null;
        m_availableBinSizes = null;
        m_availableBitDepths = null;
        m_availableGains = null;
        m_pixelInfo = default(PixelInformation);
        m_offsetRange = default(Range<ushort>);
        m_exposureTimeRangeMs = default(Range<float>);
        // The Undefined values make the next connect re-apply the HDR mode and well depth.
        m_wellDepth = SensorWellDepth.Undefined;
        m_hdrMode = HdrReadoutMode.Undefined;

        // Null some application state.
        m_nextImageIndex = 0;
        m_frameCount = 0;

        GC.KeepAlive(this);
      }
    }

    protected override void ReleaseApi()
    {
      Log.TraceDebug("Uninitializing PixeLink API.");
      {
        int handle = m_devHandle;
        if (handle != BadDeviceHandle)
        {
          // Ignore return value
          Api.Uninitialize(handle);
        }
      }
      Log.TraceDebug("PixeLink API uninitialized.");
    }

    protected override void CreateDescription(Int32 devNumber)
    {
      // Use the detected descriptions, it's filled out already.  It could be
      // dangerous if clients change the list, but I don't see us doing that.
      uint deviceId = (uint) m_deviceDescriptionList[devNumber].CameraId;

      CameraDescription d = this.GetAvailableCameras()[devNumber];
      Point paddedSensorSize = d.SensorSize;

      m_description = new CameraDescription((Int32)deviceId, d.FirmwareVersion, d.DriverVersion,
                                                d.SerialCode, 12, paddedSensorSize, d.SensorName,
                                                d.CameraName);
    }

    /// <summary>
    /// Queries the system capabilities for supported features such as binning, ROI, gain, bit depth
    /// that are not known a priori and must be concluded from system state.
    ///
    /// Populates state for:
    /// m_availableBitDepths, m_exposureTimeRangeMs, m_availableBinSizes, m_availableGains,
    /// m_pixelInfo, and m_apiVersion).
    /// </summary>
    /// <remarks>
    /// This method assumes that the PixeLINK API has been initialized.
    /// </remarks>
    protected override void QueryCapabilities()
    {
      // Can't have no temperature.  We use this to poll temperatures, so turn the
      // whole ship around if the camera doesn't have that feature.
      CameraFeature feat = new CameraFeature();
      // Each required feature is checked up front, so a camera missing one fails on connect rather
      // than in the middle of an acquisition.
      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.Temperature, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera has no temperature sensor.");

      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.GainHDR, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera does not support HDR readout.");

      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.Gpio, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera does not support GPIO.");

      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.Trigger, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera does not support triggering.");

      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.Roi, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera does not support on-chip binning.");

      ThrowIfRetFail(Api.GetCameraFeatures(m_devHandle, Feature.Shutter, ref feat));
      if (!feat.IsSupported)
        throw new ImagingSensorException(
          "This camera does not support exposure-setting.");
      
      // Store bit-depth capabilities; for the moment just the one available.
      m_availableBitDepths = new List<byte>();
      m_availableBitDepths.Add((byte)m_description.NativeBits);

      // 8 bits is offered first and 14 bits (HDR) last, so a native depth of 12 gives the list [8,
      // 12, 14].
      if (m_description.NativeBits > 8)
      {
        m_availableBitDepths.Insert(0, 8);
      }

      if (m_description.NativeBits > 8)
      {
        m_availableBitDepths.Add(14);
      }

      // Query exposure limits.  Idiotically, the implementation doesn't follow the API
      // docs and so we just ask for three and splitting it up that way.
      int argSize = 3;
      FeatureFlags flagsOut = 0;
      ThrowIfRetFail(Api.GetFeature(m_devHandle, Feature.Shutter, ref flagsOut, ref argSize, m_featureParams));
      // This aliases the shared parameter array, so it has to be read before any later SDK call
      // overwrites it.
      float[] tmpArray = m_featureParams;
      // This value is in ms despite the name, because seconds are multiplied by 1000. The maximum
      // is capped at 5000 ms.
      double maxExpFloatSec = tmpArray[2] * 1000.0;
      float actualMaximumMs;
      if (maxExpFloatSec > 5000.0)
        actualMaximumMs = 5000.0f;
      else
        actualMaximumMs = (float)maxExpFloatSec;
      m_exposureTimeRangeMs = new Range<float>(tmpArray[1] * 1000, actualMaximumMs);

      // Binning.  It looks like binning is setup such that all sensors have 1x and 2x.
      // If that turns out to be false then we can adjust the below.
      m_availableBinSizes = new List<byte>();
      m_availableBinSizes.Add(1);
      m_availableBinSizes.Add(2);

      // Gain.  Generally, all sensors are expected to support the values in the SOW, if we
      // need per-sensor variation this will need to change.
      // Per the data sheet in the working folder, we support gain settings 1-4, 6, and 8
      // here.  The other left-over in the SOW isn't true for our IMX256 and IMX421 at least.
      m_availableGains = new List<byte>();
      m_availableGains.Add(1);
      m_availableGains.Add(2);
      m_availableGains.Add(3);
      m_availableGains.Add(4);
      m_availableGains.Add(6);
      m_availableGains.Add(8);

      // The dB values equal 20*log10 of each gain factor, for example a gain of 2 gives 6.02 dB
      // and a gain of 8 gives 18.06 dB. The keys must match m_availableGains exactly, or SetGain
      // throws KeyNotFoundException.
      m_gainTable = new Dictionary<byte, float>();
      m_gainTable[1] = 0.0f;
      m_gainTable[2] = 6.02f;
      m_gainTable[3] = 9.54f;
      m_gainTable[4] = 12.04f;
      m_gainTable[6] = 15.56f;
      m_gainTable[8] = 18.06f;

      m_pixelInfo = new PixelInformation(4500, 4500, 24000, 24000, 0);

      m_apiVersion = new CameraApiVersion(4, 2);

      // An offset range of 0 to 0 is degenerate.
      m_offsetRange = new Range<ushort>(0, 0);

      // This range was determined empirically with an oscilloscope.  It poses
      // an upper bound that we've empirically observed and think is reasonable
      // for this camera.
      m_triggerInDelayRange = new Range<float>(0.0f, 2.5f);

      // This camera doesn't support any obvious way to take advantage of a delay
      // between an exposure-in and camera-out electrical signal.  Therefore,
      // this is "unsupported."
      m_triggerOutDelayRange = new Range<float>(0.0f, 0.0f);

      GC.KeepAlive(this);
    }

    protected override void ValidateROI(CameraSettings settings)
    {
      Point chargestorage = this.m_description.SensorSize;
      Rectangle roi = settings.ROI;

      // The ROI must lie inside the padded sensor size, with its origin and size multiples of 16
      // horizontally and 8 vertically. For example, (16, 8, 1920, 1080) passes.
      if (roi.Top >= 0 && roi.Left >= 0 && roi.Right <= chargestorage.X && roi.Bottom <= chargestorage.Y)
      {
        if (roi.Location.X % 16 == 0 && roi.Location.Y % 8 == 0)
        {
          if (roi.Width % 16 == 0 && roi.Height % 8 == 0)
          {
            return;
          }

          Size sz = roi.Size;
          throw new ImagingSensorException(String.Format("Requested ROI size {0} is not evenly divisible by (16, 8).", sz));
        }

        Point origin = roi.Location;
        throw new ImagingSensorException(String.Format("Requested ROI origin {0} is not evenly divisible by (16, 8).", origin));
      }

      throw new ImagingSensorException(String.Format("Requested ROI of {0} is not within the bounds of the sensor.", roi));
    }

    /// <summary>
    /// Applies a new exposure value for the acquisition.
    /// </summary>
    /// <param name="expMs">The new exposure time in ms.</param>
    /// <returns>The final (actual applied) exposure time.</returns>
    protected override float SetExposureTimeMs(float expMs)
    {
      ValidateConnection();

      Range<float> expR = this.ExposureTimeRange;
      if (!expR.Contains(expMs))
      {
        throw new ImagingSensorException("Requested exposure value is out of range.");
      }

      // In SlowSoftware mode the exposure is handed to the event handlers instead of the device,
      // and the returned value is truncated to whole microseconds. For example, 12.3456 ms returns
      // 12.345.
      if (m_triggerInType == TriggerInType.SlowSoftware)
      {
        RaiseExposureTimeChangedEvent(expMs);
        double quant = expMs * 1000.0;
        return (int)(quant) / 1000.0f;
      }

      // The SDK takes the shutter time in seconds, so 20 ms is sent as 0.02.
      m_featureParams[0] = expMs / 1000.0f;
      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.Shutter, FeatureFlags.Manual, 1, m_featureParams));
      GC.KeepAlive(this);
      return expMs;
    }

    /// <summary>
    /// Applies a new analog gain value for the acquisition.
    /// </summary>
    /// <param name="gainFactor">The new gain setting.</param>
    protected override void SetGain(byte gainFactor)
    {
      ValidateConnection();

      if (!this.AvailableGains.Contains(gainFactor))
      {
        throw new ImagingSensorException("Requested gain is not one of the AvailableGains values.");
      }

      m_featureParams[0] = m_gainTable[gainFactor];

      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.Gain, FeatureFlags.Manual, 1, m_featureParams));

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Applies a new pixel binning value for the acquisition.
    /// </summary>
    /// <param name="binFactor">The new binning setting.</param>
    protected override void SetBinning(byte binFactor)
    {
      ValidateConnection();

      if (!this.AvailableBinSizes.Contains(binFactor))
      {
        throw new ImagingSensorException("Requested binning is not one of the AvailableBinSizes values.");
      }

      // The first two values are fixed mode parameters, and the same bin factor is applied
      // horizontally and vertically.
      m_featureParams[0] = 2.0f;
      m_featureParams[1] = 0.0f;
      float bf = binFactor;
      m_featureParams[2] = bf;
      m_featureParams[3] = bf;

      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.PixelAddressing, FeatureFlags.Manual, 4, m_featureParams));

      GC.KeepAlive(this);
    }

    protected override void SetOffset(ushort offset)
    {
      ValidateConnection();
      Range<ushort> r = this.AvailableOffsetRange;
      if (!r.Contains(offset))
      {
        throw new ImagingSensorException("Requested offset value is out of range.");
      }
    }

    protected override void SetBitDepth(byte bitDepth)
    {
      m_bitDepth = bitDepth;
      // Bit depth 14 is the only value that selects interleaved HDR, and every other depth turns
      // HDR off. m_bitDepth is stored first because the setter's StopStream and the buffer sizing
      // depend on it.
      HdrReadoutMode hdr = 14 == bitDepth ? HdrReadoutMode.Interleaved : HdrReadoutMode.None;
      this.HdrMode = hdr;
    }

    protected override void ApplySettings(CameraSettings settings)
    {
      // We might need to restart the stream, so it'll be up.
      StopStream();

      base.ApplySettings(settings);

      // Only readout speeds other than QualityOfService and Normal are accepted. The ROI is sent
      // after base.ApplySettings so that it follows the binning.
      if (settings.Speed != ReadoutSpeed.QualityOfService && settings.Speed != ReadoutSpeed.Normal)
      {
        Rectangle r = settings.ROI;

        m_featureParams[0] = r.Left;
        m_featureParams[1] = r.Top;
        m_featureParams[2] = r.Width;
        m_featureParams[3] = r.Height;

        ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.Roi, FeatureFlags.Manual, 4, m_featureParams));

        GC.KeepAlive(this);
      }
      else
      {
        throw new ArgumentException(string.Format("Readout speed cannot be set to the unsupported value {0}.", settings.Speed));
      }
    }

    /// <summary>
    /// How many bytes we need to have per pixel, such that the average number of
    /// samples-per-pixel actually times that number is the number of bytes the PixeLINK
    /// API will return for each frame.  (We usually account for this automatically, but
    /// in this case the sensor returns two samples for every pixel in a line, and we
    /// need to account for it somewhere.
    /// </summary>
    protected override uint SamplesPerPixel
    {
      get
      {
        // Interleaved HDR delivers two samples per pixel, and AllocateBuffers and FrameCallback
        // double their widths the same way.
        return m_hdrMode == HdrReadoutMode.Interleaved ? 2u : 1u;
      }
    }

    #endregion

    #region Camera Private Members
    
    private void ReleaseBuffers()
    {
      foreach (IntPtr ip in m_imageBufferList)
      {
        Marshal.FreeHGlobal(ip);
      }

      m_imageBufferList.Clear();
    }

    // Assumes that m_imageSize frames are already configured.
    private uint m_existingBufSize;

    private void AllocateBuffers(uint nRequired)
    {
      // Modify the app buffer as needed.
      uint bufSize = ResultBytesForCurrentSettings();

      // Reuse is allowed only when the old buffers are at least as large as needed. Any shortfall
      // frees all of them, so every buffer in the list always has size m_existingBufSize.
      if (m_imageBufferList.Count > 0)
      {
        // to re-use a buffer, the buffer must be big enough to hold the current settings,
        // but not too big.  Result buffers can't be "too big."
        uint existing = m_existingBufSize;
        if (existing >= bufSize)
        {
          // The existing buffer might be larger than what's needed, so resize our buffer to the
          // existing size so that we don't unnecessarily reallocate.
          bufSize = existing;
        }
        else
        {
          ReleaseBuffers();
        }
      }

      // The list only grows, never shrinks, so a later shorter series reuses the extra buffers,
      // and the callback's range check uses the full list count.
      if ((uint)m_imageBufferList.Count < nRequired)
      {
        do
        {
          Log.TraceDebug("Allocating buffers with {0} bytes per image.", bufSize);
          {
            IntPtr alloc = Marshal.AllocHGlobal((int)bufSize);
            m_imageBufferList.Add(alloc);
            m_existingBufSize = bufSize;
          }
        } while ((uint)m_imageBufferList.Count < nRequired);
      }

      var ridx = m_frameReceivedTable;
      // The received table is replaced only when it is too short. Entries beyond nRequired are
      // left stale and are not read for this series.
      if (ridx == null || (uint)ridx.Length < nRequired)
      {
        m_frameReceivedTable = new bool[(int)nRequired];
      }
    }

    private uint ResultBytesForCurrentSettings()
    {
      // Output is 1 byte per pixel at 8 bits or less and 2 otherwise, doubled in interleaved HDR.
      // For example, 1920x1080 at 14 bits gives 1920*1080*2*2 bytes.
      int spp = m_hdrMode == HdrReadoutMode.Interleaved ? 2 : 1;
      int bytesPerPixel = m_bitDepth <= 8 ? 1 : 2;
      // The int product can overflow before the cast to uint when the ROI is very large.
      return (uint)(m_imageSize.Width * m_imageSize.Height * bytesPerPixel * spp);
    }

    private uint RawBufferSizeForCurrentSettings()
    {
      int spp = m_hdrMode == HdrReadoutMode.Interleaved ? 2 : 1;
      return (uint)(m_imageSize.Width * m_imageSize.Height * spp * 2);
    }

    private IntPtr ReceiveAndProcessFrame()
    {
      return m_imageBufferList[m_nextImageIndex];
    }

    private void FireSoftwareTrigger()
    {
      // The raw size always assumes 2 bytes per sample, for example 1920*1080*1*2 bytes in non-HDR
      // mode. The frame data itself arrives through FrameCallback, because no buffer is passed
      // here.
      uint bufferSize = RawBufferSizeForCurrentSettings();
      FrameDescriptor camInfo = default(FrameDescriptor);
      ThrowIfRetFail(Api.GetNextFrame(m_devHandle, (int)bufferSize, null, ref camInfo));
      GC.KeepAlive(this);
    }

    private void SetPixelFormat(PixelFormat format)
    {
      m_featureParams[0] = (int)format;
      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.PixelFormat, FeatureFlags.Manual, 1, m_featureParams));
      m_pixelFormat = format;
        
      switch (format)
      {
        case PixelFormat.Mono8:
          // Each pixel format gets its own frame rate: 140 for 8 bits, 93 for 12-bit packed, and
          // 70 otherwise.
          m_featureParams[0] = 140f;
          break;
        case PixelFormat.Mono12Packed:
        case PixelFormat.Mono12PackedMsfirst:
          m_featureParams[0] = 93f;
          break;
        case PixelFormat.Mono16:
        default:
          m_featureParams[0] = 70f;
          break;
      }

      ThrowIfRetFail(Api.SetFeature(m_devHandle, Feature.FrameRate, FeatureFlags.Manual, 1, m_featureParams));
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Receive and process the frame callback.
    /// </summary>
    /// <param name="camHandle">The handle value from PixeLINK.</param>
    /// <param name="imageData">Pointer to the result image buffer.</param>
    /// <param name="dataFormat">The format of the result image buffer.</param>
    /// <param name="frameDescriptor">Decodable information about the frame contents.</param>
    /// <param name="context">User-defined data length.</param>
    /// <returns>Zero on success; a PixeLINK error otherwise.</returns>
    private unsafe int FrameCallback(int camHandle, IntPtr imageData, PixelFormat dataFormat, ref FrameDescriptor frameDescriptor, int context)
    {
      // This runs on the SDK callback thread, not on the thread that calls GetNextFrame. The only
      // handoff is m_frameReceivedTable, which is set after the pixels are written into the slot.
      int pixelCount = DrawingUtil.Area(m_imageSize);
      
      // This is the pixel count after binning, for example a 1920x1080 ROI at 2x2 gives 960*540. A
      // mismatch is only logged, and the frame is still converted at m_imageSize dimensions.
      int workingPixelCount = (frameDescriptor.RoiWidth / frameDescriptor.PixelAddressingValueHorizontal) *
                              (frameDescriptor.RoiHeight / frameDescriptor.PixelAddressingValueVertical);
      if (workingPixelCount != pixelCount)
      {
        Log.TraceError("Frame has {0} pixels; expected {1}.", workingPixelCount, pixelCount);
      }

      if (dataFormat != m_pixelFormat)
      {
        Log.TraceError("Frame has format {0}; expected {1}.", dataFormat, m_pixelFormat);
      }

      // Bug fix (hopefully) to handle overlap between GPIO frame request callback and the callbacks for the images
      // that show up after GPIO request.
      //
      // On the latest generation of these cameras the SDK does asynchronous work in different threads, so occasionally,
      // especially in a tight "low-exposure" situation, the below statement about our exposures may be violated.
      //
      // To correct for these situations we'll keep track of the first frame number that's ever been returned and
      // subtract it from the frame count.
      int oldMax = m_callbackMaxFrameIndex;
      int fn = frameDescriptor.FrameNumber;
      int newMax = oldMax > fn ? oldMax : fn;
      m_callbackMaxFrameIndex = newMax;

      // Callback frame numbers keep counting across stream restarts, so subtracting the pedestal
      // captured right after StartStream maps the first frame of this acquisition to buffer slot
      // 0. For example, a pedestal of 41 and FrameNumber 43 give slot 2. Frames outside [0, buffer
      // count) are only logged and never mark a slot as received, so GetNextFrame keeps polling
      // for them.
      int baseSub = frameDescriptor.FrameNumber - m_callbackFrameIndexPedestal;
      if (baseSub >= 0 && baseSub < m_imageBufferList.Count)
      {
        int spp = m_hdrMode == HdrReadoutMode.Interleaved ? 2 : 1;
        // In interleaved HDR each line holds two samples per pixel, so the raw working width is
        // doubled. realSize further down halves it again to get the output image size.
        Size wdim = new Size(m_imageSize.Width * spp, m_imageSize.Height);
        IntPtr dest = m_imageBufferList[baseSub];

        PixelMath.PixelFormat f;
        uint maxBit;
        if (dataFormat == PixelFormat.Mono16)
        {
          // Mono16 data is MSB-aligned, so the shift is 16 minus the native bits. For example, 12
          // native bits give a shift of 4. Packed formats need no shift.
          maxBit = (uint)(16 - m_description.NativeBits);
          f = PixelMath.PixelFormat.BigEndian;
        }
        else
        {
          maxBit = 0;
          f = PixelMath.PixelFormat.Native;
        }

        IntPtr pinDest = new IntPtr((void*)dest);
        Size realSize = new Size((int)((uint)wdim.Width / (uint)spp), wdim.Height);
        switch (m_bitDepth)
        {
          case 8:
            {
              PixelMath.TakeMSByteRotateAndPack(pinDest, imageData, wdim, f);
              break;
            }
          case 12:
            {
              PixelMath.ByteSwapShiftAndRotate(pinDest, imageData, wdim, maxBit, f);

              // The output is clamped to the 12-bit range 0..4095.
              Transform.AddWordInPlace(pinDest, realSize, 1, 0, 4095);
              break;
            }
          case 14:
            {
              // This merges the two interleaved gain samples into a single value using the
              // recorded HDR gain and the two offsets. RecordGain and RecordOffset must have been
              // called first, otherwise zeros are used.
              PixelMath.MergeSplitGainImage(pinDest, imageData, wdim, maxBit, m_hdrGain,
                                            m_offsetHdr, m_offsetNormal, 16383, 4094, f);

              // The output is clamped to the 14-bit range 0..16383.
              Transform.AddWordInPlace(pinDest, realSize, 7, 0, 16383);
              break;
            }
          default:
            Log.TraceError("Unrecognized bit-depth {0} was requested.", m_bitDepth);
            break;
        }

        // The slot is marked received only after the conversion into the buffer has finished, so
        // the polling loop in GetNextFrame never returns a half-written buffer.
        m_frameReceivedTable[baseSub] = true;
      }
      else
      {
        Log.TraceError("Frame number {0} incompatible with buffer store of {1} frames.", baseSub, m_imageBufferList.Count);
      }

      // The callback always returns 0, even when the frame was dropped or the bit depth was not
      // recognized.
      return 0;
    }


    /// <summary>
    /// Start or resume the PixeLINK API stream.  This is idiotic, and needs to be called after configuring
    /// the on-chip binning and other things in the stream.
    /// </summary>
    private void StartStream()
    {
      if (!m_streamingEnabled)
      {
        // The callback count is based on a the number of frames heard since the last NEW stream.  I.e., we
        // shouldn't strobe the camera if it's not necessary, as pause/stop stream each do that.
        m_callbackMaxFrameIndex = -1;
        ThrowIfRetFail(Api.SetStreamState(m_devHandle, StreamState.Start));
      }

      m_streamingEnabled = true;
      GC.KeepAlive(this);
    }

    private void PauseStream()
    {
      ThrowIfRetFail(Api.SetStreamState(m_devHandle, StreamState.Pause));
      m_streamingEnabled = false;
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Stop the PixeLINK API stream for reconfiguration, or at the end of a capture
    /// </summary>
    private void StopStream()
    {
      // The stream is always stopped, even when it is already stopped, so every caller can invoke
      // this unconditionally.
      ThrowIfRetFail(Api.SetStreamState(m_devHandle, StreamState.Stop));
      m_streamingEnabled = false;
      GC.KeepAlive(this);
    }
    #endregion
  }
}
