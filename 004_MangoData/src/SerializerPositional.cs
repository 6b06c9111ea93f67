using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Values written and read by position rather than by name: each is one element named
    /// "Item", so they must be read back in the order they were written.
    /// </summary>
    internal static class SerializerPositional
    {
        private const string ItemTag = "Item";

        internal static void Serialize(this Serializer ser, object source) => ser.Serialize(source, ItemTag);

        internal static T Deserialize<T>(this Serializer ser) => ser.Deserialize<T>(ItemTag);
    }
}
