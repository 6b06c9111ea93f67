/*
 * Builds the exception to raise when a serializable object meets a version number it does not
 * define.
 */
using System;

namespace Mango.Serialization {
  public static class SerializerUtilities {
    public static Exception MakeBadVersionException(this IMangoSerializable obj, int ver, string name) {
      return new ArgumentOutOfRangeException("ver", String.Format("{0} version {1} is not defined.", name, ver));
    }
  }
}
