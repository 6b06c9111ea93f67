using System;
using System.Linq;
using System.Reflection;

namespace Mango.Serialization
{
    /// <summary>
    /// Used to alias types for serialization. This avoids changing serialized data if
    /// classes and their namespaces change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
    public class MangoSerializationAttribute : Attribute
    {
        public MangoSerializationAttribute() { }

        public string SerializeAs { get; set; }

        /// <summary>
        /// Returns the SerializeAs value from a type's MangoSerialization attribute,
        /// or null if there is no attribute.
        /// </summary>
        public static string SerializeTypeAs(Type type)
        {
            MangoSerializationAttribute[] atts =
                (MangoSerializationAttribute[])type.GetCustomAttributes(typeof(MangoSerializationAttribute), false);
            // AllowMultiple is false, so the only possible counts are 0 and 1.
            if (atts.Length == 1)
            {
                return atts[0].SerializeAs;
            }
            return null;
        }
    }
}
