/*
 * Holds one field's image path, pixel size, grid position and slide location, and moves them
 * through the Mango serializer under a version tag. Serialize writes version 1 and then the four
 * values. Deserialize reads the version first and accepts only 1, so new fields need a new version
 * case. GridLocation is written under the key "Position".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data {
    [MangoSerialization(SerializeAs = "LPFieldInfo")]
    public class LPFieldInfo : IMangoSerializable {
        public string Path;
        public Size Size;
        public Point GridLocation;
        public PointD SlideLocation;

        public void Serialize(Serializer ser) {
            ser.Serialize(1, "Version");
            ser.Serialize(GridLocation, "Position");
            ser.Serialize(Path, "Path");
            ser.Serialize(Size, "Size");
            ser.Serialize(SlideLocation, "SlideLocation");
        }

        public void Deserialize(Serializer ser) {
            var version = ser.Deserialize<int>("Version");
            switch (version) {
                case 1:
                    GridLocation = ser.Deserialize<Point>("Position");
                    Path = ser.Deserialize<string>("Path");
                    Size = ser.Deserialize<Size>("Size");
                    SlideLocation = ser.Deserialize<PointD>("SlideLocation");
                    break;
                default:
                    // Any version other than 1 stops loading here, so no fields are assigned.
                    throw new ArgumentOutOfRangeException("Version", string.Format("Unsupported version {0}", version));
            }
        }
    }
}
