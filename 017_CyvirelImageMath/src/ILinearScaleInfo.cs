/*
 * Exposes a single Offset and an array of ScaleFactors of one comparable type T.
 */
using System;
using FenteRia;

namespace Cyvirel.ImageMath
{
  public interface ILinearScaleInfo<T> : IValueEqualityComparable<ILinearScaleInfo<T>>
    where T : IConvertible, IEquatable<T>, IComparable<T>
  {
    T Offset { get; }
    T[] ScaleFactors { get; }
  }
}
