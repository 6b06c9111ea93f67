using Mango.Serialization;
using System;
using System.Linq;

namespace Mango.Data
{
    /// <summary>
    /// Storage location for objectives.
    /// </summary>
    /// <remarks>
    /// This class just stores some settings related to objective storage and handles (de)serialization.
    /// The main entry point for configuration file data is <see cref="ConfigFileStore"/>; see
    /// <see cref="ConfigFileStore.ObjectiveData"/> for accessing this store.
    /// </remarks>
    [MangoSerialization(SerializeAs = "ObjectiveStore")]
    public class ObjectiveStore : TurretObjectStore<Objective>
    {
        public ObjectiveStore() { }

        /// <summary>A store saved to and loaded from storePath.</summary>
        public ObjectiveStore(string storePath) { StorePath = storePath; }

        /// <summary>
        /// Path to storage directory.
        /// </summary>
        protected override string StorePath
        {
            get
            {
                // An empty path counts as unset, so reading the path before a non-empty value is
                // assigned always throws.
                if (!string.IsNullOrEmpty(m_storePath))
                    return m_storePath;

                throw new MissingMemberException("The store has not been initialized."); 
            }

            set
            {
                m_storePath = value;
            }
        }

        /// <summary>
        /// (De)Serialize this object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public override void Serialize(Serializer ser)
        {
            // The version is written first because Deserialize reads it before anything else to
            // pick the layout.
            ser.Serialize(2, "Version");
            base.Serialize(ser);
        }

        /// <summary>
        /// (De)Serialize this object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public override void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>("Version");

            switch (ver)
            {
                case 1:
                    {
                        // Version 1 stored a single array in which null entries mark empty turret
                        // positions.
                        var objectives = ser.Deserialize<Objective[]>("Data");
                        // The list of all objectives drops the nulls, while the turret array below
                        // keeps them so that each slot index still lines up with its position.
                        AllItems = objectives.Where(a => a != null).ToList();
                        ItemsInTurret = objectives.ToArray();
                    }
                    break;
                case 2:
                    base.Deserialize(ser);
                    break;
                // Any version newer than 2 is rejected instead of being read with a layout that
                // may not match it.
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unsupported serialization version: {0}.", ver)); 
            }
        }
    }
}
