namespace Lego.Core
{
    /// <summary>
    /// Summary disk space information for a single drive. All byte-level
    /// space is added together, which does not reflect any human-perceivable
    /// directory structure.
    /// <para />
    /// Any space reserved for the driver (for example because mechanical drives
    /// store blocks in useful sizes) or the operating system is NOT counted
    /// in these sizes.
    /// </summary>
    public interface IDiskSpaceInfo
    {
        /// <summary>
        /// The name (path) of the drive.
        /// </summary>
        string DrivePath { get; }

        /// <summary>
        /// Used to display the name of the drive.
        /// </summary>
        string DriveName { get; }

        /// <summary>
        /// The space available on the file system.
        /// </summary>
        ulong AvailableMB { get; }

        /// <summary>
        /// The total space on the drive.
        /// </summary>
        ulong TotalMB { get; }
    }

    /// <summary>
    /// Gives an estimated disk space need in MB for a run.
    /// </summary>
    public interface IEstimateDiskSpace
    {
        /// <summary>
        /// This implies that the data is stored on the local scanner PC.
        /// </summary>
        ulong GetEstimatedDiskSpaceMB();

    }
}
