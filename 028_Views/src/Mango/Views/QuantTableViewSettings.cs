/*
 * Settings for the quantification table view. The constructor tags the base settings with the
 * quant table type, and the statistics queries are forwarded to QuantTableContents, so the
 * settings offer the same statistics the table builds. Serialization follows the same version-1
 * pattern as the other settings classes.
 */
using System;

using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    [MangoSerialization(SerializeAs = "QuantTableViewSettings")]
    public class QuantTableViewSettings : ObjectTableViewSettings, IMangoSerializable
    {
        public QuantTableViewSettings() : base(StatisticsTableType.stt_quant) { }

        #region Available Statistics

        /// <summary>
        /// All and available position statistics return the same list, so no position statistic is
        /// filtered out.
        /// </summary>
        public override string[] AllPositionStats
        {
            get { return QuantTableContents.AvailablePositionStats; }
        }

        public override string[] AvailablePositionStats
        {
            get { return QuantTableContents.AvailablePositionStats; }
        }

        public override string[] AvailableShapeStats
        {
            get { return QuantTableContents.AvailableShapeStats; }
        }

        public override string[] AvailableComponentStats
        {
            get { return QuantTableContents.AvailableComponentStats; }
        }
        #endregion

        #region Renderer Settings

        /// <summary>
        /// Accepts any data.
        /// </summary>
        public override bool CompatibleWith(FieldVan data)
        {
            return true;
        }

        #endregion

        #region Serialization

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "SaveVersion");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // The read order mirrors Serialize, with the version first and the base settings after
            // it; any version other than 1 throws only after the base settings are read.
            int saveVersion = ser.Deserialize<int>("SaveVersion");
            base.Deserialize(ser);
            if (saveVersion != 1)
            {
                throw new ArgumentOutOfRangeException("SaveVersion", string.Format("Invalid settings version {0}. Expecting 1", saveVersion));
            }
        }

        #endregion
    }
}
