using System;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    public class ThresholdEditRegion : TrainingRegion, IMangoSerializable
    {

        #region IMangoSerializable Members

        public virtual void Serialize(Mango.Serialization.Serializer ser)
        {
            throw new InvalidOperationException("Cannot (yet) serialize this object");
        }

        public virtual void Deserialize(Mango.Serialization.Serializer ser)
        {
            throw new InvalidOperationException("Cannot (yet) deserialize this object");
        }

        #endregion
    }

    public class ThresholdEditRegionCollection : UserDrawnRegionCollection<ThresholdEditRegion>, IMangoSerializable
    {
        #region IMangoSerializable Members

        public override void  Serialize(Mango.Serialization.Serializer ser)
        {
            throw new InvalidOperationException("Cannot (yet) serialize this object");
        }

        public override void Deserialize(Mango.Serialization.Serializer ser)
        {
            throw new InvalidOperationException("Cannot (yet) deserialize this object");
        }

        #endregion
    }

    public partial class TrainingRegion : RegionWrapper, IMangoSerializable
    {
        /// <summary>
        /// The border width is not serialized; it is reapplied both on construction and after
        /// deserialization.
        /// </summary>
        static readonly int DEFAULT_INNER_REGION_BORDER_WIDTH = 2;

        protected bool m_tooSmallToUse;

        /// <summary>
        /// Is this region too small to be used for ANC, Selected-Area ANC, and Membrane Segmentation?
        /// This is stored with the region since we use this member to turn the region red when it's too small, and this flag helps
        /// indicate that we [possibly] just did something red back in the drawGuide routine
        /// </summary>
        public bool TooSmallToUse
        {
            get { return m_tooSmallToUse; }
            set
            {
                // Setting the same value returns early so RegionChanged is not raised needlessly.
                if (value == m_tooSmallToUse) return;
                m_tooSmallToUse = value;
                this.RegionChanged();
            }
        }

        protected Cyvirel.ClassifierData.ClassInfo m_classInfo;

        public Cyvirel.ClassifierData.ClassInfo ClassInfo
        {
            get { return m_classInfo; }
            set
            {
                // This is a reference comparison, so an equal but distinct ClassInfo still counts
                // as a change.
                if (m_classInfo == value) return;
                m_classInfo = value;
                this.RegionChanged();
            }
        }

        public TrainingRegion(Region r, Cyvirel.ClassifierData.ClassInfo info)
        {
            m_classInfo = info;
            m_region = r;
            // Requires r to be non-null; a null region throws here.
            m_region.InnerBorderWidth = DEFAULT_INNER_REGION_BORDER_WIDTH;
        }

        public static bool Validate(SnapshotVan van, TrainingRegion region)
        {
            if (van == null) return false;

            // A region is usable only when both the wrapper and its inner region exist; the van is
            // only checked for null.
            if (region == null || region.Region == null) return false;

            return true;
        }

        #region IMangoSerializable Members

        public virtual void Serialize(Mango.Serialization.Serializer ser)
        {
            // The region is written after the class info and must be read back in that order.
            int s_version = 1;
            ser.Serialize(s_version);

            ser.Serialize(m_classInfo);
            ser.Serialize(m_region);
        }

        public virtual void Deserialize(Mango.Serialization.Serializer ser)
        {
            int s_version = ser.Deserialize<int>();
            if (s_version == 1)
            {
                m_classInfo = ser.Deserialize<Cyvirel.ClassifierData.ClassInfo>();
                m_region = ser.Deserialize<Region>();
                // Reapplied because the border width is not part of the stream, so a deserialized
                // region otherwise lacks the default.
                m_region.InnerBorderWidth = DEFAULT_INNER_REGION_BORDER_WIDTH;
            }
            else
            {
                // Unknown versions are rejected with an ArgumentOutOfRangeException rather than
                // the serializer's bad-version exception used elsewhere.
                throw new ArgumentOutOfRangeException("serializationVersion", string.Format("Unknown version number: {0}", s_version));
            }
        }

        #endregion
    }
}
