using System;
using System.Collections.Generic;
using Mango.Data;

namespace Dralaren.Acquisition.Impl
{
public abstract partial class SensorBase
{
   #region Driver-specific members

   /// <summary>
   /// Number of cameras the driver currently reports.
   /// </summary>
   protected abstract uint GetNumberOfCameras();

   /// <summary>
   /// Fills m_deviceDescriptionList with one description per attached camera.
   /// </summary>
   protected abstract void CreateDeviceList( uint deviceCount );

   /// <summary>
   /// Opens the camera at the zero-based index in the device list.
   /// </summary>
   protected abstract void ConnectImpl( int devNumber );

   protected abstract void DisconnectImpl();

   /// <summary>
   /// Releases whatever the driver API still holds.
   /// </summary>
   protected abstract void ReleaseApi();

   /// <summary>
   /// Sets m_description for the camera just connected.
   /// </summary>
   protected abstract void CreateDescription( int devNumber );

   /// <summary>
   /// Fills the capability fields (bit depths, bin sizes, gains, offset and exposure ranges,
   /// pixel information) from the connected camera.
   /// </summary>
   protected abstract void QueryCapabilities();

   protected abstract void SetGain( byte gain );

   protected abstract void SetBinning( byte binning );

   protected abstract void SetOffset( ushort offset );

   protected abstract void SetBitDepth( byte bitDepth );

   /// <summary>
   /// Sets the exposure and returns the exposure the device actually took, in ms.
   /// </summary>
   protected abstract float SetExposureTimeMs( float expMs );

   #endregion

   /// <summary>
   /// The cameras attached. The list is built afresh while no camera is connected, and kept
   /// while one is, since an open camera cannot be probed again.
   /// </summary>
   public virtual List<CameraDescription> GetAvailableCameras()
   {
      if( !IsConnected || m_deviceDescriptionList == null )
      {
         CreateDeviceList( GetNumberOfCameras() );
      }
      return m_deviceDescriptionList;
   }

   /// <summary>
   /// Temperature over the sensor in deg C, for sensors that have a temperature sensor.
   /// </summary>
   public virtual float ReadTemperature()
   {
      throw new NotSupportedException( String.Format( "{0} has no temperature sensor.", m_className ) );
   }

   /// <summary>
   /// Single-frame 8-bit acquisition, for sensors that support it.
   /// </summary>
   protected virtual void AcquireByteImpl( float expMs, CameraSettings settings, byte[,] im )
   {
      throw new NotSupportedException( String.Format( "{0} does not take single 8-bit frames.", m_className ) );
   }

   /// <summary>
   /// Single-frame 16-bit acquisition, for sensors that support it.
   /// </summary>
   protected virtual void AcquireWordImpl( float expMs, CameraSettings settings, UInt16[,] im )
   {
      throw new NotSupportedException( String.Format( "{0} does not take single 16-bit frames.", m_className ) );
   }
}
}
