using Mango.Data;
using FenteRia;
using Scanner.Data;

namespace Lego.Hardware
{
    /// <summary>
    /// Wrapper class for exposing camera config but in a shared library
    /// </summary>
    public class SensorConfigurationHelper : ISensorConfigurationHelper
    {
        /// <summary>
        /// Built once in the constructor and never reassigned, so every property below reads the
        /// same snapshot.
        /// </summary>
        SensorInfo m_info;

        public SensorConfigurationHelper(CameraDescription cameraInfo)
        {
            // Only this exact sensor name is accepted. The comparison is case-sensitive and
            // ordinal, so any other spelling throws.
            if (cameraInfo.SensorName == "ON PYTHON")
            {
                // Only the FL gain comes from configuration, with 1 as its default. The other two
                // values are fixed at 1 here.
                m_info = new SensorInfo(1, 1, GainFLFromConfig(1f), SensorType.BRIGHTFIELD_TRIGGERED);
            }
            else
                throw new System.ArgumentException("Unsupported sensor type", cameraInfo.SensorName);
        }

        public int GainFL { get { return m_info.GainFL; } }
        public int GainReflective { get { return m_info.GainReflective; } }
        public float HsoExposureMs { get { return m_info.HsoExpMs; } }
        public SensorType CameraType { get { return m_info.SensorType; } }

        /// <summary>
        /// Fetches the value from the configuration file, falling back to the given default.
        /// </summary>
        private float GainFLFromConfig(float defaultVal)
        {
            // The value is read on every call, so edits to the configuration take effect for
            // sensors built later.
            return ConfigUtils.Get<float>("GainFL", defaultVal);
        }
    }
}
