/*
 * Reports free space and usage for the drive at the configured archive root. It captures that path
 * once, at construction, and converts the wrapped drive's byte counts into whole gibibytes.
 */
using FenteRia;

namespace Scanner.Data
{
    public class DiskSpaceInfo : IDiskSpaceInfo
    {
        private FenteRia.UncSafeDriveInfo sp;
        public DiskSpaceInfo()
        {
            sp = new FenteRia.UncSafeDriveInfo(DrivePath);
        }
        public bool IsReady { get { return sp.IsReady; } }
        public string DrivePath { get { return ConfigHelperBase.ArchiveRoot; } }
        public int AvailableGB { get { return (int)(sp.AvailableFreeSpace / (1024u * 1024u * 1024u)); } }
        public int UsedPercentage
        {
            get
            {
                // Both values are truncated to whole GiB before the ratio is taken, so 25 GiB free
                // of 100 GiB total gives 25 here and 75 is returned.
                int availornbg = (int)(((double)AvailableGB / (sp.TotalSize / (1024u * 1024u * 1024u))) * 100);
                return 100 - availornbg;
            }
        }
    }
}
