using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// On-disk details for a particular channel.
    /// </summary>
    [MangoSerialization(SerializeAs = "HPFComponentInfo")]
    public class HPFComponentInfo : IMangoSerializable
    {
        // Channel fields.
        public ComponentInfo Component;

        // Information about deltaz and exposure time.
        public double DeltaZ;
        public double ExposureTime;

        // The center of the particular energy band used for auto-exposure.
        public double Energy;

        // Other fields.
        public string CompressedPath;
        public string ThumbnailPath;
        public double ConversionFactor;
        public double MaximumPixelValue, MinimumPixelValue;

        // Information from online flat-fielding that I want to store in history & table.
        public double TotalPixelValue, SaturationFraction;

        // Bookkeeping for data integrity.
        public string Checksum;

        /// <summary>
        /// Gets and sets the properties of this instance to or from the specified serializer.
        /// </summary>
        /// <param name="ser">
        /// The <c>Serializer</c> to or from which to serialize this instance.</param>
        public void Serialize(Serializer ser)
        {
            // Writes version 1; the field list here must stay in step with the version 1 branch of
            // Deserialize.
            ser.Serialize(1, "MajorVersion");
            ser.Serialize(DeltaZ, "DeltaZ");
            ser.Serialize(Energy, "Energy");
            ser.Serialize(ExposureTime, "ExposureTime");
            ser.Serialize(this.Component, "Component");
        }

        /// <summary>
        /// Only DeltaZ, Energy, ExposureTime and Component round-trip; paths, pixel statistics and
        /// checksum come back at their defaults.
        /// </summary>
        public void Deserialize(Serializer ser)
        {
            int majorVersion = ser.Deserialize<int>("MajorVersion");

            if (majorVersion == 1)
            {
                // old stuff
                DeltaZ = ser.Deserialize<double>("DeltaZ");
                Energy = ser.Deserialize<double>("Energy");
                ExposureTime = ser.Deserialize<double>("ExposureTime");
                Component = ser.Deserialize<ComponentInfo>("Component");
            }
            else
            {
                // Any version other than 1 is rejected rather than read partially.
                throw new ArgumentOutOfRangeException("MajorVersion", "Only version 1 is supported currently.  Found: " + majorVersion);
            }
        }


    }

    /// <summary>
    /// On-disk representation of a single (fluor/whitelight) high-power field (HPF).
    /// </summary>
    [MangoSerialization(SerializeAs = "HPFInfo")]
    public class HPFInfo : IMangoSerializable
    {
        public string Description;
        public string[] HPFPaths;
        public string[] HPFRgbPaths;
        public Size HPFGridSize;

        public double LampIntensity = 1.0;
        public Size Size;
        public Point GridLocation;
        public PointD SlideLocation;
        public DateTime AcquireTime;
        public double FocusLevel;
        public bool IsVirtual;

        public List<HPFComponentInfo> Components = new List<HPFComponentInfo>();

        public HPFInfo()
        { }

        /// <summary>
        /// Gets and sets the properties of this instance to or from the specified serializer.
        /// </summary>
        /// <param name="ser">
        /// The <c>Serializer</c> to or from which to serialize this instance.</param>
        public void Serialize(Serializer ser)
        {
            // Version 3 written; Deserialize reads versions 1 to 3, so any new field needs a
            // version bump and a branch there.
            ser.Serialize(3, "MajorVersion");
            ser.Serialize(this.HPFRgbPaths, "HPFRgbPaths");
            ser.Serialize(HPFPaths, "HPFPaths");
            ser.Serialize(HPFGridSize, "HPFGridSize");
            ser.Serialize(AcquireTime, "AcquireTime");
            ser.Serialize(Components, "Components");
            ser.Serialize(Description, "Description");
            ser.Serialize(FocusLevel, "FocusLevel");
            ser.Serialize(GridLocation, "GridLocation");
            ser.Serialize(LampIntensity, "LampIntensity");
            ser.Serialize(Size, "Size");
            ser.Serialize(SlideLocation, "SlideLocation");
        }

        public void Deserialize(Serializer ser)
        {
            int majorVersion = ser.Deserialize<int>("MajorVersion");

            switch (majorVersion)
            {
                case 1:
                case 2:
                case 3:
                    // Version 3 added HPFRgbPaths, version 2 added HPFPaths and HPFGridSize; older
                    // data leaves those fields null or default.
                    if (majorVersion == 3)
                        HPFRgbPaths = ser.Deserialize<string[]>("HPFRgbPaths");
                    if (majorVersion >= 2)
                    {
                        HPFPaths = ser.Deserialize<string[]>("HPFPaths");
                        HPFGridSize = ser.Deserialize<Size>("HPFGridSize");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("MajorVersion", "Only versions 1, 2 and 3 are supported currently.  Found: " + majorVersion);
            }

            AcquireTime = ser.Deserialize<DateTime>("AcquireTime");
            Components   = ser.Deserialize<List<HPFComponentInfo>>("Components");
            Description = ser.Deserialize<string>("Description");
            FocusLevel = ser.Deserialize<double>("FocusLevel");
            GridLocation = ser.Deserialize<Point>("GridLocation");

            // Version 1 stored a single "Path" instead; it becomes a one-element HPFPaths with a
            // 1x1 grid so later code can treat all versions alike.
            if (majorVersion == 1)
            {
                // under version 1, before multi-rgb-mode, we only ever saved one file per hpf/com
                HPFPaths = new string[] {ser.Deserialize<string>("Path")};
                HPFGridSize = new Size(1, 1);
            }

            // IsVirtual is never serialized, so it is false after every load.
            LampIntensity = ser.Deserialize<double>("LampIntensity");
            Size = ser.Deserialize<Size>("Size");
            SlideLocation = ser.Deserialize<PointD>("SlideLocation");
        }
    }
}
