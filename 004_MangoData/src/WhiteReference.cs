/*
 * Holds one white reference calibration: a three-dimensional byte cube together with the target
 * signal, camera settings, spectral bases, acquisition time, name, description and lamp drive
 * level captured with it. The constructor copies these values out of a byte-typed cube's info.
 * After that, the values change only through Deserialize, since every setter is private.
 * CompatibleWith lets the enclosing store decide whether this reference can serve a requested
 * camera setup and set of segment rules. Serialize writes a versioned record whose field order
 * Deserialize must mirror, and DeepCopy reuses that round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenteRia;

using Mango.Serialization;

namespace Mango.Data
{
    public partial class WhiteReferenceStore
    {
        /// <summary>
        /// Stores parameters for a white reference calibration and can be saved or loaded from memory.
        /// </summary>
        internal partial class WhiteReference : IMangoSerializable, IDeepCopyable<WhiteReferenceStore.WhiteReference>
        {
            /// <summary>
            /// Lamp drive level used whenever none is supplied, including when reading records
            /// saved before the level was stored (versions 1 and 2).
            /// </summary>
            public const int LEGACY_LAMP_LEVEL = 1;

            /// <summary>
            /// Record versions that Deserialize reads; Serialize always writes version 3. A version
            /// 2 record holds an extra entry in the lamp level's slot, which is skipped, and a
            /// version 1 record has neither.
            /// </summary>
            const int VERSION_INITIAL = 1;
            const int VERSION_NO_LAMP_LEVEL = 2;
            const int VERSION_WITH_LAMP_LEVEL = 3;

            #region Members
            /// <summary>
            /// Per the SpectralBases summary, its third dimension lines up with _bases, so
            /// reordering one without the other breaks that pairing.
            /// </summary>
            byte[,,] _array;
            byte _targetSignal;
            CameraSettings _cameraSettings;
            SpectralSegmentBasis[] _bases;
            DateTime _acquired;
            string _name;
            string _description;
            int _lampDriveLevel ;
            #endregion Members

            #region Constructor
            internal WhiteReference( ICube cube, string description, byte targetSignal, Objective objective, int lampDriveLevel = LEGACY_LAMP_LEVEL)
            {
                var info = cube.Info;
                // Rejects cubes whose element type is not byte, or whose OD flag is set, before
                // any property is assigned.
                if ( info.ElementType != typeof( byte ) || info.OD )
                    throw new ArgumentException( string.Format( "Only byte type cubes supported for {0}", GetType().FullName ) );

                // With the as cast, a Data object that is not a byte[,,] yields null instead of an
                // exception.
                var array = cube.Data as byte[, ,];
                Array = array;

                TargetSignalLevel = targetSignal;
                // ToArray builds a new array, so later changes to the cube's segment sequence do
                // not alter this reference's list.
                SpectralBases = info.SpectralSegments.ToArray();
                CameraSettings = info.CameraSettings;
                AcquiredTime = info.AcquiredTime;
                Name = info.Name;
                Description = description;
                LampDriveLevel = lampDriveLevel;
            }


            #endregion Constructor

            #region Properties



            /// <summary>
            /// The normalized white reference data.
            /// </summary>
            public byte[,,] Array
            {
                get
                {
                    return _array;
                }
                private set
                {
                    _array = value;
                }
            }

            /// <summary>
            /// The targeted peak signal.
            /// </summary>
            public byte TargetSignalLevel
            {
                get
                {
                    return _targetSignal;
                }
                private set
                {
                    _targetSignal = value;
                }
            }

            /// <summary>
            /// The camera settings of this white reference.
            /// </summary>
            public CameraSettings CameraSettings
            {
                get
                {
                    return _cameraSettings;
                }
                private set
                {
                    _cameraSettings = value;
                }
            }

            /// <summary>
            /// The spectral segments / stains used by this white reference.  
            /// The third dimension of the white array should be congruent 
            /// to this list.
            /// </summary>
            public SpectralSegmentBasis[] SpectralBases
            {
                get
                {
                    return _bases;
                }
                private set
                {
                    _bases = value;
                }
            }

            /// <summary>
            /// Both are computed from SpectralBases on every access, so their order follows the
            /// bases.
            /// </summary>
            public float[] ExposureMs => SpectralBases.ExposureTimes();
            public float[] Wavelengths => SpectralBases.Wavelengths();

            /// <summary>
            /// The time that this reference was acquired.
            /// </summary>
            public DateTime AcquiredTime
            {
                get { return _acquired; }
                private set { _acquired = value; }
            }

            /// <summary>
            /// Name of this object(required for serialization.)
            /// </summary>
            public string Name
            {
                get { return _name; }
                private set { _name = value; }
            }

            /// <summary>
            /// Description of this object(also required for serialization.)
            /// </summary>
            public string Description
            {
                get { return _description; }
                private set { _description = value; }
            }

            /// <summary>
            /// The lamp setting at the time that the white ref was acquired
            /// </summary>
            public int LampDriveLevel
            {
                get { return _lampDriveLevel; }
                private set { _lampDriveLevel = value; }
            }
            #endregion Properties

            #region Methods

            /// <summary>
            /// Settings are compared only when both this reference and the caller have them; a null
            /// on either side skips straight to the rule check. The reference fails if it was
            /// binned more coarsely than requested (stored 2, requested 1 gives false; stored 1,
            /// requested 2 passes), if its ROI does not contain the requested ROI, or if mirroring
            /// or rotation differ. Every rule must then be spanned by at least one basis.
            /// </summary>
            internal bool CompatibleWith<T>( CameraSettings settings, IEnumerable<T> rules ) where T : SpectralSegmentRules
            {
                if ( CameraSettings != null && settings != null )
                    if ( CameraSettings.Binning > settings.Binning ||
                        !CameraSettings.ROI.Contains( settings.ROI ) ||
                        CameraSettings.MirrorImage != settings.MirrorImage ||
                        CameraSettings.RotateImage != settings.RotateImage )
                        return false;

                //We are checking against spectral segments here - it would be nice to do optical segments some time
                foreach ( var r in rules )
                    if ( !SpectralBases.Any( ss => ss.SpansRules( r ) ) )
                        return false;
                // Reached only when every rule found a spanning basis, so an empty rules sequence
                // passes by default.
                return true;
            }


            #endregion Methods

            #region IDeepCopyable<WhiteReference> Members

            /// <summary>
            /// Copies by a full serializer round trip, so any new field must be added to both
            /// Serialize and Deserialize, or it will be missing from the copy.
            /// </summary>
            public WhiteReferenceStore.WhiteReference DeepCopy()
            {
                return Serializer.DeepCopyOf( this ) as WhiteReferenceStore.WhiteReference;
            }

            #endregion

            #region IMangoSerializable Members

            public void Serialize( Serializer ser )
            {
                // The field order here must match what Deserialize reads for version 3: version,
                // lamp level, then the common fields ending with the pixel array.
                ser.Serialize( VERSION_WITH_LAMP_LEVEL, "WhiteReferenceStore.VERSION" );
                ser.Serialize( LampDriveLevel, "WhiteReferenceStore.LampDriveLevel" );
                ser.Serialize( Name, "WhiteReferenceStore.Name" );
                ser.Serialize( Description, "WhiteReferenceStore.Description" );
                ser.Serialize( AcquiredTime, "WhiteReferenceStore.AcquiredTime" );
                ser.Serialize( CameraSettings, "WhiteReferenceStore.CameraSettings" );
                ser.Serialize( SpectralBases, "WhiteReferenceStore.SpectralBases" );
                ser.Serialize( TargetSignalLevel, "WhiteReferenceStore.TargetSignalLevel" );
                ser.Serialize( Array, "WhiteReferenceStore.Array" );
            }

            public void Deserialize( Serializer ser )
            {
                var version = ser.Deserialize<int>( "WhiteReferenceStore.VERSION" );
                switch ( version )
                {
                    // Each newer version reads or skips its extra leading entry, then jumps with
                    // goto to the shared reading of the common fields.
                    case VERSION_WITH_LAMP_LEVEL:
                        LampDriveLevel = ser.Deserialize<int>( "WhiteReferenceStore.LampDriveLevel" );
                        goto case VERSION_INITIAL;
                    case VERSION_NO_LAMP_LEVEL:
                        // A version 2 record holds an entry in the lamp level's position that is
                        // discarded, and the level falls back to the legacy value.
                        LampDriveLevel = LEGACY_LAMP_LEVEL;
                        ser.Skip( "Obsolete property" );
                        goto case VERSION_INITIAL;
                    case VERSION_INITIAL:
                        Name = ser.Deserialize<string>( "WhiteReferenceStore.Name" );
                        Description = ser.Deserialize<string>( "WhiteReferenceStore.Description" );
                        AcquiredTime = ser.Deserialize<DateTime>( "WhiteReferenceStore.AcquiredTime" );
                        CameraSettings = ser.Deserialize<CameraSettings>( "WhiteReferenceStore.CameraSettings" );
                        SpectralBases = ser.Deserialize<SpectralSegmentBasis[]>( "WhiteReferenceStore.SpectralBases" );
                        TargetSignalLevel = ser.Deserialize<byte>( "WhiteReferenceStore.TargetSignalLevel" );
                        Array = ser.Deserialize<byte[,,]>( "WhiteReferenceStore.Array" );
                        // Version 1 records carry no lamp level, so it is set here after the
                        // common fields; versions 2 and 3 already set it above.
                        if ( version == VERSION_INITIAL )
                            LampDriveLevel = LEGACY_LAMP_LEVEL;
                        break;
                    default:
                        // Unknown versions, including numbers higher than this code writes, throw
                        // rather than read fields in an unknown layout.
                        throw new ArgumentOutOfRangeException( string.Format( "Attempted to deserialize unsupported {0}.VERSION = {1}", GetType().FullName, version ) );
                }
            }

            #endregion
        }
    }
}
