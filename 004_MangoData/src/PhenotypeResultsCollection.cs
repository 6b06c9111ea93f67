using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Comparer for ordering <see cref="PhenotypeResult"/> by the <see cref="PhenotypeResult.CellId"/>.
    /// </summary>
    public class PhenotypeResultCellSorter : IComparer<PhenotypeResult>
    {
        /// <summary>
        /// Compares two <see cref="PhenotypeResult"/> objects based on their <see cref="PhenotypeResult.CellId"/>.
        /// </summary>
        /// <param name="a">First <see cref="PhenotypeResult"/> to compare with.</param>
        /// <param name="b">Second <see cref="PhenotypeResult"/> to compare with.</param>
        /// <returns>Number indicating result of the comparison.</returns>
        public int Compare(PhenotypeResult a, PhenotypeResult b)
        {
            return (a.CellId).CompareTo(b.CellId);
        }
    }

    /// <summary>
    /// Results for all <see cref="Phenotype"/>s for a particular sample.
    /// </summary>
    public class PhenotypeResultCollection : IMangoSerializable, IEnumerable<PhenotypeResult>
    {
        /********************************************************************************/
        #region Instance Fields

        List<PhenotypeResult> m_phenotypeResults = new List<PhenotypeResult>();

        #endregion
        /********************************************************************************/
        #region Constructors

        /// <summary>
        /// Creates a <see cref="PhenotypeResultCollection"/> instance.
        /// </summary>
        public PhenotypeResultCollection()
        {
        }

      /// <summary>
      /// Constructor that allows you to pass in a list of results
      /// </summary>
      /// <param name="results">Results held by the collection.</param>
      public PhenotypeResultCollection(List<PhenotypeResult> results)
      {
        // The list passed in is kept as it is, without a copy, so later changes made by the caller
        // show up in this collection without raising events.
        m_phenotypeResults = results;
      }

        #endregion
        /********************************************************************************/
        #region Events

        /// <summary>
        /// Event for the collection items being changed
        /// </summary>
        public event Action<PhenotypeResultChangeType, PhenotypeResult> PhenotypeResultCollectionChanged;

        /// <summary>
        /// Raises the <see cref="PhenotypeResultCollectionChanged"/> event.
        /// </summary>
        /// <param name="termTypeChanged">Type of change.</param>
        /// <param name="phenotypeChanged">Changed result, or null when several results changed.</param>
        private void RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType termTypeChanged, PhenotypeResult phenotypeChanged)
        {
            // Handlers run in step with the change, and each one runs only after the list has
            // already been changed.
            if(PhenotypeResultCollectionChanged != null)
            {
                PhenotypeResultCollectionChanged(termTypeChanged, phenotypeChanged);
            }
        }

        #endregion
        /********************************************************************************/
        #region Public Methods

        /// <summary>
        /// Types of changes that can occur in collection.
        /// </summary>
        public enum PhenotypeResultChangeType
        {
            prct_PhenotypeAdded,
            prct_PhenotypeChanged,
            prct_PhenotypeRemoved,
            prct_PhenotypesCleared,
            prct_PhenotypesRemoved,
            prct_PhenotypesChanged,
        }

        /// <summary>
        /// Adds or replaces the <see cref="PhenotypeResult"/> to the collection.
        /// </summary>
        /// <param name="selectedPhenotype">The <see cref="PhenotypeResult"/> to either add or replace.</param>
        public void Update(PhenotypeResult selectedPhenotype)
        {
            // An existing entry is found by CellId and SampleName, the same match that Add and
            // Replace use.
            bool alreadyExists = this.Any(a => a.CellId == selectedPhenotype.CellId && a.SampleName.Equals(selectedPhenotype.SampleName));
            if (alreadyExists)
                this.Replace(selectedPhenotype);
            else
                this.Add(selectedPhenotype);
        }

        /// <summary>
        /// Updates the existing <see cref="PhenotypeResult"/> for the specified <see cref="Phenotype"/>.
        /// </summary>
        /// <param name="phenotype"><see cref="Phenotype"/> to find results for.</param>
        public void Update(Phenotype phenotype)
        {
            // Results are matched by phenotype Id instead of by reference, so copies loaded from a
            // file are updated too. A result with a null phenotype throws here.
            foreach (var psr in from r in m_phenotypeResults where r.Phenotype.Id == phenotype.Id select r)
                psr.Update(phenotype);

            // This event is raised even when no result matched.
            this.RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypesChanged, null);
        }
        /// <summary>
        /// Adds the <see cref="PhenotypeResult"/> to the collection.
        /// </summary>
        /// <param name="phenotype">The <see cref="PhenotypeResult"/> to add.</param>
        public void Add(PhenotypeResult phenotype)
        {
            // A result whose cell id and sample name both match one already present is ignored and
            // raises no event, so each cell appears at most once per sample.
            if(!this.m_phenotypeResults.Where(a => a.CellId == phenotype.CellId && a.SampleName.Equals(phenotype.SampleName)).Any())
            {
                this.m_phenotypeResults.Add(phenotype);
                RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypeAdded, phenotype);
            }
        }

        /// <summary>
        /// Replaces the <see cref="PhenotypeResult"/> in the collection.
        /// </summary>
        /// <param name="phenotype">The new <see cref="PhenotypeResult"/>.</param>
        public void Replace(PhenotypeResult phenotype)
        {
            // SingleOrDefault throws if more than one result matches. Add keeps that from
            // happening unless the list was filled another way.
            var p = m_phenotypeResults.SingleOrDefault(a => a.CellId == phenotype.CellId && a.SampleName.Equals(phenotype.SampleName));
            if(p != null)
            {
                this.m_phenotypeResults.Remove(p);
                // The replacement goes to the end of the list, so the order of the list is not
                // kept.
                this.m_phenotypeResults.Add(phenotype);
                RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypeChanged, phenotype);
            }
        }

        /// <summary>
        /// Removes the <see cref="PhenotypeResult"/> from the collection.
        /// </summary>
        /// <param name="phenotype">The <see cref="PhenotypeResult"/> to remove.</param>
        public void Remove(PhenotypeResult phenotype)
        {
            // Contains uses the default equality of the result, which here compares references, so
            // an equal-valued copy is not removed.
            if (m_phenotypeResults.Contains(phenotype))
            {
                this.m_phenotypeResults.Remove(phenotype);
                RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypeRemoved, phenotype);
            }
        }

        /// <summary>
        /// Removes all specified <see cref="PhenotypeResult"/>s from the collection.
        /// </summary>
        /// <param name="toRemove">The <see cref="PhenotypeResult"/>s to remove.</param>
        public void RemoveAll(List<PhenotypeResult> toRemove)
        {
            // Entries not found are ignored, and if the list has duplicate references, only the
            // first one is removed each time.
            foreach (PhenotypeResult phenotype in toRemove)
            {
                if (this.m_phenotypeResults.Contains(phenotype))
                    this.m_phenotypeResults.Remove(phenotype);
            }

            // A single event with a null item is raised, even if nothing was removed.
            this.RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypesRemoved, null);
        }


        /// <summary>
        /// Removes all <see cref="PhenotypeResult"/>s from the collection.
        /// </summary>
        public void Clear()
        {
            m_phenotypeResults.Clear();
            RaisePhenotypeResultCollectionChanged(PhenotypeResultChangeType.prct_PhenotypesCleared, null);
        }

        /// <summary>
        /// Gets the <see cref="PhenotypeResult"/> matching the supplied cell ID
        /// </summary>
        /// <param name="cellId">Cell ID to look for.</param>
        /// <returns>The first matching result, or null if there is none.</returns>
        public PhenotypeResult GetMatchingResults(int cellId)
        {
            // Only the cell id is checked, so with several samples this returns whichever result
            // comes first in the list.
            return m_phenotypeResults.FirstOrDefault(a => a.CellId == cellId);
        }

        /// <summary>
        /// Implements the <see cref="IEnumerable"/> required method.
        /// </summary>
        /// <returns>An enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for the phenotypes in the collection.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<PhenotypeResult> GetEnumerator()
        {
            // Changing the collection while enumerating it makes the enumerator throw on its next
            // step.
            return this.m_phenotypeResults.GetEnumerator();
        }

        #endregion
        /********************************************************************************/
        #region IMangoSerializable interface
        /// <summary>
        /// Serializes the <see cref="PhenotypeResultCollection"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(this.m_phenotypeResults, "Results");

        }

        /// <summary>
        /// Deserializes the <see cref="PhenotypeResultCollection"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Deserialize(Serializer ser)
        {
            int vers = ser.Deserialize<int>("Version");
            if (vers == 1)
            {
                // The loaded list replaces the old one, so no change event is raised.
                this.m_phenotypeResults = ser.Deserialize<List<PhenotypeResult>>("Results");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, vers, GetType().Name);
            }
        }

        #endregion
        /********************************************************************************/
    }
}
