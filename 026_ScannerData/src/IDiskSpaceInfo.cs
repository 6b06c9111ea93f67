/*
 * Read-only view of one drive: readiness, path, whole available gigabytes and percent used.
 */
using System;

namespace Scanner.Data
{
    public interface IDiskSpaceInfo
    {
        bool IsReady { get; }
        string DrivePath { get; }
        Int32 AvailableGB { get; }
        int UsedPercentage { get; }
    }
}
