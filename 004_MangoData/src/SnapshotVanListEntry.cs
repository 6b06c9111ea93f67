/*
 * Wraps a SnapshotVan as a list entry that carries two flags, InTraining and InProcessing, and
 * raises SnapshotVanListEntryChangedEvent whenever either flag actually changes value. Assigning
 * Data moves the entry's subscription from the old van's FieldVanChangedEvent to the new van's.
 * Training-region changes reported by the van then drive the InTraining flag. Handlers are added
 * and removed with a lock-free compare-exchange loop. Serialization writes a version tag of 1,
 * then the van and both flags, and Deserialize accepts only that version.
 */
using System;
using Norvevik.Data;
using System.Threading;

using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// FieldVanListEntry for SnapshotVans.
    /// </summary>
    public class SnapshotVanListEntry : FieldVanListEntry, IMangoSerializable
    {
        private bool InTrainingField_;
        private bool InProcessingField_ = true;
        private SnapshotVanListEntryChangedHandler Changed_;

        #region Properties
        /// <summary>
        /// Underlying FieldVan.
        /// </summary>
        public override FieldVan Data
        {
            get { return base.Data; }
            protected set
            {
                // Detach from the previous van first, so that a replaced van can no longer change
                // this entry's InTraining flag.
                if (Data != null) Data.FieldVanChangedEvent -= SnapData_FieldVanChanged;
                base.Data = value;
                if (Data != null) Data.FieldVanChangedEvent += SnapData_FieldVanChanged;
            }
        }
        /// <summary>
        /// Underlying SnapshotVan.
        /// </summary>
        public SnapshotVan SnapshotData => Data as SnapshotVan;
        /// <summary>
        /// True if SnapshotVan is currently in training.
        /// </summary>
        public bool InTraining { get { return InTrainingField_; } set { if (InTrainingField_ != value) { InTrainingField_ = value; FireChanged(); } } }
        /// <summary>
        /// True indicates that this Field Van is currently being analyed.
        /// Defaults to true.
        /// </summary>
        public bool InProcessing { get { return InProcessingField_; } set { if (InProcessingField_ != value) { InProcessingField_ = value; FireChanged(); } } }
        #endregion
        #region Events
        /// <summary>
        /// This event fires when something about this SnapshotVanListEntry has changed.
        /// </summary>
        public event SnapshotVanListEntryChangedHandler SnapshotVanListEntryChangedEvent
        {
            add
            {
                SnapshotVanListEntryChangedHandler original;
                // Reads the current delegate, builds the combined one, and swaps it in only if no
                // other thread replaced the field in between. Otherwise it retries, so concurrent
                // subscribers are not lost.
                do { original = Changed_; }
                while (Interlocked.CompareExchange(ref Changed_, original + value, original) != original);
            }
            remove
            {
                SnapshotVanListEntryChangedHandler original;
                do { original = Changed_; }
                while (Interlocked.CompareExchange(ref Changed_, original - value, original) != original);
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Leaves Data null and subscribes to no van until Data is assigned.
        /// </summary>
        private SnapshotVanListEntry() { }
        /// <summary/>
        public SnapshotVanListEntry(SnapshotVan van)
        {
            Data = van;
        }

        #endregion
        /// <summary/>
        public override string ToString()
        {
            return Data.ToString();
        }

        private void FireChanged()
        {
            // Passes this entry to every handler. Nothing happens when no handler is attached.
            if (Changed_ != null) Changed_(this);
        }

        private void SnapData_FieldVanChanged(object sender, FieldVanChangeType type)
        {
            // An added or modified training region marks the van as in training. Otherwise the
            // flag is cleared only once the van has no training regions left, for example after
            // the last one is removed. Any other change leaves the flag as it is.
            if(type.TrainingRegionAdded() || type.TrainingRegionModified())
            {
                InTraining = true;
            }
            else if(SnapshotData.TrainingRegions.Count == 0)
            {
                InTraining = false;
            }
        }
        #region Serialization
        public delegate void SnapshotVanListEntryChangedHandler(SnapshotVanListEntry entry);
        /// <summary>
        /// Deserialize reads these keys back in the same order, starting with the version tag.
        /// </summary>
        virtual public void Serialize(Mango.Serialization.Serializer ser)
        {
            ser.Serialize(1, "SnapshotVanListEntry_Version");
            ser.Serialize(Data, "SnapshotVan");
            ser.Serialize(InProcessingField_, "InProcessingField");
            ser.Serialize(InTrainingField_, "InTrainingField");
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        virtual public void Deserialize(Mango.Serialization.Serializer ser)
        {
            int SnapshotVanListEntry_Version = ser.Deserialize<int>("SnapshotVanListEntry_Version");
            if (SnapshotVanListEntry_Version == 1)
            {
                // Goes through the Data setter so the entry subscribes to the restored van. The
                // flags are written to their fields directly, so no Changed event fires during
                // loading.
                Data = ser.Deserialize<SnapshotVan>("SnapshotVan");
                InProcessingField_ = ser.Deserialize<bool>("InProcessingField");
                InTrainingField_ = ser.Deserialize<bool>("InTrainingField");
            }
            else throw new ArgumentOutOfRangeException("SnapshotVanListEntry_Version",
                                                           String.Format("{0}", SnapshotVanListEntry_Version));
        }
        #endregion
    }

}
