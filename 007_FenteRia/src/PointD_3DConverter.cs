using System;
using System.Globalization;
using System.ComponentModel;

namespace FenteRia {
    /// <summary>
    /// Type converter for a PointD_3D object. Supports conversion of a string ("X,Y,Z") back to a PointD_3D object.
    /// </summary>
    public class PointD_3DConverter : GeometryBaseConverter {
        /// <summary>
        /// Overrides <see cref="TypeConverter.ConvertFrom(ITypeDescriptorContext,CultureInfo,Object)" />.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // Text goes to ParseFromString, where a wrong part count gives null instead of an
            // exception.
            if (value is string stringValue) {
                if (stringValue != null) {
                    return ParseFromString(stringValue, culture);
                }
            }
            if (value is PointD_3D p3) {
                // A point value is already the target type and is returned as it is.
                return p3;
            }
            return null;
        } // ConvertFrom

        /// <summary>
        /// Parses a string into a new object.
        /// </summary>
        protected override object ParseFromString(string stringValue, CultureInfo culture)  {
            // Null or empty text yields null, not PointD_3D.Empty.
            if (string.IsNullOrEmpty(stringValue))
                return null;

            // Braces and the point's own ToString brackets ("[1,2,3]") are both stripped.
            stringValue = stringValue.Replace("{", string.Empty).Replace("}", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty);
            stringValue = stringValue.Replace("X:", string.Empty).Replace("Y:", string.Empty).Replace("Z:", string.Empty);
            // Dropping empty entries means "1,,2,3" still counts as three parts.
            var coords = stringValue.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Exactly three parts are required. Two-part 2-D text such as "1,2" returns null.
            if (coords.Length != 3)
                return null;

            // The parse helper receives the caller's culture for each component.
            double x = DoubleParse(coords[0], culture);
            double y = DoubleParse(coords[1], culture);
            double z = DoubleParse(coords[2], culture);
            
            return new PointD_3D(x,y,z);
        } // ParseFromString
    } // PointD_3DConverter
} // FenteRia namespace
