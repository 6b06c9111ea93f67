/*
 * Holds the settings of a segmentation statistics table and chooses which position, shape and
 * component statistic columns it offers from the lists in CellTableContents. Saving writes a
 * version number first and then the base class fields. Loading reads them in that same order.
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
    [MangoSerialization(SerializeAs = "CellTableViewSettings")]
    public class CellTableViewSettings : ObjectTableViewSettings, IMangoSerializable
    {
        public CellTableViewSettings() : base(StatisticsTableType.stt_segmentation) { }

        #region "Overrides"
        public override String[] AllPositionStats { get { return CellTableContents.AvailablePositionStats; } }

        public override String[] AvailablePositionStats
        {
            get
            {
                // Without tissue in the procedure, only the reduced list is offered.
                // AllPositionStats still returns the full list either way.
                return ProcedureHasTissue ? CellTableContents.AvailablePositionStats : CellTableContents.AvailablePositionStatsNoTissue;
            }
        }

        public override String[] AvailableShapeStats { get { return CellTableContents.AvailableShapeStats; } }

        public override String[] AvailableComponentStats { get { return CellTableContents.AvailableComponentStats; } }

        /// <summary>
        /// Returns true for any data, including null, so these settings are never rejected as
        /// incompatible.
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
            // The base fields are read before the version check, so the whole record is consumed
            // even when the version is then rejected.
            base.Deserialize(ser);
            // Only version 1 is accepted; any other number, higher or lower, throws.
            if (ver != 1)
            {
                throw new ArgumentOutOfRangeException("Version", String.Format(Mango.Properties.Resources.VersionHigherErrorFormat, ver));
            }
        }

        #endregion
    }
}
