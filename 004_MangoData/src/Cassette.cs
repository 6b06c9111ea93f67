/*
 * Holds materials in numbered slots, where a null slot is empty. The indexer, Clear and Populate
 * change the slots, and each raises CassetteContentsChangedEvent when it makes a change.
 * SlotsContainingMaterial and Contents return new lists built from the current slots, so later
 * changes do not show in lists already returned.
 */
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
    public class Cassette<TMaterial> where TMaterial : class
    {
        public Cassette(int capacity)
        {
            // Starts with capacity null slots. A negative capacity throws OverflowException when
            // the array is created.
            _materialCassette = new TMaterial[capacity];
        }

        /// <summary>
        /// Fire when the Cassette contents have been changed
        /// </summary>
        public event Action<Cassette<TMaterial>> CassetteContentsChangedEvent;


        public TMaterial this[int index]
        {
            get { return _materialCassette[index]; }
            set
            {
                // Storing into an index out of range throws before any event. Assigning the same
                // value again still fires the event.
                _materialCassette[index] = value;

                fireChange();
            }
        }

        public IEnumerable<int> SlotsContainingMaterial
        {
            get
            {
                // A new list is built on every call. For slots [a, null, b] it yields 0 and 2.
                var slots = new List<int>();

                if (_materialCassette != null)
                {
                    for (var i = 0; i < _materialCassette.Length; ++i)
                        if (_materialCassette[i] != null)
                            slots.Add(i);
                }

                return slots;
            }
        }

        /// <summary>
        /// Access all the materials in this cassette
        /// </summary>
        public IEnumerable<TMaterial> Contents
        {
            get
            {
                var materialsList = new List<TMaterial>();

                if (_materialCassette != null)
                {
                    // Null slots are skipped, so positions are lost. For slots [a, null, b] this
                    // gives a and b.
                    materialsList.AddRange(_materialCassette.Where(material => material != null));
                }

                return materialsList;
            }
        }


        /// <summary>
        /// Set all material slots to null
        /// </summary>
        public void Clear()
        {
            // An already empty cassette returns early, so no event fires.
            if (_materialCassette.All(mtl => mtl == null))
                return;

            for (var i = 0; i < _materialCassette.Length; ++i)
                _materialCassette[i] = null; // Won't trigger change events

            fireChange();
        }


        /// <summary>
        /// Replace the contents of this cassette with all the samples from the specified collection
        /// </summary>
        public void Populate(IEnumerable<TMaterial> samples)
        {
            // Elements are compared with default equality, so the same items in the same order
            // cause no change. A null samples throws ArgumentNullException.
            if (_materialCassette.SequenceEqual(samples))
                return;

            // The slot count becomes the number of samples. Three samples put into a five-slot
            // cassette leave three slots.
            _materialCassette = samples.ToArray();
            fireChange();
        }

        private void fireChange()
        {
            // Handlers run synchronously on the calling thread, and they receive this cassette.
            if (CassetteContentsChangedEvent != null)
                CassetteContentsChangedEvent(this);
        }

        private TMaterial[] _materialCassette;
    }
}
