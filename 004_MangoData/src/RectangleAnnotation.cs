/*
 * Holds a rectangle annotation whose state and equality come entirely from AnnotationBase. When
 * serialized, it only adds its own version number in front of the base data.
 */
using System;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Immutable class representing a rectangle region annotation for an image.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RectangleAnnotation")]
    public partial class RectangleAnnotation : AnnotationBase, IValueEqualityComparable<RectangleAnnotation>
    {
        #region PACKAGE_OVERRIDES
        public override string ToString()
        {
            return "Rectangle annotation " + Bounds.ToString();
        }

        public bool ValueEquals(RectangleAnnotation other)
        {
            return base.ValueEquals(other);
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            // Base data is read before the version is checked, which mirrors the write order in
            // Serialize. An unknown version still throws, but only after the base fields have been
            // read.
            base.Deserialize(ser);
            switch (version)
            {
                case 1:
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Mango.ROIs.RectangleAnnotation");
            }
        }
        #endregion
    }
}
