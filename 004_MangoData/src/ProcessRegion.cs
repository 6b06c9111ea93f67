/*
 * Wraps a Region and tags it as ROI, ROD or Preview, which also sets its inner border width.
 * PreviewRegion only changes the display name. Validate keeps all process regions in a snapshot
 * the same type as the first one already present. Serialization writes a version number first, and
 * ProcessRegionCollection puts its own version ahead of the base collection's data.
 */
using System;
using System.Linq;
using Mango.Serialization;

namespace Mango.Data
{
    public class PreviewRegion : ProcessRegion
    {
        public override string TypeName
        {
            get
            {
                return "Preview";
            }
        }
    }

    public class ProcessRegion :
        RegionWrapper, IMangoSerializable, INamedRegionType
    {
        #region enums
        /// <summary>
        /// These values are written to the stream by Serialize and read back as the same enum, so
        /// changing their numbers changes how saved data loads.
        /// </summary>
        public enum ERoiType
        {
            rt_ROI = 0,
            rt_ROD,
            rt_Preview
        }
        #endregion Enums

        #region private fields
        ERoiType m_roiType;
        #endregion



        #region public Getter/Setter
        public ERoiType RoiType
        {
            get { return m_roiType; }
        }
        #endregion

        #region constructors / destructors
        public ProcessRegion(Region r, ERoiType type = ERoiType.rt_ROI)
        {
            m_region = r;
            // This changes the caller's Region object itself: ROI regions get a border width of 9,
            // while ROD and Preview regions get 0.
            m_region.InnerBorderWidth = type == ERoiType.rt_ROI ? 9 : 0;
            m_roiType = type;
        }

        /// <summary>
        /// Used internally by serialization to deferencing
        /// </summary>
        protected ProcessRegion()
        {
            // Version 1 data stores no type, so regions read from it keep this ROI default.
            m_roiType = ERoiType.rt_ROI;
        }
        #endregion

        #region public functions
        /// <summary>
        /// This is inteded to be used as the human readable type description "ROI" "ROD" but
        /// is overridden in derived classes to be sufficiently specialized
        /// </summary>
        public virtual String TypeName
        {
            // The base class returns "ROD" whatever RoiType holds; only PreviewRegion overrides
            // it, with "Preview".
            get { return "ROD"; }
        }

        /// <summary>
        /// Returns false for a null van, a null region or a region with no Region. If the van
        /// already has regions, the new one must match the RoiType of the first: with an ROD
        /// already stored, an ROI fails. A null or empty list accepts any type.
        /// </summary>
        public static bool Validate(SnapshotVan van, ProcessRegion region)
        {
            if (van == null)
                return false;

            if (region == null || region.Region == null)
                return false;

            var a = van.ProcessRegions;
            if (a != null)
            {
                if (a.Count > 0 && a.First().RoiType != region.RoiType)
                    return false;
            }

            return true;
        }
        #endregion

        #region IMangoSerializable Members
        public virtual void Serialize(Serializer ser)
        {
            // The fields are written in the order version, type, region, which Deserialize must
            // read in the same order.
            ser.Serialize(2, "objVersion");  //Unshifted ROD flag is starting here
            ser.Serialize(this.RoiType, "roiType");
            ser.Serialize(this.m_region, "region");
        }

        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("objVersion");

            switch (version)
            {
                case 1:
                    //previous version.  Nothing to do here.
                    break;
                case 2:
                    {
                        //objVersion = 2: added ROD flag (stored in file unshifted)
                        this.m_roiType = ser.Deserialize<ERoiType>("roiType");
                        break;
                    }
                default:
                    // Any version other than 1 or 2 stops loading here, before the region is read.
                    throw new ArgumentOutOfRangeException("objVersion", String.Format("Invalid objVersion: {0}\n(Old binaries?)", version));
            }

            // Read for both accepted versions, after any version-specific fields.
            this.m_region = ser.Deserialize<Region>("region");
        }
        #endregion
    }

    [MangoSerializationAttribute(SerializeAs="ProcessRegionCollection")]
    public class ProcessRegionCollection :
        UserDrawnRegionCollection<ProcessRegion>,
        IMangoSerializable
    {
        #region IMangoSerializable Members
        public override void Serialize(Serializer ser)
        {
            // This collection's own version goes ahead of the base collection's data.
            ser.Serialize(1, "objVersion");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("objVersion");
            // The base data is read before the version is checked, so the stream is past the whole
            // collection by the time an unknown version throws.
            base.Deserialize(ser);
            switch(version)
            {
                case 1: break;
                default: throw new ArgumentOutOfRangeException("objVersion", String.Format("Invalid objVersion: {0}\n(Old binaries?)", version));
            }
        }
        #endregion
    }
}
