/*
 * Holds a colour component's name, target and use, plus an auto-expose flag, and writes and reads
 * them under a version tag. Only version 2 can be read back, and fields are read in the same order
 * they are written.
 */
using System;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Class for storing information related to a color component.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "ComponentInfo")]
    public class ComponentInfo : IMangoSerializable
    {
        public string Name;
        public string Target;
        public string Use;
        /// <summary>
        /// Defaults to true, so an instance that is never deserialized has auto-expose on.
        /// </summary>
        public bool AutoExposeHPF = true;

        public ComponentInfo()
        {
        }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(2, "Version");
            // The flag is written before the strings, and Deserialize reads it in that same
            // position.
            ser.Serialize(AutoExposeHPF, "AutoExposeHPF");
            ser.Serialize(Name, "Name");
            ser.Serialize(Target, "Target");
            ser.Serialize(Use, "Use");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");

            // Any other version throws, including older ones, so only data written as version 2
            // loads.
            if (version == 2)
            {
                AutoExposeHPF = ser.Deserialize<bool>("AutoExposeHPF");
                Name = ser.Deserialize<string>("Name");
                Target = ser.Deserialize<string>("Target");
                Use = ser.Deserialize<string>("Use");
            }
            else
                throw new ArgumentOutOfRangeException("Version", string.Format("Unrecognized version {0}", version));
        }
    }
}
