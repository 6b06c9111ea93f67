namespace Mango.Data
{
    /// <summary>Properties of the camera sensors.</summary>
    public static class SensorUtilities
    {
        /// <summary>
        /// Factor by which a sensor's well depth at the given gain setting differs from its
        /// nominal well depth. Every sensor and gain is taken at its nominal depth (factor 1).
        /// </summary>
        public static double SensorWellDepthFactor(SensorType sensor, byte gainSetting)
        {
            return 1.0;
        }
    }
}
