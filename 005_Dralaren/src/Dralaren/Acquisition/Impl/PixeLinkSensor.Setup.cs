using System;
using System.Collections.Generic;
using FenteRia;
using PixeLINK;
using static CameraDriverModule;

namespace Dralaren.Acquisition.Impl
{
  public partial class PixeLinkSensor
  {
    /// <summary>Most parameters any feature call here passes (GPIO takes six).</summary>
    private const int MaxFeatureParams = 6;

    public PixeLinkSensor()
      : base("PixeLinkSensor")
    {
      m_devHandle = BadDeviceHandle;
      m_featureParams = new float[MaxFeatureParams];
      m_imageBufferList = new List<IntPtr>();
      // Undefined makes the first connect write the HDR mode and well depth to the camera.
      m_hdrMode = HdrReadoutMode.Undefined;
      m_wellDepth = SensorWellDepth.Undefined;
    }

    protected override uint GetNumberOfCameras()
    {
      int count = 0;
      ThrowIfRetFail(Api.GetNumberCameras(null, ref count));
      return (uint)count;
    }

    /// <summary>
    /// Resets the connected camera by closing it and opening it again, then makes the next
    /// PutSettingsToCamera send every setting afresh.
    /// </summary>
    public void DoHardwareReset()
    {
      ValidateConnection();
      string serial = m_description.SerialCode;
      Log.TraceInformation("Resetting PixeLink camera {0}.", serial);
      Disconnect();
      int devNumber = GetAvailableCameras().FindIndex(d => d.SerialCode == serial);
      if (devNumber < 0)
      {
        throw new ImagingSensorException(string.Format("PixeLink camera {0} was not found again after the reset.", serial));
      }
      Connect(devNumber);
      InvalidateSettingsAndExposure();
    }
  }
}
