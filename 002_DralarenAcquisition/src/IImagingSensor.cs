using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Camera contract; callers connect, prepare, set values and acquire, then dispose.
   /// </summary>
   public interface IImagingSensor : IDisposable
   {
      /// <summary>
      /// Gets the available binning sizes for the imaging sensor.
      /// </summary>
      /// <value>The available binning sizes.</value>
      List<byte> AvailableBinSizes { get; }

      /// <summary>
      /// Gets the available bit depths for the imaging sensor.
      /// </summary>
      /// <value>Imaging sensor available bit depths.</value>
      List<byte> AvailableBitDepths { get; }

      /// <summary>
      /// Gets the available gains for the imaging sensor.
      /// </summary>
      /// <value>Imaging sensor available gains.</value>
      List<byte> AvailableGains { get; }

      /// <summary>
      /// Gets the offsets range for the imaging sensor.
      /// </summary>
      /// <value>Imaging sensor moff range.</value>
      Range<ushort> AvailableOffsetRange { get; }

      /// <summary>
      /// The description of the specific camera used by this sensor.
      /// </summary>
      /// <value>The description of the particular camera model.</value>
      CameraDescription Description { get; }

      /// <summary>
      /// Version of the api.
      /// </summary>
      /// <value>The version of the imaging sensor Api.</value>
      CameraApiVersion ApiVersion { get; }

      /// <summary>
      /// The range of exposure times for the camera.
      /// </summary>
      /// <value>The smallest and largest supported exposure times.</value>
      Range<float> ExposureTimeRange { get; }

      /// <summary>
      /// Indicates whether the imaging sensor has a temperature sensor.
      /// </summary>
      /// <value><c>true</c> if [has temperature sensor]; otherwise, <c>false</c>.</value>
      bool HasTemperatureSensor { get; }

      /// <summary>
      /// PixelInformation for the imaging sensor.
      /// </summary>
      /// <value>Pixel information.</value>
      PixelInformation PixelInfo { get; }

      /// <summary>
      /// Indicates whether the imaging sensor connected.
      /// </summary>
      /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
      bool IsConnected { get; }

      /// <summary>
      /// Provides a list of camera descriptions for the cameras connected
      /// to the computer.
      /// </summary>
      /// <returns>
      /// A list of camera descriptions for the connected cameras.
      /// </returns>
      List<CameraDescription> GetAvailableCameras();

      /// <summary>
      /// Connects to the imaging sensor.
      /// </summary>
      void Connect(int isNumber);

      /// <summary>
      /// Disconnects from the imaging sensor.
      /// </summary>
      void Disconnect();

      /// <summary>
      /// Validates the connection is still valid by testing for the existence 
      /// of the camera at the other end of the wire.
      /// </summary>
      void ValidateConnection();

      /// <summary>
      /// Prepares the imaging sensor for an image to be acquired.
      /// </summary>
      void PrepareToAcquire();

      /// <summary>
      /// Sets values on the camera to the specified values.
      /// </summary>
      /// <param name="exposureMs">The exposure ms.</param>
      /// <param name="settings">The settings.</param>
      void PutSettingsToCamera(float exposureMs, CameraSettings settings);

      /// <summary>
      /// Actually acquires the image into the supplied buffer.
      /// </summary>
      /// <param name="exposureMs">The exposure in milliseconds.</param>
      /// <param name="settings">The camera settings.</param>
      /// <param name="image">The 8-bit target image.</param>
      void Acquire(float exposureMs, CameraSettings settings, ref byte[,] image);

      /// <summary>
      /// Actually acquires the image into the supplied buffer.
      /// </summary>
      /// <param name="exposureMs">The exposure in milliseconds.</param>
      /// <param name="settings">The camera settings.</param>
      /// <param name="image">The 16-bit target image.</param>
      void Acquire(float exposureMs, CameraSettings settings, ref ushort[,] image);


      /// <summary>
      /// Processes the cancel acquire.
      /// </summary>
      void CancelAcquire();

      /// <summary>
      /// Enables the trigger out on the camera.
      /// </summary>
      /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
      void EnableTriggerOut(bool isEnabled);

      /// <summary>
      /// Waits for the last exposure to complete up to the timeout.
      /// </summary>
      /// <param name="timeoutMs">The timeout ms.</param>
      /// <exception cref="System.TimeoutException">
      /// The vendor library didn't detect that the image be complete within the timeout.
      /// </exception>
      void WaitForLastExposureComplete(int timeoutMs);

      #region Environmental to camera

      /// <summary>
      /// Calculates the expected readnoise based on the particular serial number of
      /// the model camera and reading it from the calibration data.
      /// </summary>
      /// <param name="binning">The number of CCD rows to collapse into a readout value.</param>
      /// <param name="gain">The gain index (e.g., low or high).</param>
      /// <param name="bitDepth">The number of valid bits in an ADU.</param>
      float ExpectedReadNoise(byte binning, byte gain, byte bitDepth);

      /// <summary>
      /// Gets the nominal dark signal.
      /// </summary>
      /// <param name="binning">The binning.</param>
      /// <param name="gain">The gain.</param>
      /// <param name="bitDepth">The bit depth.</param>
      float NominalDarkSignal(byte binning, byte gain, byte bitDepth);

      /// <summary>
      /// Gets the recommended offset for the given binning and gain.
      /// </summary>
      /// <param name="binning">The binning.</param>
      /// <param name="gain">The gain.</param>
      /// <returns>The recommended offset, given the binning and gain.</returns>
      ushort RecommendedOffset(byte binning, byte gain);
      #endregion

      #region From camera to environment
      /// <summary>
      /// Reads current ccd temperature.
      /// </summary>
      /// <returns>The temperature of the ccd in degrees Centigrade.</returns>
      float ReadTemperature();
      #endregion
   }
}
