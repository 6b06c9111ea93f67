/*
 * Base for geometry type converters that reports string as a supported source and target type and
 * leaves the actual text parsing to subclasses.
 */
using System;
using System.Drawing.Design;
using System.Globalization;
using System.ComponentModel;


namespace FenteRia
{
    public abstract class GeometryBaseConverter : TypeConverter
    {
        #region ABSTRACT METHODS
        /// <summary>
        /// Subclasses turn text into their geometry value, using culture for number formats.
        /// </summary>
        protected abstract Object ParseFromString(string stringValue, CultureInfo culture);
        #endregion

        #region BASE CLASS
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if(destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Decimal and group separators come from the culture, so "1,5" reads as 1.5 under a
        /// culture that uses a comma as the decimal separator.
        /// </summary>
        protected double DoubleParse(string str, CultureInfo culture) => double.Parse(str, culture);
        #endregion
    }
}
