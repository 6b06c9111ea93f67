using System;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>Represents a TMA core</summary>
    public partial class TMACore : IEquatable<TMACore>, IMangoSerializable, IDeepCopyable<TMACore>
    {
        public TMACore(RectangleD rect, Point location, int sectorId)
        {
            // Point X is the column and Y is the row.
            Row = location.Y;
            Column = location.X;
            Sector = sectorId;
            Rectangle = rect;
        }

        /// <summary>The row index of this core (zero-based).</summary>
        public int Row { get; private set; }

        /// <summary>The column index of this core (zero-based).</summary>
        public int Column { get; private set; }

        /// <summary>The index of the sector containing this core (zero-based).</summary>
        public int Sector { get; private set; }

        /// <summary>The location of the core in scanned image coordinates</summary>
        public RectangleD Rectangle { get; private set; }

        /// <summary>Location of the core in scanned image coordinates</summary>
        public PointD CenterD => Rectangle.Center;

        /// <summary>Returns a deep copy of this <see cref="TMACore"/> object.</summary>
        public TMACore DeepCopy()
        {
            return (TMACore)Serializer.DeepCopyOf(this);
        }

        /// <summary>File-compatible ID string for the core</summary>
        public string IDString => $"S{Sector + 1}R{Row + 1}C{Column + 1}";

        /// <summary>The string representation of a core (i.e., the STLD core name).</summary>
        public string Name => $"{IDString}: {Rectangle}";

        /// <summary>
        /// Equality is by reference, not by row, column, sector or rectangle, so two cores with
        /// identical fields are unequal, and a deep copy never equals its source.
        /// </summary>
        public bool Equals(TMACore other) => base.Equals(other);
        public override bool Equals(object obj)
        {
            if (obj == null || (obj as TMACore) == null)
            {
                return base.Equals(obj);
            }
            return Equals((TMACore)obj);
        }
        /// <summary>
        /// Kept consistent with reference equality in Equals.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            // The version number is written first so Deserialize can choose the field layout; a
            // new layout needs a new version and a matching case.
            ser.Serialize(1, versionKey);

            ser.Serialize(Row, rowKey);
            ser.Serialize(Column, columnKey);
            ser.Serialize(Sector, sectorKey);
            ser.Serialize(Rectangle, rectangleKey);
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(versionKey);
            switch (version)
            {
                case 1:
                    Row = ser.Deserialize<int>(rowKey);
                    Column = ser.Deserialize<int>(columnKey);
                    Sector = ser.Deserialize<int>(sectorKey);
                    Rectangle = ser.Deserialize<RectangleD>(rectangleKey);
                    break;
                default:
                    // Any unknown version is rejected before fields are read, so a partially
                    // loaded core is never produced.
                    throw new ArgumentOutOfRangeException(nameof(version), string.Format("Not supported for this version: {0}", version));
            }
        }

        #endregion
    }
}
