/*
 * Plate well location identified by row and column. It has three string forms built from the plate
 * name, a prefix and the position: a name with a letter row and 0-based column, a display name
 * with a 1-based column, and an ID with both indexes as numbers. RowName checks the row against
 * the WellType, so building an out-of-range well throws. Serialization adds a version tag, Row and
 * Col after the base data.
 */
using System;
using Mango.Serialization;

namespace Prinera.Fluidics
{
    public class Well : DeckLocation, IMangoSerializable
    {
        private Well() { } // for deserialization

        /// <summary>
        /// Capacity comes from the WellType. For plate "P", empty prefix, row 1 and col 2, the name
        /// is "P_B2", the display name "P_B3" and the ID "P_12_ID".
        /// </summary>
        public Well(string plateName, string wellPrefix, int row, int col, WellType type)
            : base(MakeName(plateName, wellPrefix, row, col, type), type.CapaticyMl(), MakeID(plateName, wellPrefix, row, col), MakeDisplayName(plateName, wellPrefix, row, col, type)) {
            Row = row;
            Col = col;
        }

        private int m_row;
        private int m_col;

        public int Row {
            get { return m_row; }
            protected set { m_row = value; }
        }

        public int Col {
            get { return m_col; }
            protected set { m_col = value; }
        }

        public static string MakeName(string plateName, string wellPrefix, int row, int col, WellType type) {
            // Uses a 0-based column, so row 0, col 0 on "Plate_Well" with an empty prefix gives
            // "Plate_Well_A0", the deck layout's key for that well.
            return string.Format("{0}_{1}{2}{3}", plateName, wellPrefix, RowName(row, type), col);
        }

        public static string MakeDisplayName(string plateName, string wellPrefix, int row, int col, WellType type) {
            // Only the exact names 96wellplate and 12wellplate are rewritten, to 96well_plate and
            // 12_well_plate; any other plate name passes through unchanged.
            if ((plateName == "96wellplate") || (plateName == "12wellplate")) {
                plateName = plateName.Replace("96wellplate", "96well_plate").Replace("12wellplate", "12_well_plate");
            }
            return $"{plateName}_{wellPrefix}{RowName(row, type)}{col+1}"; 
        }

        /// <summary>
        /// The row is written as a number rather than a letter, so building an ID needs no
        /// WellType.
        /// </summary>
        public static string MakeID(string plateName, string wellPrefix, int row, int col) {
            return string.Format("{0}_{1}{2}{3}_ID", plateName, wellPrefix, row, col);
        }

        public static string RowName(int row, WellType type) {
            int maxIndex = type.RowCount();

            if (row < 0 || row >= maxIndex) {
                throw new ArgumentOutOfRangeException(string.Format("Invalid row specified, valid values for this plate are [0-{0}]", maxIndex - 1));
            }

            // Row 0 maps to A and row 7 to H; for SLAS96, row 8 is rejected by the check above.
            return ((char)(((byte)'A') + row)).ToString();
        }

        public override void Serialize(Serializer ser) {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
            ser.Serialize(Row, "Row");
            ser.Serialize(Col, "Col");
        }

        /// <summary>
        /// Reads in Serialize's order, and the base data is read before the version is checked.
        /// </summary>
        public override void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>("Version");

            base.Deserialize(ser);

            if (version == 1) {
                Row = ser.Deserialize<int>("Row");
                Col = ser.Deserialize<int>("Col");
            } else {
                throw SerializerUtilities.MakeBadVersionException(this, version, "Well.Deserialize");
            }
        }
    }
}
