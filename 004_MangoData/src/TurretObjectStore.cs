using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// AllItems holds every known item. ItemsInTurret holds a slot for each turret position, with
    /// null meaning an empty slot. Every change is saved to StorePath at once.
    /// </summary>
    public class TurretObjectStore<T> : IMangoSerializable where T : ITurretObject
    {
        #region Events

        // This event occurs when an item is added to the store, removed from the
        // store, or when the turret is mounted with a different set of objects.
        public event Action StoreChangedEvent;

        // -Delegates-
        public delegate void TurretChanged(T[] mountedbyposition);

        // -Events-
        public event TurretChanged TurretChangedEvent;

        #endregion

        #region Constructors

        public TurretObjectStore()
        {
            Initialize();
        }

        #endregion

        #region Private Variables

        protected string m_storePath;
        private int[] m_validTurretSizes;

        protected T[] ItemsInTurret { get; set; }

        protected virtual string StorePath { get; set; }
        public bool DisableSaveForTesting { get; set; }

        public int[] ValidTurretSizes
        {
            get
            {
                if (m_validTurretSizes == null)
                    throw new ApplicationException("validTurretSizes not set");
                return this.m_validTurretSizes;
            }
            protected set { m_validTurretSizes = value; }
        }

        public List<T> AllItems { get; protected set; }

        #endregion

        #region Component Accessors

        public List<T> Mounted
        {
            get
            {
                return ItemsInTurret.Where(item => item != null).ToList();
            }
        }

        public List<T> Unmounted
        {
            get
            {
                return AllItems.Except(Mounted).ToList();
            }
        }

        public T[] MountedByPosition
        {
            get { return ItemsInTurret; }
            set
            {
                // m_validTurretSizes is read directly, bypassing the property that throws a
                // descriptive error when it is unset.
                if (!m_validTurretSizes.Contains(value.Length))
                {
                    throw new ApplicationException("Invalid turret size");
                }
                foreach (var item in value)
                {
                    // Only items already in AllItems may be mounted. Null marks an empty position.
                    if (item != null && !AllItems.Contains(item))
                    {
                        throw new ApplicationException("Cannot mount uninitialized object");
                    }
                }
                // The new array is checked and stored before Save runs, so subscribers to
                // TurretChangedEvent see the state that was saved.
                ItemsInTurret = value;
                Save();
                TurretChange();
            }
        }

        public int TurretSize
        {
            get
            {
                return ItemsInTurret.Length;
            }
        }

        /// <summary>
        /// The turret position of a slot, counting from 0; a slot the turret lacks throws.
        /// </summary>
        public int SlotIndex(int slot)
        {
            if (slot < 0 || slot >= TurretSize)
                throw new ArgumentOutOfRangeException(nameof(slot), slot, "The turret has " + TurretSize + " positions.");
            return slot;
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            var emptyList = new List<T>();
            AllItems = emptyList;
            ItemsInTurret = new T[] { };
        }
        
        private void TurretChange()
        {
            if (TurretChangedEvent != null)
            {
                TurretChangedEvent(MountedByPosition);
            }
        }

        #endregion

        #region Store Operations

        public void AddItem(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            } if (AllItems.Any(x => x != null && x.IDString == item.IDString))
            {
                throw new System.ArgumentException("Choose a different ID string");
            }
            AllItems.Add(item);
            Save();
            OnStoreChanged();
        }
        #endregion

        #region Turret Operations

        public void RemoveItem(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!AllItems.Contains(item))
            {
                throw new ArgumentException("Item not found");
            }
            // A mounted item cannot be removed, which keeps every non-null turret slot pointing at
            // an item in AllItems.
            if (Mounted.Contains(item))
            {
                throw new ArgumentException("Cannot remove a mounted item");
            }
            AllItems.Remove(item);
            Save();
            OnStoreChanged();
        }
        #endregion

        #region IO

        internal void Clear()
        {
            AllItems.Clear();
            // The mounted positions are nulled in place rather than replaced, so the turret size
            // is kept.
            ArrayUtil.AssignAll(MountedByPosition, null);
            Save();
            TurretChange();
        }

        private void OnStoreChanged()
        {
            if (StoreChangedEvent != null)
            {
                StoreChangedEvent();
            }
        }

        public void Load()
        {
            try
            {
                Serializer.DeserializeFromFile(StorePath, this);
            }
            catch (IOException) // file is cleared or doesn't exist
            {
                Initialize();
                return;
            }
            catch (Exception) // file is corrupted
            {
                throw;
            }
        }

        public void Save()
        {
            // When saving is disabled, changes live only in memory until the next Save call.
            if (DisableSaveForTesting) return;
            Serializer.SerializeToFile(StorePath, this);
        }
        #endregion

        #region IMangoSerializable
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(ItemsInTurret, "ItemsInTurret");
            ser.Serialize(AllItems, "AllItems");
        }

        public virtual void Deserialize(Serializer ser)
        {
            var serVersion = ser.Deserialize<int>("Version");
            if (serVersion != 1)
            {
                throw new ArgumentOutOfRangeException(String.Format("Invalid serialization version: {0}", serVersion));
            }
            else
            {
                // The turret is restored before AllItems, matching the order in which Serialize
                // writes them.
                ItemsInTurret = ser.Deserialize<T[]>("ItemsInTurret");
                AllItems = ser.Deserialize<List<T>>("AllItems");
            }
        }
        #endregion
    }
}
