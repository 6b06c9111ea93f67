using System;
using System.Linq;
using Cyvirel.ImageMath;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// A linear scaling (offset and one scale factor per layer) that the Mango serializer can save.
    /// </summary>
    public class SerializableLinearScaleInfo<T> : LinearScaleInfo<T>, IMangoSerializable
        where T : IConvertible, IEquatable<T>, IComparable<T>
    {
        private const int kVersion = 1;
        private const string VersionTag = "Version";
        private const string OffsetTag = "Offset";
        private const string ScalesTag = "Scales";

        /// <summary>For the serializer.</summary>
        private SerializableLinearScaleInfo() : base(default(T), new T[0]) { }

        public SerializableLinearScaleInfo(T offset, T[] scales) : base(offset, scales) { }

        public SerializableLinearScaleInfo(ILinearScaleInfo<T> other) : base(other.Offset, other.ScaleFactors) { }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(kVersion, VersionTag);
            ser.Serialize(m_offset, OffsetTag);
            ser.Serialize(m_scaleFactors, ScalesTag);
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(VersionTag);
            if (version != kVersion)
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(SerializableLinearScaleInfo<T>));
            m_offset = ser.Deserialize<T>(OffsetTag);
            m_scaleFactors = ser.Deserialize<T[]>(ScalesTag);
        }
    }
}
