/*
 * Exposes read-only sensor settings: fluorescence and reflective gains as ints, an HSO exposure in
 * milliseconds, and the camera type.
 */
using Mango.Data;

namespace Scanner.Data
{
    public interface ISensorConfigurationHelper
    {
        int GainFL { get; }
        int GainReflective { get; }
        float HsoExposureMs { get; }
        SensorType CameraType { get; }
    }
}
