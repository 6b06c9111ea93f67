using FenteRia;
using Mango.Resources;
using Mango.Serialization;
using System;


namespace Mango.Data
{
  /// <summary>
  /// Encapsulates an exposure time and filter state so the two values can be stored and easily associated with each other.
  /// </summary>
  /// <remarks>
  /// This class implements value semantics.  Hence, a small class/struct is good and it is immutable.
  /// </remarks>
  public partial struct ExposureFilterStatePair : IMangoSerializable, IEquatable<ExposureFilterStatePair>
  {
    const int kCurrentVersionNumber = 1;

    #region fields
    float mExposureMs;
    TunableFilterState mFilterState;
    #endregion fields

    #region ctor
    /// <summary/>
    public ExposureFilterStatePair( float exposureMs, TunableFilterState filterState )
    {
      mExposureMs = exposureMs;
      mFilterState = filterState;
    }
    #endregion ctor

    #region properties
    /// <summary/>
    public TunableFilterState TunableFilterState { get { return mFilterState; } }
    /// <summary/>
    public float ExposureMs { get { return mExposureMs; } }
    #endregion properties

    /// <summary>
    /// Makes an array of paired filter states with matching exposure times
    /// </summary>
    public static ExposureFilterStatePair[] MakeArray( TunableFilterState[] filterStates, float[] exposureMs ) {
      // Every filter state needs an exposure at the same index; null or mismatched arrays are
      // rejected before any pair is built.
      if( filterStates == null || exposureMs == null || filterStates.Length != exposureMs.Length ) { throw new Exception( "Internal parameters must be consistent with each other" ); }
      ExposureFilterStatePair[] pairs = new ExposureFilterStatePair[ filterStates.Length ];
      for( int index = 0; index < filterStates.Length; index++ ) {
        pairs[ index ] = new ExposureFilterStatePair( exposureMs[index], filterStates[ index ] );
      }
      return pairs;
    }


    #region IMangoDeepCopyable, IEquatable, override, overload members
    /// <summary>
    /// Deep-copies this instance
    /// </summary>
    public ExposureFilterStatePair DeepCopy() {
      return (ExposureFilterStatePair)Serializer.DeepCopyOf( this );
    }

    /// <summary>
    /// Determines value equality
    /// </summary>
    public override bool Equals( Object obj )
    {
      if( obj is ExposureFilterStatePair ) { return Equals( (ExposureFilterStatePair)obj ); }
      return false;
    }

    /// <summary>
    /// Determines value equality
    /// </summary>
    public bool Equals( ExposureFilterStatePair arg ) {
      // The float Equals method treats NaN as equal to NaN, so equality and the hash code stay
      // consistent.
      if( this.ExposureMs.Equals( arg.ExposureMs ) ) { return this.TunableFilterState.Equals( arg.TunableFilterState ); }
      return false;
    }

    /// <summary>
    /// Gets a hashcode based for this object based on its filter state hashcode and exposure hashcode.
    /// </summary>
    /// <remarks>
    /// This is appropriate since ValuePairs are immutable.
    /// </remarks>
    public override int GetHashCode() {
      var h1 = ExposureMs.GetHashCode();
      var h2 = TunableFilterState.GetHashCode();
      // An XOR of the two hashes is enough for a struct whose fields are set only by the
      // constructor and by Deserialize.
      return h1 ^ h2;
    }

    /// <summary>
    /// Determines equality for ==
    /// </summary>
    public static bool operator == ( ExposureFilterStatePair a, ExposureFilterStatePair b ) {
      return a.Equals( b );
    }
    /// <summary>
    /// Determines equality for !=
    /// </summary>
    public static bool operator != ( ExposureFilterStatePair a, ExposureFilterStatePair b ) {
      // The operators compare by value, the same as Equals.
      return !(a == b );
    }
    #endregion IMangoDeepCopyable, IEquatable, override, overload members

    #region IMangoSerializable Members
    /// <summary/>
    public void Serialize (Serializer ser)
    {
      ser.Serialize (kCurrentVersionNumber, Strings.k_VersionNumberName);
      ser.Serialize (ExposureMs, Strings.k_ExposureMsName);
      ser.Serialize (TunableFilterState, Strings.k_TunableFilterStateName);
    }

    /// <summary/>
    public void Deserialize (Serializer ser)
    {
      var version = ser.Deserialize<int> (Strings.k_VersionNumberName);
      if (version == kCurrentVersionNumber) {
        // Deserialize writes the fields of the struct directly, so it must run on a copy that has
        // not yet been shared.
        mExposureMs = ser.Deserialize<float> (Strings.k_ExposureMsName);
        mFilterState = ser.Deserialize<TunableFilterState> (Strings.k_TunableFilterStateName);
      } else {
        // Only version 1 is accepted; any other value throws instead of giving a half-read pair.
        throw new ArgumentOutOfRangeException (k_ClassVersionMismatchIdentifier, 
          String.Format (Strings.k_VersionNotSupportedExceptionString, version));
      }
    }
    #endregion
  }
}
