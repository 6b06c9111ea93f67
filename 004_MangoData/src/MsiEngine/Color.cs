using Mango.Serialization;

namespace MsiEngine
{
    /// <summary>
    /// Represents an 8 bit colour
    /// </summary>
    public struct Color : IMangoSerializable
    {
        #region Constructor

        /// <summary>
        /// Create a colour based on separate R, G, B values
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        public Color(byte red, byte green, byte blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }
        #endregion


        #region Red Green Blue properties

        /// <summary>
        /// 8-bit red component
        /// </summary>
        public byte Red
        {
            get { return red; }
        }

        /// <summary>
        /// 8-bit green component
        /// </summary>
        public byte Green
        {
            get { return green; }
        }
        /// <summary>
        /// 8-bit blue component
        /// </summary>
        public byte Blue
        {
            get { return blue; }
        }
        #endregion

        #region IMangoSerializable members

        /// <summary>
        /// Serialize this Color to the given Serializer.
        /// </summary>
        /// <param name="ser">The Serializer used to save this object.</param>
        public void Serialize(Serializer ser)
        {
            // A version number is written first so Deserialize can reject layouts it does not
            // know; the field order must match Deserialize.
            ser.Serialize(1, d.ju(-1230558320));
            ser.Serialize(blue, d.ju(-1230556341));
            ser.Serialize(green, d.ju(-1230556345));
            ser.Serialize(red, d.ju(-1230556355));
        }

        /// <summary>
        /// Deserialize this Color from the given Serializer.
        /// </summary>
        /// <param name="ser">The Serializer used to load this object.</param>
        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(d.ju(-1230558320));
            // Only version 1 is understood; any other version throws instead of leaving the colour
            // partly read.
            if (version == 1)
            {
                blue = ser.Deserialize<byte>(d.ju(-1230556341));
                green = ser.Deserialize<byte>(d.ju(-1230556345));
                red = ser.Deserialize<byte>(d.ju(-1230556355));
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, d.ju(-1230558472));
            }
        }

        #endregion

        #region Private fields

        private byte red;
        private byte green;
        private byte blue;
        #endregion
    }
}
