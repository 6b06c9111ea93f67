using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;

/// <summary>
/// Module-level helpers of the camera drivers.
/// </summary>
internal static partial class CameraDriverModule
{
   /// <summary>
   /// Throws for a failing PixeLINK return code (top bit set); success and warnings pass.
   /// </summary>
   internal static void ThrowIfRetFail( PixeLINK.ReturnCode rc )
   {
      if( (int) rc < 0 )
      {
         throw new ImagingSensorException( (PixeLinkSensorError) (uint) rc );
      }
   }

   /// <summary>
   /// The PixeLINK sensor-extension call that selects the well depth (1 shallow, 0 deep).
   /// </summary>
   internal static PixeLINK.ReturnCode PL_SensorExtendedSetWellDepth( int hCamera, int depth )
   {
      return PixeLINK.Extensions.PL_SensorExtendedSetWellDepth( hCamera, depth );
   }
}
