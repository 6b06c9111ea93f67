// Stands in for the PixeLINK SDK's sensor-extension entry point that selects the sensor's well
// depth (not available here). No camera is attached, so no camera handle is valid.
namespace PixeLINK
{
    public static class Extensions
    {
        /// <summary>Selects the well depth (1 shallow, 0 deep) of the camera behind hCamera.</summary>
        public static ReturnCode PL_SensorExtendedSetWellDepth(int hCamera, int depth) => ReturnCode.ApiInvalidHandleError;
    }
}
