/*
 * Keeps at most one white reference per objective in a dictionary and persists the whole set,
 * together with an optional lamp response, to a single file at StorePath. Construction loads that
 * file and re-keys its entries onto the objectives of the supplied objective store. It then
 * follows that store's turret changes and drops references for objectives that are no longer
 * present. Callers add or clear references per objective and request extracts or exposure times,
 * which WhiteReferenceExtract builds from the matching reference, the caller's camera settings and
 * segment rules, and the current lamp response. Nothing is written to disk until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FenteRia;

using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization( SerializeAs = "WhiteReferenceStore" )]
    /// <summary>
    /// Container for storing the white reference parameters for each 
    /// spectral camera (to make corrections for non-linear illumination, 
    /// lamp aging, microlens etc.)
    /// </summary>
    public partial class WhiteReferenceStore : IMangoSerializable
    {
        #region Members

        /// <summary>
        /// Store-level versions, separate from the nested WhiteReference versions; version 1 files
        /// have no lamp response.
        /// </summary>
        const int VERSION_NO_LAMP_LEVEL = 1;
        const int VERSION_WITH_LAMP_LEVEL = 2;

        string _storePath;
        /// <summary>
        /// Null until set through UpdateLampResponse or read from a version 2 file, and passed to
        /// every extract built here.
        /// </summary>
        protected LampResponse m_lampResponse;
        ObjectiveStore _store;
        /// <summary>
        /// Lookups depend on Objective equality; after loading, MatchObjectives swaps the
        /// deserialized keys for the objective store's own instances.
        /// </summary>
        Dictionary<Objective, WhiteReference> _references;
        bool _disableSaveForTesting;
        #endregion Members

        #region Constructors

        public WhiteReferenceStore( string storePath, ObjectiveStore store )
        {
            // Created before SetObjectiveStore runs, so the collection exists even if loading
            // fails before anything is read.
            _references = new Dictionary<Objective, WhiteReference>();
            DisableSaveForTesting = false;
            // StorePath must be set before SetObjectiveStore, because that method loads from it.
            StorePath = storePath;
            SetObjectiveStore( store );
        }

        #endregion Constructors
        #region Properties

        Dictionary<Objective, WhiteReference> References
        {
            get
            {
                return _references;
            }
            set
            {
                _references = value;
            }
        }

        string Key
        {
            get
            {
                return "references";
            }
        }

        string StorePath
        {
            get
            {
                // A null or empty path throws on read. Save passes that exception to its caller,
                // while SetObjectiveStore swallows it.
                if ( string.IsNullOrEmpty( _storePath ) )
                    throw new MissingMemberException( "StorePath not set." );
                return _storePath;
            }
            set { _storePath = value; }
        }

        /// <summary>
        /// For unit testing.  Prevents WhiteReferenceStore from overwriting the WhiteReferences file.
        /// </summary>
        public bool DisableSaveForTesting
        {
            get { return _disableSaveForTesting; }
            set { _disableSaveForTesting = value; }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Replaces the lamp response used by later extracts; the new response is persisted only on
        /// the next Save.
        /// </summary>
        public void UpdateLampResponse( LampResponse response )
        {
            if ( response == m_lampResponse )
                return;
            m_lampResponse = response;
        }

        internal void SetObjectiveStore( ObjectiveStore store )
        {
            try
            {
                // Unsubscribing the previous store first keeps its turret changes from pruning
                // this collection after the switch.
                if ( _store != null )
                    _store.TurretChangedEvent -= store_TurretChangedEvent;

                // Loading happens before the new store is recorded or subscribed. Any exception
                // that is not an IOException, including one from a null store, is caught below,
                // leaving _store at its old value with its handler already removed.
                Load( store.AllItems );
                _store = store;
                if ( store != null )
                    store.TurretChangedEvent += store_TurretChangedEvent;
            }
            catch ( Exception )
            {
            }
        }

        void store_TurretChangedEvent( Objective[] objectives )
        {
            Objective store = null;
            // Keys are collected first because removing from a Dictionary while enumerating its
            // keys throws InvalidOperationException.
            var keysToRemove = new List<Objective>();
            foreach ( Objective o in References.Keys )
            {
                store = o;
                // Contains compares by Objective equality against the turret's new list, and
                // references for objectives still present are kept.
                if ( objectives.Contains( store ) )
                    continue;
                keysToRemove.Add( store );
            }
            foreach ( Objective obj in keysToRemove )
                References.Remove( obj );
        }

        /// <summary>
        /// Add a white reference to a specified objective.
        /// </summary>
        public void AddReference( Objective o, ICube reference, byte targetSignal, int lampDriveLevel = WhiteReference.LEGACY_LAMP_LEVEL )
        {
            // Any existing reference for the objective is replaced, and o must be non-null because
            // its Name is read here.
            string desc = "WhiteReference for " + o.Name;
            References[o] = new WhiteReference( reference, desc, targetSignal, o, lampDriveLevel );
            MemUtil.ReleaseMemory();
        }

        public void ClearReference( Objective o )
        {
            if ( References.ContainsKey( o ) )
                References.Remove( o );
            MemUtil.ReleaseMemory();
        }

        public void ClearAllReferences()
        {
            References.Clear();
            MemUtil.ReleaseMemory();
        }


        public bool ContainsReferenceFor( Objective o )
        {
            // A null objective gives false here, whereas the dictionary lookup would throw for a
            // null key.
            if ( o == null )
                return false;
            return References.ContainsKey( o );
        }

        public WhiteReferenceExtract GetExtract<T>( Objective o, CameraSettings camSettings, IEnumerable<T> segmentRules, int lampDriveLevel = WhiteReference.LEGACY_LAMP_LEVEL ) where T : SpectralSegmentRules
        {
            // Returns null when the objective has no reference. Otherwise it passes the caller's
            // settings, rules and lamp level along with the stored lamp response.
            if ( References.ContainsKey( o ) )
                return WhiteReferenceExtract.CreateExtract( References[o], camSettings, segmentRules, lampDriveLevel, m_lampResponse );
            return null;
        }


        public float[] GetExtractExposureTimes<T>( Objective o, CameraSettings camSettings, IEnumerable<T> segmentRules, int lampDriveLevel = WhiteReference.LEGACY_LAMP_LEVEL ) where T : SpectralSegmentRules
        {
            // Uses the same lookup and null result as GetExtract, but computes only the exposure
            // times.
            if ( !References.ContainsKey( o ) )
                return null;
            return WhiteReferenceExtract.GetExposureTimes( References[o], camSettings, segmentRules, lampDriveLevel, m_lampResponse );
        }

        public DateTime GetAcquiredTime( Objective objective )
        {
            // Unlike the other lookups, this throws KeyNotFoundException when the objective has no
            // reference.
            return References[objective].AcquiredTime;
        }
        #endregion Methods

        #region Serialization
        /// <summary>
        /// Save the whiteReference data to the store path.
        /// </summary>
        public void Save()
        {
            // With the flag set, nothing is written and StorePath is not checked.
            if ( DisableSaveForTesting )
                return;

            Serializer.SerializeToFile( StorePath, this );
        }

        /// <summary>
        /// Load back whiteReference data.
        /// </summary>
        public void Load( IEnumerable<Objective> objectives )
        {
            // Only IOException is swallowed here, so other failures reach the caller.
            try
            {
                // Deserialize replaces References and the lamp response with the file's contents
                // before MatchObjectives re-keys them.
                Serializer.DeserializeFromFile( StorePath, this );
                MatchObjectives( objectives );
            }
            catch ( IOException )
            {
            }
        }

        void MatchObjectives( IEnumerable<Objective> objectives )
        {
            // Each deserialized key is replaced by the first caller objective whose DisplayName
            // matches under NameHelpers.NamesMatch. Unmatched entries are dropped, and all entries
            // are dropped when objectives is null. If two stored keys match the same objective,
            // the one enumerated later overwrites the earlier.
            var existingReferences = References;
            References = new Dictionary<Objective, WhiteReference>();
            foreach ( var key in existingReferences.Keys )
            {
                if ( objectives == null || !objectives.Any( a => NameHelpers.NamesMatch( a.DisplayName, key.DisplayName ) ) )
                    continue;
                var newKey = objectives.First( a => NameHelpers.NamesMatch( a.DisplayName, key.DisplayName ) );
                References[newKey] = existingReferences[key];
            }
        }

        internal bool VerifyObjectivesIn( IEnumerable<Objective> objectives )
        {
            Objective objToCheckFor = null;
            foreach ( Objective foundObjective in
              References.Keys )
            {
                // Returns false at the first key not found in objectives by equality; an empty
                // store returns true.
                objToCheckFor = foundObjective;
                //go through keys and make sure it can match any objectives, if it fails return false
                if ( !objectives.Contains( objToCheckFor ) )
                    return false;
            }

            return true;
        }

        protected WhiteReferenceExtract GetNativeExtractForTest( Objective o )
        {
            if ( !References.ContainsKey( o ) )
                return null;
            var r = References[o];
            // Uses the reference's own camera settings, bases and lamp level, so the extract
            // matches its acquisition conditions. Passing SpectralBases as the rules relies on
            // SpectralSegmentBasis meeting the SpectralSegmentRules constraint.
            return WhiteReferenceExtract.CreateExtract( r, r.CameraSettings, r.SpectralBases, r.LampDriveLevel, m_lampResponse );
        }
        #endregion Serialization
        #region IMangoSerializable

        public void Serialize( Serializer ser )
        {
            // The order must match Deserialize: version, references, then lamp response.
            ser.Serialize( VERSION_WITH_LAMP_LEVEL, "WhiteReferenceStore.VERSION" );
            ser.Serialize( References, "WhiteReferenceStore.References" );
            ser.Serialize( m_lampResponse, "WhiteReferenceStore.m_lampResponse" );
        }

        public void Deserialize( Serializer ser )
        {
            var version = ser.Deserialize<int>( "WhiteReferenceStore.VERSION" );
            switch ( version )
            {
                case VERSION_WITH_LAMP_LEVEL:
                case VERSION_NO_LAMP_LEVEL:
                    References = ser.Deserialize<Dictionary<Objective, WhiteReference>>( "WhiteReferenceStore.References" );
                    // Version 1 files end after the references, so the lamp response is set to
                    // null rather than read.
                    m_lampResponse = version == VERSION_NO_LAMP_LEVEL ? null : ser.Deserialize<LampResponse>( "WhiteReferenceStore.m_lampResponse" );
                    break;
                default:
                    // Any other version throws before References is assigned.
                    throw new ArgumentOutOfRangeException( string.Format( "Attempted to deserialize unsupported WhiteReferenceStore.VERSION = {0}", version ) );
            }
        }

        #endregion IMangoSerializable
    }
}
