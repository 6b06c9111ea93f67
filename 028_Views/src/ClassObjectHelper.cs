using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ClassifierData;
using FenteRia;
using Mango.Data;
using Region = Mango.Data.Region;
using Mango.Views;

/// <summary>
/// Helpers for class objects and their regions.
/// </summary>
internal sealed class ClassObjectHelper
{
    /// <summary>
    /// The center of the region, clamped to the image extent.
    /// </summary>
    public static Point ClampedCenter(SharedRowData data, Region region)
    {
        // The bounding-rectangle centre may lie outside the image, so each axis is clamped into
        // range.
        Point center = DrawingUtil.Center(region.BoundingRect);
        Rectangle extent = data.ImageExtent;
        // The right and bottom edges are exclusive, so the largest allowed coordinate is one less;
        // for an extent from 0 to 100, x = 130 becomes 99.
        return new Point(Math.Min(Math.Max(center.X, extent.Left), extent.Right - 1),
            Math.Min(Math.Max(center.Y, extent.Top), extent.Bottom - 1));
    }

    /// <summary>
    /// The class names of the classify result, or an empty array if there are none.
    /// </summary>
    public static string[] GetClassNames3(SnapshotVan snapshot)
    {
        // A null snapshot, result or class info list gives an empty array, never null.
        if (snapshot == null || snapshot.GetClassifyResult() == null || snapshot.GetClassifyResult().ClassInfoList == null)
        {
            return new string[0];
        }

        return snapshot.GetClassifyResult().GetClassNames().ToArray();
    }

    /// <summary>
    /// Does the snapshot have exactly these class names?
    /// </summary>
    public static bool HasClassNames(SnapshotVan snapshot, string[] classNames)
    {
        // A null list never matches, even when the snapshot has no classes.
        if (classNames == null)
        {
            return false;
        }

        // Order matters: the same names in another order do not match.
        return GetClassNames3(snapshot).SequenceEqual(classNames, Utilities.NameComparer);
    }

    /// <summary>
    /// The total area of the process regions, or of the whole image if there are none.
    /// </summary>
    public static int GetTotalArea(SnapshotVan snapshot)
    {
        if (snapshot == null)
        {
            return 0;
        }

        // A null or empty region list falls back to the full image area, width times height; for
        // 1000 by 800 that is 800000.
        if (snapshot.ProcessRegions == null || snapshot.ProcessRegions.Count == 0)
        {
            return (int)(snapshot.GetCubeInfo().Width * snapshot.GetCubeInfo().Height);
        }

        int total = 0;
        foreach (ProcessRegion processRegion in snapshot.ProcessRegionsAsROI)
        {
            // The int total can overflow for very large summed areas.
            total += processRegion.Region.Area;
        }

        return total;
    }

    /// <summary>
    /// The class name of the object at the region.
    /// </summary>
    public static string GetObjectClassName(SnapshotVan snapshot, Region region)
    {
        ClassifyResult classifyResult = snapshot.GetClassifyResult();
        byte objectClass = ClassObjectHelpers.ObjectClass(classifyResult, region);
        // An object class of 255 is handled as no class found and gives the unknown class name.
        if (objectClass != 255)
        {
            return classifyResult.GetClassInfoFor(objectClass).Name;
        }

        return RegionMetrics.UnknownClassName();
    }
}
