using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Mango.Serialization;

using Cyvirel.ImageMath.Impl;
using Cyvirel;
using FenteRia;


namespace Mango.Data
{
    /// <summary>
    ///    Collection of regions that represent user drawn regions in image space.
    ///
    ///    Internally everything is always maintained at image space (1x) to start
    ///    and then rescales to any resample setting
    /// </summary>
    [MangoSerialization(SerializeAs = "UserDrawnRegionCollection")]
    public class UserDrawnRegionCollection<TRegion> : RegionCollection<TRegion>, IMangoSerializable
       where TRegion : RegionWrapper
    {
        #region Constructor(s)
        /// <summary>
        ///    Create an empty collection
        /// </summary>
        public UserDrawnRegionCollection()
        {
            // make sure to call the below so our Invariants apply
            ResampleSettings = ResampleSettings.Unity;
        }
        #endregion

        public ResampleSettings ResampleSettings { get { return m_resampleSettings;  } set { m_resampleSettings = value; } }


        /// <summary>
        /// Rebuilds every region from the current resample setting to the target one, then records
        /// the target as current. The next rescale therefore starts from the new scale.
        /// </summary>
        public void RescaleCollection(ResampleSettings toResampleFactor)
        {

            // An empty 0x0 region. Intersecting with it clears each region's pixels before the
            // rescaled copy is added back in.
            Region overlapRgn = new Region(new byte[0,0], new Point());

            for (int j = 0; j < Count; j++)
            {
                TRegion activeR = this[j];
                // The rescaled copy must be taken before the region is cleared in place, because
                // it is built from the region's current pixels.
                Region rescaled = RegionHelpers.MakeRescaledRegion(activeR.Region, ResampleSettings, toResampleFactor);

                activeR.Region.IntersectWithRegion(overlapRgn);

                activeR.Region.AddRegion(rescaled);

            }
            // Set only after every region has been converted. Setting it earlier would make later
            // regions rescale from the target setting instead of the old one.
            ResampleSettings = toResampleFactor;
        }

        public override void AddRegion(TRegion r)
        {       
            if (Add(r))
            {
                RecalculateIndexes();
                this.CollectionChanged(RegionChangeType.rct_RegionAdded | RegionChangeType.rct_RegionModified);
            }
        }

        public override void AddRegions(IEnumerable<TRegion> regions)
        {
            if (Add(regions))
            {
                RecalculateIndexes();
                this.CollectionChanged(RegionChangeType.rct_RegionAdded | RegionChangeType.rct_RegionModified);
            }
        }

        /// <summary>
        /// The reindex and the change notice run even when the region was not in the collection,
        /// unlike the other add and remove methods.
        /// </summary>
        public override void RemoveRegion(TRegion r)
        {
            Remove(r);
            RecalculateIndexes();
            this.CollectionChanged(RegionChangeType.rct_RegionRemoved | RegionChangeType.rct_RegionModified);
        }

        public override void RemoveRegions(IEnumerable<TRegion> regions)
        {
            if (Remove(regions))
            {
                RecalculateIndexes();
                this.CollectionChanged(RegionChangeType.rct_RegionRemoved | RegionChangeType.rct_RegionModified);
            }
        }

        #region private helper functions
        /// <summary>
        ///     We reindex the regions to make them sequential starting from zero
        ///     this could induce holes in the list based on user deletions, etc.
        ///     And this will fill in and make them sequential
        ///     Example of why we are doing this
        ///     I select a few regions and remove region 0  region1 becomes region0, region2 becomes region1...
        ///     Later I add another region, it is put at the end with an index of regionsToProcess.Count == 3.
        ///     Now I have two regions with an id of 3 which is not what we want.
        /// </summary>
        private void RecalculateIndexes()
        {
            // After this, the ids are 0..Count-1 in list order. For example, removing the first of
            // three regions renumbers ids 1 and 2 to 0 and 1.
            for (int i = 0; i < Count; i++)
            {
                this[i].IdNumber = i;
            }
        }

        #endregion


        #region Serialize/Deserialize
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(m_currentVersion, "Version");
            base.Serialize(ser);
            ser.Serialize(m_resampleSettings, "ResampleSettings");
        }

        /// <summary>
        /// The version is read before the base data, matching the order Serialize writes them in.
        /// </summary>
        public override void Deserialize(Serializer ser)
        {
            int vn = ser.Deserialize<int>("Version");
            base.Deserialize(ser);

            double resampleSetting = 0;
            switch (vn)
            {
                // Versions 1 and 2 stored one shrink factor for both directions; a value below 1
                // is an upsample by its reciprocal, so 0.25 becomes factor 4 Upsample and 2 becomes
                // factor 2 Down.
                case 1:
                    resampleSetting = ser.Deserialize<int>("ResampleTo");
                    ResampleSettings = new ResampleSettings((int)Math.Max(resampleSetting, 1 / resampleSetting), resampleSetting < 1 ? SampleType.Upsample : SampleType.Down);
                    break;

                case 2:
                    resampleSetting = ser.Deserialize<double>("ResampleTo");
                    ResampleSettings = new ResampleSettings((int)Math.Max(resampleSetting, 1 / resampleSetting), resampleSetting < 1 ? SampleType.Upsample : SampleType.Down);
                    break;

                case 3:
                    ResampleSettings = ser.Deserialize<ResampleSettings>("ResampleSettings");
                    break;

                default:
                    // the calling function makes sure to load the highest version number first.
                    throw new ArgumentOutOfRangeException("Version", string.Format("Unable to read UserDrawnRegionCollection Version {0}", vn));
            }
            // Ids are renumbered after loading, so stored ids never survive a reload.
            RecalculateIndexes();
        }
        #endregion

        private const int m_currentVersion = 3;

        private ResampleSettings m_resampleSettings;
    }
}
