using System;
using System.Globalization;
using System.ComponentModel;

namespace FenteRia {
    /// <summary>
    /// Custom type converter for the PointD class that allows a PointD to be 
    /// represented as a string.
    /// </summary>
    public class PointDConverter : GeometryBaseConverter {
        /// <summary>
        /// Overrides <see cref="TypeConverter.ConvertFrom(ITypeDescriptorContext,CultureInfo,Object)" />.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // Text is routed through ParseFromString, which returns null rather than throwing on a
            // wrong number of parts.
            if (value is string stringValue) {
                if (stringValue != null) {
                    return ParseFromString(stringValue, culture);
                }
            }
            if (value is PointD p3) {
                // A point value is already the target type and is returned as it is.
                return p3;
            }
            return null;
        }

        /// <summary>
        /// Parses a string into a new object.
        /// </summary>
        protected override object ParseFromString(string stringValue, CultureInfo culture) {
            // Null or empty text gives null, not PointD.Empty.
            if (string.IsNullOrEmpty(stringValue))
                return null;

            stringValue = stringValue.Replace("{", string.Empty).Replace("}", string.Empty);
            stringValue = stringValue.Replace("X:", string.Empty).Replace("Y:", string.Empty);
            // Empty entries are dropped, so "1,,2" still yields two parts and parses as (1,2).
            var coords = stringValue.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Anything other than exactly two parts returns null, so "1,2,3" is rejected.
            if (coords.Length != 2)
                return null;

            // The culture passed by the designer is forwarded to the parse helper.
            double x = DoubleParse(coords[0], culture);
            double y = DoubleParse(coords[1], culture);
            return new PointD(x, y);
        }
    }
}
