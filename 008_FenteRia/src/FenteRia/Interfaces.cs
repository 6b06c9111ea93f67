using System;

namespace FenteRia
{
    /// <summary>A point in the plane.</summary>
    public interface IHaveXY<T>
    {
        T X { get; }
        T Y { get; }
    }

    /// <summary>A point in space; its XY part is a point in the plane.</summary>
    public interface IHaveXYZ<T> : IHaveXY<T>
    {
        T Z { get; }
    }

    /// <summary>A flat extent.</summary>
    public interface IHaveWidthHeight<T>
    {
        T Width { get; }
        T Height { get; }
    }

    /// <summary>An extent in space.</summary>
    public interface IHaveWidthHeightZExtent<T> : IHaveWidthHeight<T>
    {
        T ZExtent { get; }
    }

    /// <summary>A closed interval [Min, Max].</summary>
    public interface IRange<T>
    {
        T Min { get; }
        T Max { get; }
        bool Contains(T val);
        bool IntersectsWith(IRange<T> other);
    }

    /// <summary>Equality of content, as opposed to identity.</summary>
    public interface IValueEqualityComparable<T>
    {
        bool ValueEquals(T other);
    }

    /// <summary>A distance between two things of one kind.</summary>
    public interface IDistanceMetric<T>
    {
        double DistanceTo(T other);
    }

    /// <summary>A triangle over vertices of type T.</summary>
    public interface ITriangle<T>
    {
        double Area { get; }
        RectangleD Extent { get; }
        System.Collections.Generic.IReadOnlyList<T> Vertices { get; }
        bool Contains(IHaveXY<double> p);
    }

    /// <summary>A copy that shares nothing with the original.</summary>
    public interface IDeepCopyable<T>
    {
        T DeepCopy();
    }

    /// <summary>How pixels are combined or spread when an image changes scale.</summary>
    public enum SampleType
    {
        Down,
        Subsample,
        Area,
        Aggregate,
        Binning,
        SmoothBoxcar,
        Upsample,
        Downsample
    }
}
