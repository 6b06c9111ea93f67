/*
 * A tube lens holding one magnification value. The value is set internally from a double and
 * narrowed to float. It is serialized with a version tag, and deserialization accepts only that
 * version.
 */
using Mango.Serialization;
using Dralaren.Acquisition;

namespace Scanner.Hardware
{
    [MangoSerialization(SerializeAs = "TubeLens")]
    public class TubeLens : IOpticsCouplerControl, IOpticsCoupler, IMangoSerializable
    {
        private const int SERIALIZATION_VERSION = 1;

        private float magnification;

        public float Magnification
        {
            get { return magnification; }
        }

        private void SetMagnification(float value)
        {
            magnification = value;
        }

        /// <summary>
        /// Narrowing to float can lose precision in the stored magnification.
        /// </summary>
        internal void ConfigureMagnification(double magnification)
        {
            SetMagnification((float)magnification);
        }

        #region Serialization

        public void Serialize(Serializer ser)
        {
            ser.Serialize(SERIALIZATION_VERSION, "version");
            ser.Serialize(Magnification, "magnification");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("version");
            // Any version other than 1, including a missing one, throws a bad-version exception
            // rather than leaving the magnification unset.
            switch (version)
            {
                case SERIALIZATION_VERSION:
                    SetMagnification(ser.Deserialize<float>("magnification"));
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Invalid or missing version number");
            }
        }


        #endregion
    }
}
