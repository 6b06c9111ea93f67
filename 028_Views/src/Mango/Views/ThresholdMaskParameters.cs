/*
 * Holds the display settings of one component's threshold mask (color, visibility, threshold, full
 * scale and minimum connected pixel count) and stores them through a keyed Serializer. Serialize
 * always writes the newest version number along with every value. Deserialize reads the version
 * first, accepts only versions 1 and 2, and then fills the remaining properties by key. Copies are
 * made field by field through CopyFrom, which the copy constructor also uses.
 */
using System;
using System.Drawing;

using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerialization( SerializeAs = "ThresholdMaskParameters" )]
    public class ThresholdMaskParameters : IMangoSerializable
    {
        /// <summary>
        /// Leaves every property at its default (null name, empty color, false, zero), so
        /// Deserialize or CopyFrom must fill it; only code inside the class can call it.
        /// </summary>
        private ThresholdMaskParameters() { }

        public string ComponentName { get; private set; }
        public Color MaskColor { get; set; }
        public bool Visible { get; set; }
        public float Threshold { get; private set; }
        public float FullScale { get; private set; }
        public int MinimumConnectedPixels { get; private set; }

        /// <summary>
        /// The mcp argument becomes MinimumConnectedPixels; none of the values are range-checked
        /// here.
        /// </summary>
        public ThresholdMaskParameters( string componentName, Color color, bool visible, float threshold, float fullScale, int mcp )
        {
            ComponentName = componentName;
            MaskColor = color;
            Visible = visible;
            Threshold = threshold;
            MinimumConnectedPixels = mcp;
            FullScale = fullScale;
        }

        public ThresholdMaskParameters( ThresholdMaskParameters rhs )
        {
            CopyFrom( rhs );
        }

        /// <summary>
        /// Overwrites all six properties from rhs, including those with private setters; a null rhs
        /// throws on the first read, before anything has changed.
        /// </summary>
        public void CopyFrom( ThresholdMaskParameters rhs )
        {
            ComponentName = rhs.ComponentName;
            MaskColor = rhs.MaskColor;
            Visible = rhs.Visible;
            Threshold = rhs.Threshold;
            MinimumConnectedPixels = rhs.MinimumConnectedPixels;
            FullScale = rhs.FullScale;
        }

        public void Serialize( Serializer ser )
        {
            // The version goes out as VERSION_LAST, so every stream written here carries the FS
            // key that the version 2 branch reads back.
            ser.Serialize( Ser.VERSION_LAST, Ser.V_VERSION );
            ser.Serialize( FullScale, Ser.V_FULLSCALE );
            ser.Serialize( ComponentName, Ser.V_COMPONENT );
            ser.Serialize( MaskColor, Ser.V_MASKCOLOR );
            ser.Serialize( Visible, Ser.V_VISIBLE );
            ser.Serialize( Threshold, Ser.V_THRESHOLD );
            ser.Serialize( MinimumConnectedPixels, Ser.V_MIN_CONNECTED_PIXELS );
        }

        public void Deserialize( Serializer ser )
        {
            int version = ser.Deserialize<int>( Ser.V_VERSION );
            switch ( version )
            {
                // Version 1 data has no FS entry, so FullScale keeps its prior value, which is
                // zero on an instance made by the private constructor.
                case Ser.VERSION_1:
                    break;

                // Starting at version 2, the mask parameters keep track of the full scale.
                case Ser.VERSION_2:
                    FullScale = ser.Deserialize<float>( Ser.V_FULLSCALE );
                    break;

                // Any other number, such as 3 from a newer writer, throws before any other
                // property is touched.
                default:
                    throw new ArgumentOutOfRangeException( Ser.ERROR_DESERIALIZE_UNKNOWN_VERSION, string.Format( Ser.EXCEPTION_DESERIALIZE_UNKNOWN_VERSION, version ) );
            }
            ComponentName = ser.Deserialize<string>( Ser.V_COMPONENT );
            MaskColor = ser.Deserialize<Color>( Ser.V_MASKCOLOR );
            Visible = ser.Deserialize<bool>( Ser.V_VISIBLE );
            Threshold = ser.Deserialize<float>( Ser.V_THRESHOLD );
            MinimumConnectedPixels = ser.Deserialize<int>( Ser.V_MIN_CONNECTED_PIXELS );
        }

        #region Ser-class
        protected class Ser
        {

            // Versioning

            public const int VERSION_1 = 1;
            public const int VERSION_2 = 2;
            /// <summary>
            /// Serialize writes this value; raising it needs a matching case in Deserialize, or the
            /// newly written data will be rejected as unknown.
            /// </summary>
            public const int VERSION_LAST = VERSION_2;
            public const string ERROR_DESERIALIZE_UNKNOWN_VERSION = "deserialization-error [ThresholdMaskParameters]: unknown version";
            public const string EXCEPTION_DESERIALIZE_UNKNOWN_VERSION = "Unable to deserialize ThresholdMaskParameters, unknown version '{0}'";


            // Data members

            public const string V_FULLSCALE = "FS";
            public const string V_COMPONENT = "Component";
            public const string V_MASKCOLOR = "MaskColor";
            public const string V_MIN_CONNECTED_PIXELS = "MCP";
            public const string V_THRESHOLD = "Threshold";
            public const string V_VERSION = "Version";
            public const string V_VISIBLE = "Visible";

        }
        #endregion Ser-class
    }   // end-class
}
