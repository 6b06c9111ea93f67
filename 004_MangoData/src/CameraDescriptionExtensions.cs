namespace Mango.Data
{
    /// <summary>
    /// Short-hand for commonly used CameraDescription utility functions.
    /// </summary>
    public static class CameraDescriptionExtensions
    {
        /// <summary>
        /// Translates a SensorType into a human-meaningful name used in the UI.
        /// </summary>
        public static string PublicName(this SensorType s)
        {
            // Sensors without a case below, including any added later, report "Unknown".
            var publicName = "Unknown";
            switch (s)
            {
                case SensorType.HamamatsuC11440:
                    publicName = CameraDescription.HamamatsuCameraName;
                    break;
                // Both IMX sensors map to names taken from the constants, not from the sensor
                // itself.
                case SensorType.IMX265:
                    publicName = CameraDescription.HamamatsuAltCameraName;
                    break;
                case SensorType.IMX421:
                    publicName = CameraDescription.VectraFusionCameraName;
                    break;
                case SensorType.SonyICX285AL:
                    publicName = CameraDescription.CyviRelCameraName;
                    break;
            }

            return publicName;
        }
    }
}
