using System;

namespace Mango.Serialization
{
    /// <summary>
    /// Some common serializer methods.
    /// </summary>
    public static class SerializerUtilities
    {
        /// <summary>
        /// Reject an unknown version of a serializable object.
        /// </summary>
        public static Exception MakeBadVersionException(
            this IMangoSerializable obj, int ver, String name)
        {
            // This returns the exception without throwing it, so callers write "throw
            // this.MakeBadVersionException(...)".
            return new ArgumentOutOfRangeException("Version",
                String.Format("Unknown version number for {0}: {1}", name, ver));
        }
    }
}
