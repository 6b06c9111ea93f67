/*
 * Holds a key, a display name and a value as three strings, and stores them through the serializer
 * behind a version number so saved data can be read back. Deserialize reads that number first and
 * accepts only version 1, filling the three properties from the same labels Serialize wrote.
 */
using System;
using Mango.Serialization;

namespace Mango.Data
{
    public partial class RunDataAttribute : IMangoSerializable
    {
        private string m_key, m_name, m_value;
        /// <summary>
        /// Predefined key and display-name pairs for attributes that hold a note or a training
        /// accuracy.
        /// </summary>
        public const string NoteKey = "Note";
        public const string NoteName = "Note";
        public const string TrainingAccuracyKey = "TrainingAccuracy";
        public const string TrainingAccuracyName = "Training Accuracy";


        public RunDataAttribute(string key, string name, string value)
        {
            m_key = key;
            m_name = name;
            m_value = value;
        }

        public string Key { get { return m_key; } set { m_key = value; } }
        public string DisplayName { get { return m_name; } set { m_name = value; } }
        public string Value { get { return m_value; } set { m_value = value; } }

        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");

            ser.Serialize(DisplayName, "name");
            ser.Serialize(Key, "key");
            ser.Serialize(Value, "value");
        }

        public virtual void Deserialize(Serializer ser)
        {
            // Any version other than 1 throws ArgumentOutOfRangeException before any property is
            // changed.
            int version = ser.Deserialize<int>("Version");

            if (version == 1)
            {
                DisplayName = ser.Deserialize<string>("name");
                Key = ser.Deserialize<string>("key");
                Value = ser.Deserialize<string>("value");
            }
            else
                throw new ArgumentOutOfRangeException("Version", String.Format("Version {0} not recognized", version));
        }
    }
}
