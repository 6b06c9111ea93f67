using System;
using System.ComponentModel;
using System.Reflection;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Text for showing an enum value to a user: its [Description] if it has one, otherwise
        /// its name without a lower-case prefix such as "im_" (im_Brightfield gives Brightfield).
        /// A value with no name of its own gives its number.
        /// </summary>
        public static string ToPresentationString(this Enum value)
        {
            if (value == null)
                return string.Empty;
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                    return description.Description;
            }
            int underscore = name.IndexOf('_');
            if (underscore > 0 && underscore < name.Length - 1 && name.Substring(0, underscore).ToLowerInvariant() == name.Substring(0, underscore))
                return name.Substring(underscore + 1);
            return name;
        }
    }
}
