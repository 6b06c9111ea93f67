/*
 * Wraps a region labelled with a classifier class and an object number, and sorts such regions by
 * a given class-name order, optionally renumbering them consecutively. Renumbering changes the
 * objects in place through SetIdNumber, which signals RegionChanged only when the id actually
 * changes. Serialize and Deserialize share a version 1 layout of class info, object number and
 * region, in that order.
 */
namespace Mango.Data
{
    using Cyvirel.ClassifierData;
    using Mango.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    public partial class ClassObjectRegion : RegionWrapper, IMangoSerializable
    {
        private Cyvirel.ClassifierData.ClassInfo m_pseudoClassInfo;

        public ClassObjectRegion(Region r, int objectNumber, Cyvirel.ClassifierData.ClassInfo classInfo)
        {
            this.m_region = r;
            this.m_objectNumber = objectNumber;
            this.m_pseudoClassInfo = classInfo;
        }

        public static IEnumerable<ClassObjectRegion> SortByClassName(IEnumerable<ClassObjectRegion> blobs, IEnumerable<string> classNameSortOrder)
        {
            List<string> classNameSortOrderList = (classNameSortOrder == null) ? null : classNameSortOrder.ToList<string>();
            // Names absent from the order list get index -1 and sort ahead of all listed names;
            // OrderBy is stable, so ties keep their input order. A null list or null input returns
            // the input unchanged.
            return ((blobs == null) || (classNameSortOrderList == null)) ? blobs : blobs.OrderBy<ClassObjectRegion, int>(a => classNameSortOrderList.IndexOf(a.ClassName));
        }

        public static IEnumerable<ClassObjectRegion> SortByClassNameAndRenumber(IEnumerable<ClassObjectRegion> blobs, IEnumerable<string> classNameSortOrder)
        {
            if ((blobs == null) || !blobs.Any<ClassObjectRegion>())
            {
                return new List<ClassObjectRegion>();
            }
            blobs = SortByClassName(blobs, classNameSortOrder);
            // Numbering restarts from the lowest existing id: for ids 4, 2, 9 with classes B, A, B
            // and order A, B, the sorted regions become 2, 3, 4.
            int nextId = blobs.Min<ClassObjectRegion>(a => a.IdNumber);
            foreach (ClassObjectRegion region in blobs)
            {
                region.SetIdNumber(nextId++);
            }
            // The result is the deferred sort, evaluated again on each enumeration; the order
            // stays the same because the sort key is the class name, not the id.
            return blobs;
        }

        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(this.m_pseudoClassInfo, "m_pseudoClassInfo");
            ser.Serialize(this.m_objectNumber, "m_objectNumber");
            ser.Serialize(this.m_region, "m_region");
        }

        public static bool Validate(SnapshotVan van, ClassObjectRegion region)
        {
            return ((((region != null) && (region.Region != null)) && (region.m_objectNumber >= 0)) && (region.ClassInfo != null)) && (van != null);
        }

        public Cyvirel.ClassifierData.ClassInfo ClassInfo
        {
            get
            {
                return this.m_pseudoClassInfo;
            }
        }

        public string ClassName
        {
            get
            {
                // Throws a NullReferenceException when no class info is set; ClassId behaves the
                // same way.
                return this.m_pseudoClassInfo.Name;
            }
        }

        public Guid ClassId
        {
            get
            {
                return this.m_pseudoClassInfo.Id;
            }
        }

        protected void SetIdNumber(int value)
        {
            if (this.m_objectNumber != value)
            {
                this.m_objectNumber = value;
                this.RegionChanged();
            }
        }

        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version == 1)
            {
                this.m_pseudoClassInfo = ser.Deserialize<Cyvirel.ClassifierData.ClassInfo>("m_pseudoClassInfo");
                this.m_objectNumber = ser.Deserialize<int>("m_objectNumber");
                this.m_region = ser.Deserialize<Region>("m_region");
            }
            else
            {
                throw new ArgumentOutOfRangeException("Unsupported version: {0}.", string.Format("Unsupported version: {0}", version));
            }
        }
    }
}
