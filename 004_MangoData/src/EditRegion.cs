/*
 * Stops edit regions and their collection from being serialized: every Serialize and Deserialize
 * override here throws InvalidOperationException. Saved data must therefore go through
 * TrainingRegions, and EditRegions are built from those after loading.
 */
using System;
using Mango.Serialization;

namespace Mango.Data {
    public partial class EditRegion : TrainingRegion, IMangoSerializable {
        #region serialization implementation details

        public virtual void Serialize(Serializer ser) {
            throw new InvalidOperationException("EditRegions shouldn't be serialized; serialize TrainingRegions.");
        }

        public virtual void Deserialize(Serializer ser) {
            throw new InvalidOperationException(
                "Edit Regions shouldn't be deserialized; deserialize TrainingRegions and make Edit Regions as needed.");
        }

        #endregion
    }


    /// <summary>
    /// The collection overrides its base class's serializer methods, so writing or reading a
    /// collection of EditRegions also fails instead of using the base behaviour.
    /// </summary>
    public class EditRegionCollection : UserDrawnRegionCollection<EditRegion>, IMangoSerializable {
        #region serialization implementation details

        public override void Serialize(Serializer ser) {
            throw new InvalidOperationException("EditRegions shouldn't be serialized; serialize TrainingRegions.");
        }

        public override void Deserialize(Serializer ser) {
            throw new InvalidOperationException(
                "Edit Regions shouldn't be deserialized; deserialize TrainingRegions and make Edit Regions as needed.");
        }

        #endregion
    }
}
