/*
 * Holds the settings of a class statistics table and offers the statistic columns listed by
 * CategoryTableContents. Saving writes a version number before the base class fields, and loading
 * reads them in that order. Unlike the cell settings, the position statistics offered do not
 * depend on tissue.
 */
using System;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    /// <summary>
    /// This class encapsulates all of the settings for a SpreadsheetForm that corresponds to a
    /// region.  It handles saving and loading of these settings to XML files.
    /// </summary>
    [MangoSerialization(SerializeAs = "ClassTableViewSettings")]
    public class ClassTableViewSettings : ObjectTableViewSettings, IMangoSerializable
    {
        public ClassTableViewSettings() : base(StatisticsTableType.stt_class) { }

        #region "Overrides"
        public override String[] AllPositionStats { get { return CategoryTableContents.AvailablePositionStats; } }

        /// <summary>
        /// Same list as AllPositionStats, because no tissue-dependent reduction applies here.
        /// </summary>
        public override String[] AvailablePositionStats { get { return CategoryTableContents.AvailablePositionStats; } }

        public override String[] AvailableShapeStats { get { return CategoryTableContents.AvailableShapeStats; } }

        public override String[] AvailableComponentStats { get { return CategoryTableContents.AvailableComponentStats; } }

        /// <summary>
        /// Returns true for any data, including null.
        /// </summary>
        public override Boolean CompatibleWith(FieldVan data)
        {
            return true;
        }
        #endregion
        #region IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            Int32 ver = ser.Deserialize<Int32>("Version");
            // The base fields are read first, so the record is fully consumed before a version
            // other than 1 throws.
            base.Deserialize(ser);
            if (ver != 1)
            {
                throw new ArgumentOutOfRangeException("Version", String.Format(Mango.Properties.Resources.VersionHigherErrorFormat, ver));
            }
        }

        #endregion
    }
}
