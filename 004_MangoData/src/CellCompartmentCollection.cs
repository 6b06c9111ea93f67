/*
 * Holds a set of cell compartments and offers queries by type, changes to the validity flag for
 * all entries or chosen ones, and renumbering of compartment ids. A compartment's validity and id
 * cannot be changed in place. SetValidity and Renumber therefore build new CellCompartment
 * instances with the same region and type, and swap them in either through ReplaceRegion or by
 * clearing and re-adding. Serialization puts a version 1 marker ahead of the base collection data.
 */
namespace Mango.Data
{
    using Mango.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [MangoSerializationAttribute(SerializeAs="CellCompartmentCollection")]
    public class CellCompartmentCollection : RegionCollection<CellCompartment>, IMangoSerializable
    {
        public bool HasType(CellCompartment.CompartmentType type)
        {
            // Only valid compartments count here, unlike GetObjectsByType and
            // CellObjectTypesInCollection, which include invalid ones.
            return this.Any<CellCompartment>(delegate (CellCompartment a) {
                return a.IsValid && (a.Type == type);
            });
        }

        public CellCompartmentCollection GetObjectsByType(CellCompartment.CompartmentType type)
        {
            CellCompartmentCollection cells = new CellCompartmentCollection();
            foreach (CellCompartment cell in this)
            {
                if (cell.Type == type)
                {
                    cells.AddRegion(cell);
                }
            }
            return cells;
        }

        public List<CellCompartment.CompartmentType> CellObjectTypesInCollection()
        {
            List<CellCompartment.CompartmentType> types = new List<CellCompartment.CompartmentType>();
            // Types come back in enum declaration order, each at most once, and only if at least
            // one compartment of that type is present.
            foreach (Enum value in Enum.GetValues(typeof(CellCompartment.CompartmentType)))
            {
                CellCompartment.CompartmentType type = (CellCompartment.CompartmentType)value;
                if (this.Any<CellCompartment>(a => (a.Type == type)))
                {
                    types.Add(type);
                }
            }
            return types;
        }

        public void SetValidity(bool isValid)
        {
            // Iterates a snapshot because ReplaceRegion changes the collection while the loop
            // runs; entries already at the requested state are left as they are.
            foreach (CellCompartment v in this.ToArray<CellCompartment>())
            {
                if (v.IsValid != isValid)
                {
                    this.ReplaceRegion(v, new CellCompartment(v.Region, v.IdNumber, v.Type, isValid));
                }
            }
        }

        public void SetValidity(CellCompartment cellObj, bool isValid)
        {
            if (cellObj.IsValid != isValid)
            {
                this.ReplaceRegion(cellObj, new CellCompartment(cellObj.Region, cellObj.IdNumber, cellObj.Type, isValid));
            }
        }

        public void SetValidity(int id, bool isValid)
        {
            // Every entry carrying this id is updated, so duplicates of one id all change
            // together.
            foreach (CellCompartment v in this.ToArray<CellCompartment>())
            {
                if (v.IdNumber == id)
                {
                    if (v.IsValid != isValid)
                    {
                        this.ReplaceRegion(v, new CellCompartment(v.Region, v.IdNumber, v.Type, isValid));
                    }
                }
            }
        }

        /// <summary>
        /// Ids below firstFromId stay as they are; the remaining distinct ids, in ascending order,
        /// are packed into consecutive values starting at firstToId, and entries sharing an old id
        /// share the new one. For ids 1, 3, 3, 7 with firstFromId 2 and firstToId 5, 1 maps to 1,
        /// both 3s map to 5, and 7 maps to 6. The returned map covers every old id, including
        /// unchanged ones.
        /// </summary>
        public Dictionary<int, int> Renumber(int firstFromId, int firstToId)
        {
            int i;
            Dictionary<int, int> newIdByOldId = new Dictionary<int, int>();
            if (base.Count < 1)
            {
                return newIdByOldId;
            }
            List<CellCompartment> compartments = this.ToList<CellCompartment>();
            compartments.Sort((a, b) => (a.IdNumber - b.IdNumber));
            int newId = 0;
            int lastOldId = 0;
            bool started = false;
            bool changed = false;
            for (i = 0; i < compartments.Count; i++)
            {
                CellCompartment cellObject = compartments[i];
                if (cellObject.IdNumber < firstFromId)
                {
                    newId = cellObject.IdNumber;
                }
                else if (!started)
                {
                    lastOldId = cellObject.IdNumber;
                    newId = firstToId;
                    started = true;
                }
                else if (cellObject.IdNumber != lastOldId)
                {
                    lastOldId = cellObject.IdNumber;
                    newId++;
                }
                newIdByOldId[cellObject.IdNumber] = newId;
                if (cellObject.IdNumber != newId)
                {
                    compartments[i] = new CellCompartment(cellObject.Region, newId, cellObject.Type, cellObject.IsValid);
                    changed = true;
                }
            }
            // When anything changed, the whole collection is replaced by the sorted list, so its
            // order afterwards follows the ids.
            if (changed)
            {
                base.RemoveAllRegions();
                base.AddRegions(compartments);
            }
            return newIdByOldId;
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            // The version is read before the base data because Serialize writes it first, which
            // keeps both sides aligned.
            base.Deserialize(ser);
            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Unsupported version: {0}.", string.Format("Unsupported version: {0}", version));
            }
        }
    }
}
