using FenteRia;
using Mango.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
    // collection of schema-to-PhenotypeResultCollection mappings
    // behaves like a dictionary
    public class PhenotypeResultCollectionTable : IMangoSerializable,
                                                  IEnumerable<KeyValuePair<Guid, PhenotypeResultCollection>>
    {
        public enum PhenotypeResultTableChangeType
        {
            prtct_CollectionAdded = 0,
            prtct_CollectionRemoved,
            prtct_CollectionsCleared
        }

        #region vars

        List<Guid> m_schemaIds;

        // name derived from the schema but saved locally for each well in case the
        // name of the schema is changed
        Dictionary<Guid, string> m_schemaNames;

        Dictionary<Guid, PhenotypeResultCollection> m_table;
        public const string DEFAULT_SCHEMA_NAME = "Unnamed";

        #endregion vars

        #region properties
        public event Action<PhenotypeResultTableChangeType, PhenotypeResultCollection> PhenotypeResultCollectionTableChanged;
        public IEnumerable<Guid> SchemaIds
        {
            get
            {
                return m_schemaIds;
            }
        }

        /// <summary>
        /// True when the table is null or no collection holds any result, so a table with schemas
        /// but only empty collections counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Schemas that exist but hold no results do not make the table non-empty.
                return m_table == null ? true : !m_table.Any(a => a.Value.Any());
            }
        }

        #endregion properties

        #region functions
        public PhenotypeResultCollectionTable()
        {
            m_schemaIds = new List<Guid>();
            m_table = new Dictionary<Guid, PhenotypeResultCollection>();
            m_schemaNames = new Dictionary<Guid, string>();
        }

        /// <summary>
        /// Each schema starts with an empty collection and its given name; no change event is
        /// raised.
        /// </summary>
        public PhenotypeResultCollectionTable(IEnumerable<Pair<Guid, string>> schemasAndNames) : this()
        {
            m_schemaIds.AddRange(schemasAndNames.Select( a => a.First));
            foreach(var it in schemasAndNames)
            {
                m_table[it.First] = new PhenotypeResultCollection();
                m_schemaNames[it.First] = it.Second;
            }
        }

        public bool ContainsSchema(Guid schemaId)
        {
            return m_schemaIds != null ? m_schemaIds.Contains(schemaId) : false;
        }

        /// <summary>
        /// Only acts when the table holds exactly one schema; with zero or several schemas, or when
        /// the id already matches, nothing changes and no event is raised.
        /// </summary>
        public void ReplaceSchemaId(Guid schemaId)
        {
            if(m_schemaIds.Count == 1 && m_schemaIds[0] != schemaId)
            {
                var oldId = m_schemaIds[0];
                m_schemaIds[0] = schemaId;
                // The old entries are copied under the new key before removal, so the collection
                // and its saved name move to the new id unchanged.
                m_table[schemaId] = m_table[oldId];
                string oldName;
                if (m_schemaNames.TryGetValue(oldId, out oldName))
                    m_schemaNames[schemaId] = oldName;
                m_table.Remove(oldId);
                m_schemaNames.Remove(oldId);
            }
        }

        public void Clear()
        {
            // Collections are emptied first, so any outside reference to one sees it cleared, and
            // then the lookups are dropped.
            ClearTableContents();
            m_schemaIds.Clear();
            m_table.Clear();
            m_schemaNames.Clear();
            // One cleared event is raised with a null collection rather than one removed event per
            // schema.
            OnPhenotypeResultCollectionTableChanged( PhenotypeResultTableChangeType.prtct_CollectionsCleared, null);
        }

        public void ClearTableContents()
        {
            foreach(var it in m_table.Values)
            {
                it.Clear();
            }
        }

        public string GetSchemaName(Guid schemaId)
        {
            return m_schemaNames.ContainsKey(schemaId) ? m_schemaNames[schemaId] : null;
        }

        /// <summary>
        /// Sets the name even for an id not in the table, which adds a name entry without adding
        /// the schema.
        /// </summary>
        public void RenameSchema(Guid schemaId, string newName)
        {
            m_schemaNames[schemaId] = newName;
        }

        public void RemoveSchema(Guid schemaId)
        {
            if (ContainsSchema(schemaId))
            {
                // The collection is captured before removal so it can be passed to the removed
                // event.
                var removed = m_table[schemaId];
                m_schemaIds.Remove(schemaId);
                m_schemaNames.Remove(schemaId);
                m_table.Remove(schemaId);
                OnPhenotypeResultCollectionTableChanged(PhenotypeResultTableChangeType.prtct_CollectionRemoved, removed);
            }

        }

        public PhenotypeResultCollection GetResults(Guid schemaId)
        {
            // return the [schema,results] pair in the table
            if(m_table.ContainsKey(schemaId))
            {
                return m_table[schemaId];
            }
            else
            {
                // if key not found and the supplied id is empty, it's an error:
                if(schemaId == Guid.Empty)
                    throw new ArgumentException("-Phenotyping schema not found in results table.");

                // otherwise it's just a legitimately unknown schema
                return null;
            }
        }

        /// <summary>
        /// A new schema is created, with its name and an added event, only on the first call for
        /// that id; later calls keep the first name and just append results.
        /// </summary>
        public void AddResults(IEnumerable<PhenotypeResult> results, Guid schemaId, string name)
        {

            // if the id isn't set, it's an error
            if (schemaId == Guid.Empty)
                throw new ArgumentException("-Phenotyping schema id is required.");

            // first check that the collection exists in the table. if not - 
            // create a default collection and re-add the schemaId entry
            if (!m_schemaIds.Contains(schemaId))
            {
                m_schemaIds.Add(schemaId);
                m_table[schemaId] = new PhenotypeResultCollection();
                m_schemaNames[schemaId] = name;
                OnPhenotypeResultCollectionTableChanged(PhenotypeResultTableChangeType.prtct_CollectionAdded, m_table[schemaId]);
            }

            // then add the supplied results to that collection for this well
            foreach (var result in results)
                m_table[schemaId].Add(result);
        }

        #region IEnumerable<KeyValuePair<Guid, PhenotypeResultCollection>> Members

        /// <summary>
        /// The non-generic GetEnumerator method returns the result of calling the generic GetEnumerator method
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerates the table dictionary, not the schema id list, so order follows the dictionary
        /// rather than the order of m_schemaIds.
        /// </summary>
        public IEnumerator<KeyValuePair<Guid, PhenotypeResultCollection>> GetEnumerator()
        {
            return m_table.GetEnumerator();
        }

        private void OnPhenotypeResultCollectionTableChanged(PhenotypeResultTableChangeType changeType, PhenotypeResultCollection collection)
        {
            if (PhenotypeResultCollectionTableChanged != null)
            {
                PhenotypeResultCollectionTableChanged(changeType, collection);
            }
        }

        #endregion

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            ser.Serialize(2, "objVersion");
            // Version 2 writes the names before the ids and table; Deserialize reads them in that
            // same order.
            ser.Serialize(m_schemaNames, "schemaNames");  // ver 02
            ser.Serialize(m_schemaIds, "schemaIds");
            ser.Serialize(m_table, "table");
        }

        /// <summary>
        /// A version 1 stream has no names, so the names dictionary stays as it was before loading
        /// (empty for a new table) and GetSchemaName returns null for every id.
        /// </summary>
        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("objVersion");

            switch (version)
            {
                case 1:
                    //previous.  Nothing to do yet
                    break;
                case 2:
                    m_schemaNames = ser.Deserialize<Dictionary<Guid, string>>("schemaNames");
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "PhenotypeResultCollectionTable");
            }

            // Ids and table are read after the version switch because every version stores them.
            m_schemaIds = ser.Deserialize<List<Guid>>("schemaIds");
            m_table = ser.Deserialize<Dictionary<Guid, PhenotypeResultCollection>>("table");
        }

        #endregion

        #endregion functions
    }

    // code to help when dealing with PhenotypeResultCollectionTables and the related objetcs
    // that do not have a singleton structure in which the default empty values are populated
    public static class PhenotypeResultHelper
    {
        // if the table is missing or doesn't have the specified schema ID then null
        // will be returned
        public static PhenotypeResultCollection GetResultsIfPresent(this PhenotypeResultCollectionTable phenoTable, Guid schemaId)
        {
            // Checking ContainsSchema first means GetResults is never reached for a missing id, so
            // a missing Guid.Empty returns null here instead of throwing.
            if( phenoTable != null && phenoTable.ContainsSchema(schemaId))
            {
                return phenoTable.GetResults(schemaId);
            }
            return null;
        }
    }
}
