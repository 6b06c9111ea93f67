using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition.Impl
{
/// <summary>
/// Base class for implementing unmanaged imaging sensors.
/// </summary>
public partial class SensorBase: IDisposable
{
   #region Construction and Destruction
   /// <summary>
   /// Initializes a new instance of the <see cref="SensorBase"/> class.
   /// </summary>
   /// <param name="className">Used for diagnostic reporting.</param>
   public SensorBase( string className )
   {
      // Every cached capability starts null, so validation only works once a connection has filled
      // them in.
      m_className = className;
      m_description = null;
      m_deviceDescriptionList = null;
      m_availableBitDepths = null;
      m_availableBinSizes = null;
      m_availableGains = null;
      // A null record and a zero exposure make the first PutSettingsToCamera apply settings, and
      // apply the exposure unless it is within 0.5 µs of zero.
      m_lastSettings = null;
      m_lastExposure = 0;

      Log.TraceInformation( "Creating new {0} object.", m_className );
   }

   /// <summary>
   /// Disconnect does nothing when not connected, so this cleanup also runs on an instance that
   /// never connected.
   /// </summary>
   void ReleaseSensor()
   {
      Log.TraceInformation( "Finalizer called on {0} object.", m_className );
      Disconnect();
      ReleaseApi();
   }

   /// <summary>
   /// Both Dispose paths end up in the same cleanup.
   /// </summary>
   void Destroy()
   {
      ReleaseSensor();
   }

   /// <summary>
   /// Runtime finalizer; runs the same cleanup when Dispose was not called.
   /// </summary>
   ~SensorBase()
   {
      Dispose(false);
   }
   #endregion

   #region Constants
   #endregion

   #region Fields

   /// <summary>
   /// The simple class name used during tracing.
   /// </summary>
   protected string m_className;

   /// <summary>
   /// Gets all the diagnostic pixel information associated with the current sensor
   /// such as native size, offsets, and sample size information.
   /// </summary>
   protected PixelInformation m_pixelInfo;

   /// <summary>
   /// Gets the API implementation version of the current sensor driver.
   /// </summary>
   protected CameraApiVersion m_apiVersion;

   /// <summary>
   /// Stores general description fields about the present device/camera being operated.
   /// </summary>
   protected CameraDescription m_description;

   /// <summary>
   /// The info found for all devices present on the main driver.
   /// </summary>
   protected List<CameraDescription> m_deviceDescriptionList;

   /// <summary>
   /// The available exposure time range found in CameraProperties.ExposureTimeRange.
   /// </summary>
   protected Range<float> m_exposureTimeRangeMs;

   /// <summary>
   /// The available bit depths found in CameraProperties.AvailableBitDepths.
   /// </summary>
   protected List<byte> m_availableBitDepths;

   /// <summary>
   /// The available binning sizes found in CameraProperties.AvailableBinSizes.
   /// </summary>
   protected List<byte> m_availableBinSizes;

   /// <summary>
   /// The available gains found in CameraProperties.AvailableGains.
   /// </summary>
   protected List<byte> m_availableGains;

   /// <summary>
   /// The available offset range found in CameraProperties.OffsetRange.
   /// </summary>
   protected Range<ushort> m_offsetRange;
   #endregion

   #region Properties

   /// <summary>
   /// Gets the API implementation version of the current sensor driver.
   /// </summary>
   public virtual CameraApiVersion ApiVersion
   {
      get { return m_apiVersion; }
   }

   /// <summary>
   /// Gets a value indicating whether this instance is in the connected state.
   /// </summary>
   public virtual bool IsConnected 
   { 
      // Marshalled as a one-byte boolean for interop callers.
      [return: MarshalAs( UnmanagedType.U1 )] 
      get 
      { 
         // The base always reports disconnected, so ValidateConnection and everything calling it
         // throws until a derived class overrides this.
         return false; 
      }
   }

   /// <summary>
   /// Gets a value indicating whether the the sensor hardware
   /// supports a temperature sensor.
   /// </summary>
   public virtual bool HasTemperatureSensor
   { 
      [return: MarshalAs( UnmanagedType.U1 )] 
      get 
      { 
         return false; 
      }
   }

   /// <summary>
   /// Gets available exposure time range in milliseconds.
   /// May depend on settings currently in use.
   /// </summary>
   public virtual Range<float> ExposureTimeRange 
   {
      get 
      { 
         return m_exposureTimeRangeMs; 
      }
   }

   /// <summary>
   /// Gets the available bit depths for the present sensor.
   /// </summary>
   public virtual List<byte> AvailableBitDepths 
   {
      get 
      { 
         return m_availableBitDepths; 
      }
   }

   /// <summary>
   /// Gets the available bin sizes for the present sensor.
   /// </summary>
   public virtual List<byte> AvailableBinSizes 
   {
      get 
      { 
         return m_availableBinSizes; 
      }
   }

   /// <summary>
   /// Gets the available gains as defined in CameraProperties.AvailableGains.
   /// </summary>
   public virtual List<byte> AvailableGains 
   {
      get 
      { 
         return m_availableGains; 
      }
   }

   /// <summary>
   /// Gets the available offset ranges for the present sensor.
   /// </summary>
   public virtual Range<ushort> AvailableOffsetRange
   {
      get 
      { 
         return m_offsetRange; 
      }
   }

   /// <summary>
   /// Gets a CameraDescription class instance that contains
   /// basic information about the device.
   /// </summary>
   public virtual CameraDescription Description 
   {
      get 
      { 
         return m_description; 
      }
   }

   /// <summary>
   /// Gets all the diagnostic pixel information associated with the current sensor
   /// such as native size, offsets, and sample size information.
   /// </summary>
   public virtual PixelInformation PixelInfo 
   {
      get 
      { 
         return m_pixelInfo; 
      }
   }

   #endregion

   #region Public

   /// <summary>
   /// Connects to the device specified with 'devNum' (zero-based) up to the number
   /// of devices specified in the call to Initialize().
   /// </summary>
   /// <param name="devNum">The zero-based absolute device number.</param>
   public virtual void Connect( int devNum )
   {
      // Refuses to reconnect while connected, so a device must be disconnected before another is
      // opened.
      if ( IsConnected )
      {
         throw new ImagingSensorException( "Connect() failed - already connected to another device." );
      }

      int devCount = GetAvailableCameras().Count;

      // Indexes are zero-based, so with 2 devices present only 0 and 1 pass this check.
      if ( devNum >= devCount )
      {
         throw new ImagingSensorException( 
            String.Format( 
               "Attempted to Connect device at 0-based index {0} but {1} device(s) are present.", 
               devNum, 
               devCount ) );
      }

      Log.TraceInformation( "Connecting to sensor type: {0}.", m_className );

      ConnectImpl(devNum);
      // The description must exist before the log line below reads its fields.
      CreateDescription( devNum );

		Log.TraceInformation(
         "Connected successfully to sensor {0} with ID {1}, " +
         "firmware version {2}, driver version {3}, and serial number {4}.",
         m_description.CameraName,
         m_description.CameraId,
         m_description.FirmwareVersion,
         m_description.DriverVersion,
         m_description.SerialCode );

      // Capabilities are read only after connecting; until then the Available* lists stay null and
      // settings cannot be validated.
      QueryCapabilities();
   }

   /// <summary>
   /// Disconnects from the present device/camera.
   /// </summary>
   public virtual void Disconnect()
   {
      // Only connected instances log and call DisconnectImpl, so a repeated Disconnect has no
      // effect.
      if( IsConnected )
      {
         Log.TraceInformation( 
            "Disconnecting sensor {0} with ID {1}.", 
            m_description.CameraName,
            m_description.CameraId );

         DisconnectImpl();
      }
   }

   /// <summary>
   /// Throws an exception if the Connect() method has not been successfully
   /// called to link with a valid device.
   /// </summary>
   public virtual void ValidateConnection()
   {
      if( !IsConnected )
      {
         Log.TraceWarning( "No connection to sensor." );
         throw new ImagingSensorException( "Not presently connected to a sensor." );
      }
   }

   /// <summary>
   /// Consumes, the One Time Setup (OTS) call, for setting aside
   /// resources prior to an acquisition.
   /// </summary>
   public virtual void PrepareToAcquire()
   {
   }

   /// <summary>
   /// Applies CameraSettings and exposure time to the imaging sensor.
   /// </summary>
   /// <param name="expMs">The exposure time in milliseconds.</param>
   /// <param name="settings">The CameraSettings to be applied.</param>
   public virtual void PutSettingsToCamera( float expMs, CameraSettings settings )
   {
      // Settings go first because the exposure range may depend on the settings in use, and
      // ApplyExposure checks against that range.
      if( SettingsDifferFromLast( settings ) )
      {
         ApplySettings( settings );
      }

      // Each part is sent only when it changed, so calling this before every frame costs nothing
      // when nothing changed.
      if( ExposureDiffersFromLast( expMs ) )
      {
         ApplyExposure( expMs );
      }
   }

   /// <summary>
   /// Executes an acquisition for 8bit image depths or less.
   /// The outbound image reference [in] will have its contents deallocated if 
   /// it's dimensions or sample size do not match those that are required.
   /// A new contiguous array will then be allocated and returned in [in,out] im.
   /// N.B. By design, this method will only copy the ROI from the native image
   /// sensor bounds if this was part of the CameraSettings.
   /// </summary>
   /// <param name="expMs">Exposure time in milliseconds.</param>
   /// <param name="settings">The camera settings.</param>
   /// <param name="im">An 8bit reference to the image container. If the settings command
   /// a reallocation of the container, only then will the image contents be changed. </param>
   public virtual void Acquire( float expMs, CameraSettings settings, ref byte[,] im )
   {
      AcquireBytesChecked( expMs, settings, ref im, "Bit depth exceeds 8 bits but image is Byte type." );
   }

   /// <summary>
   /// Executes an acquisition for 16bit image depths greater than 8 bits - up to 16 bits.
   /// The outbound image reference [in] will have its contents deallocated if 
   /// it's dimensions or sample size do not match those that are required.
   /// A new contiguous array will then be allocated and returned in [in,out] im.
   /// N.B. By design, this method will only copy the ROI from the native image
   /// sensor bounds if this was part of the CameraSettings.
   /// </summary>
   /// <param name="expMs">Exposure time in milliseconds.</param>
   /// <param name="settings">The camera settings.</param>
   /// <param name="im">A 16bit reference to the image container. If the settings command
   /// a reallocation of the container, only then will the image contents be changed. </param>
   public virtual void Acquire(float expMs, CameraSettings settings, ref ushort[,] im)
   {
      AcquireWordsChecked( expMs, settings, ref im, "Bit depth is 8 bits or less but image is UInt16 type." );
   }

   #endregion

   #region Virtual Protected

   #region Settings
   /// <summary>
   /// Applies the gain, offset and binning to the camera based
   /// on device setup class.
   /// <param name="settings">The settings describing gain, offset and binning</param>
   /// </summary>
   protected virtual void ApplySettings( CameraSettings settings )
   {
      // Reads m_description, so this needs a completed Connect.
      Log.TraceDebug( "Putting settings to sensor {0} with ID {1}.", m_description.CameraName, m_description.CameraId );
      Log.TraceDebug( "Gain={0}, binning={1}, offset={2}.", settings.Gain, settings.Binning, settings.Offset );

      // All checks run before any setter, so a request that fails validation changes nothing on
      // the device.
      ValidateConnection();
      ValidateCameraSettings( 
         settings.Binning, 
         settings.Gain, 
         settings.Bits,
         (ushort)settings.Offset );

      ValidateImageRotation( settings );
      ValidateROI( settings );

      // The device is set in this order: gain, binning, offset, then bit depth.
      SetGain( (byte) settings.Gain );
      SetBinning( (byte) settings.Binning );
      SetOffset( (ushort) settings.Offset );
      SetBitDepth( (byte) settings.Bits );

      // Recorded only after every setter returned, so a throw leaves the old record and the next
      // call applies the settings again.
      m_lastSettings = settings.DeepCopy();
   }

   /// <summary>
   /// Applies the exposure.
   /// <param name="expMs">Exposure time in ms</param>
   /// </summary>
   protected virtual void ApplyExposure( float expMs )
   {
      Log.TraceDebug( 
         "Putting exposure time of {0:0.00} ms to sensor {1} with ID {2}.", 
         expMs,
         m_description.CameraName,
         m_description.CameraId );

      ValidateConnection();

      // Checked against the range for the settings now applied, which is why settings are applied
      // before exposure.
      if( !ExposureTimeRange.Contains( expMs ) )
      {
         throw new ImagingSensorException( string.Format( 
            "Exposure time of {0:0.000} ms lies outside the permissible range of {1:0.00} to {2:0.00} ms",
               expMs,
               ExposureTimeRange.Min,
               ExposureTimeRange.Max ) );   
      }

      float actualExposure = SetExposureTimeMs( expMs );
      Log.TraceDebug( "Exposure of {0:0.00} ms requested, set to {1:0.00}.", expMs, actualExposure );
      // Stores the requested value, not the one the device reports. If 10.0 ms is set as 9.98, a
      // later request for 10.0 is still seen as unchanged.
      m_lastExposure = expMs;
   }

   /// <summary>
   /// Gets the numer of samples to be allocated per pixel - usually 1. If a new
   /// image is allocated for a color CCD, the sample size will change.
   /// </summary>
   protected virtual uint SamplesPerPixel 
   {
      // Multiplies the image width when sizing buffers; 3 samples at a binned width of 640 give
      // 1920 columns.
      get { return 1; }
   }
   #endregion

   #region AcquireImpl
   /// <summary>
   /// Note Use of AcquireByteImpl and AcquireWordImpl should be avoided.
   /// Use only AcquireImpl since making the distinction of 8;16 bit depth makes
   /// it hard to generalize the imaging sensor for multiple interfaces.
   /// </summary>
   /// <param name="expMs"></param>
   /// <param name="settings"></param>
   /// <param name="im"></param>
   /// 
   protected void AcquireImpl(float expMs, CameraSettings settings, byte[,] im)
   {
      // Forwards to the depth-specific implementation chosen by the element type of the array.
      AcquireByteImpl(expMs,settings,im);
   }

   protected void AcquireImpl(float expMs, CameraSettings settings, UInt16[,] im)
   {
      AcquireWordImpl(expMs, settings, im);
   }
   #endregion

   #endregion

   #region Protected
   /// <summary>
   /// Requires the binning, gain, bit and offset be within specified limits.
   /// Set-methods will throw an exception when values are unacceptable.
   /// </summary>
   /// <param name="binning" >The binning to set</param>
   /// <param name="gain" >The gain to set</param>
   /// <param name="bits">The bit depth to set.</param>
   /// <param name="offset">The offset to set.</param>
   protected void ValidateCameraSettings( int binning, int gain, int bits, ushort offset )
   {
      // Values are cast to byte before the lookup, and the first failing check decides the
      // message: gain, then binning, bits, offset.
      if( !AvailableGains.Contains( (byte) gain ) )
      {
         throw new ImagingSensorException( 
            String.Format( "Gain of {0} is not supported by this imaging sensor.", gain ) );
      }

      if( !AvailableBinSizes.Contains( (byte) binning ) )
      {
         throw new ImagingSensorException( 
            String.Format( "Binning of {0} is not supported by this imaging sensor.", binning ) );
      }

      if( !AvailableBitDepths.Contains( (byte) bits ) )
      {
         throw new ImagingSensorException( 
            String.Format( "Bit depth of {0} is not supported by this imaging sensor.", bits ) );
      }

      // Relies on every capability field having been filled; the lists are null before a
      // connection.
      if( !AvailableOffsetRange.Contains( offset ) )
      {
         throw new ImagingSensorException( 
            String.Format( "Offset of {0} is outside the permissible range of {1} to {2} supported by this sensor.",
               offset, AvailableOffsetRange.Min, AvailableOffsetRange.Max ) );
      }
   }

   /// <summary>
   /// Must throw if image rotation or mirroring are requested when
   /// not available.
   /// </summary>
   protected virtual void ValidateImageRotation( CameraSettings settings )
   {
      // Either flag on its own is enough to reject the settings.
      if( settings.MirrorImage || settings.RotateImage )
      {
         throw new ImagingSensorException(
            "Image rotation and/or mirror are not supported." );
      }
   }

   /// <summary>
   /// The default implementation of SensorBase will throw if any variation
   /// from the full sensor size requested for ROI is found.
   /// Implementations supporting subregions should overload or disable 
   /// this method.
   /// </summary>
   /// <param name="settings">The settings to be employed in validation.</param>
   protected virtual void ValidateROI( CameraSettings settings )
   {
      // X is compared with the ROI width and Y with its height, both in unbinned sensor pixels.
      Point sensorSize = m_description.SensorSize;
      Rectangle roi = settings.ROI;

      // Only the exact full frame is accepted. On a 1392x1040 sensor, any ROI other than
      // (0,0,1392,1040) throws.
      if( roi.Top != 0 || roi.Left != 0 || 
          roi.Width != sensorSize.X || roi.Height != sensorSize.Y )
      {
         throw new ImagingSensorException( 
            String.Format( "Requested using ROI of {0} but subregion readout is not supported.", roi ) );
      }
   }

   /// <summary>
   /// Calculates the extent given the camera capabilities and the currently requested camera settings.
   /// </summary>
   /// <returns>The maximum size found after accounting for binning.</returns>
   /// <param name="settings">The desired camera properties.</param>
   protected virtual Size CalculateAcquisitionExtent( CameraSettings settings )
   {
      ValidateCameraSettings( 
         settings.Binning, 
         settings.Gain, 
         settings.Bits,
         (ushort) settings.Offset );

      // Full sensor size reduced by binning; a width of 1392 at binning 2 gives 696.
      return DrawingUtil.ToSize( DrawingUtil.DivideUp( this.m_description.SensorSize, settings.Binning ) );
   }

   /// <summary>
   /// Calculates the extent given the camera capabilities and the currently requested camera settings.
   /// </summary>
   /// <returns>The maximum size found after accounting for binning.</returns>
   /// <param name="settings">The desired camera properties.</param>
   protected virtual Size CalculateROIExtent( CameraSettings settings )
   {
      ValidateCameraSettings( 
         binning : settings.Binning, 
         gain : settings.Gain, 
         bits : settings.Bits,
         offset : (ushort) settings.Offset );

      Rectangle roi = settings.ROI;

      // Binned ROI size. This sets the buffer shape in the Acquire paths, so it must agree with
      // what the Impl methods write.
      return DrawingUtil.DivideUp( roi.Size, settings.Binning );
   }

   /// <summary>
   /// Calculates the top-left corner of the ROI after accounting for any binning.
   /// </summary>
   /// <returns>The location of the upper left corner of the ROI after 
   /// accounting for binning.</returns>
   /// <param name="settings">The requested camera capabilities.</param>
   protected virtual Point CalculateROILocation( CameraSettings settings )
   {
      ValidateCameraSettings( 
         binning : settings.Binning, 
         gain : settings.Gain, 
         bits : settings.Bits,
         offset : (ushort) settings.Offset );

      Rectangle roi = settings.ROI;

      // Binned ROI origin; a left of 100 at binning 2 gives 50.
      return DrawingUtil.DivideUp( roi.Location, settings.Binning );
   }

   /// <summary>
   /// Checks for a change in exposure.
   /// </summary>
   /// <returns><c>true</c> if exposure changed, otherwise <c>false</c>.</returns>
   /// <param name="expMs">The requested new exposure.</param>
   [return: MarshalAs(UnmanagedType.U1)]
   protected bool ExposureDiffersFromLast( float expMs )
   {
      // The tolerance is 0.5 µs. A change from 10.0000 to 10.0004 ms is under it and is not
      // applied. After invalidation, requests within 0.5 µs of zero are skipped too.
      return ( Math.Abs( expMs - m_lastExposure ) > 0.5e-3f );
   }

   /// <summary>
   /// Checks for bit depth, binning or gain changes.
   /// </summary>
   /// <returns><c>true</c>, if a settings change is requested, <c>false</c> otherwise.</returns>
   /// <param name="settings">The requested settings.</param>
   [return: MarshalAs(UnmanagedType.U1)]
   protected bool SettingsDifferFromLast( CameraSettings settings )
   {
      // Without a record, the settings always count as changed.
      return ( m_lastSettings == null || !settings.ValueEquals( m_lastSettings ) );
   }

   /// <summary>
   /// Invalidates any knowledge of the last exposure or settings.
   /// This results in a forced refresh of exposure and both the depth and
   /// color information, respectively.
   /// </summary>
   protected void InvalidateSettingsAndExposure()
   {
      // Zero and null make the next PutSettingsToCamera apply both, except exposures within 0.5 µs
      // of zero.
      m_lastExposure = 0.0f;
      m_lastSettings = null;
   }
   #endregion

   #region Private


   /// <summary>
   /// Last settings and exposure sent to the device; PutSettingsToCamera compares against them to
   /// skip repeats.
   /// </summary>
   CameraSettings m_lastSettings;
   float m_lastExposure;


   /// <summary>
   /// Releases the sensor connection and the underlying API.
   /// </summary>
   [HandleProcessCorruptedStateExceptions]
   protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
   {
      // Both branches run the same cleanup through Destroy or ReleaseSensor.
      if (disposing)
      {
         Destroy();
      }
      else
      {
         ReleaseSensor();
      }
   }

   /// <summary>
   /// Implements the IDisposable and Component requirements.
   /// </summary>
   public void Dispose()
   {
      Dispose(true);
      // Cleanup has already run, so the runtime need not finalize this object again.
      GC.SuppressFinalize(this);
   }

   protected void AcquireBytesChecked( float expMs, CameraSettings settings, ref byte[,] im, string settingsMismatchMessage )
   {
      ValidateConnection();

      // Rounds bits up to whole bytes: 1 to 8 give 1, 9 to 16 give 2, and 0 gives 0, which is
      // rejected.
      int bytesPerSample = ( settings.Bits + 7 ) / 8;

      if( bytesPerSample != 1 )
      {
         throw new ImagingSensorException( settingsMismatchMessage );
      }

      // Also rejects unsupported gain, binning, bit depth or offset before anything is allocated.
      Size extent = CalculateROIExtent( settings );

      uint numSamples = SamplesPerPixel * (uint) extent.Width;

      // A buffer is made only when the caller passed null or the shape differs. A buffer of the
      // right size is reused and keeps its contents until the Impl writes.
      if( im == null || ArrayUtil.Width( im ) != numSamples || ArrayUtil.Height( im ) != extent.Height )
      {
         // Rows are the binned height and columns are the binned width times samples per pixel.
         im = new byte[extent.Height, numSamples];
      }

      AcquireByteImpl( expMs, settings, im );
   }

   protected void AcquireWordsChecked( float expMs, CameraSettings settings, ref ushort[,] im, string settingsMismatchMessage )
   {
      ValidateConnection();

      // Only depths of 9 to 16 bits pass; 8 gives 1 and 17 gives 3, and both throw.
      int bytesPerSample = ( settings.Bits + 7 ) / 8;

      if( bytesPerSample != 2 )
      {
         throw new ImagingSensorException( settingsMismatchMessage );
      }

      Size extent = CalculateROIExtent( settings );

      uint numSamples = SamplesPerPixel * (uint) extent.Width;

      // Same reuse rule as the 8-bit path: reallocate only on null or a shape mismatch.
      if( im == null || ArrayUtil.Width( im ) != numSamples || ArrayUtil.Height( im ) != extent.Height )
      {
         im = new ushort[extent.Height, numSamples];
      }

      AcquireWordImpl( expMs, settings, im );
   }

   #endregion Private
}
}
