/*
 * Archive header that holds child headers of its own derived type, so lookups return T without
 * casts at the call site. AddSubGroup keeps Shape[0] equal to the child count. SubGroup walks a
 * dotted name path through the children, and OptionalSubGroup turns a failed walk into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{ 
    //-------------------------------------------------------------------------------------------
    // EXTENSIBLE base class implementation of archive header with internal child list
    //-------------------------------------------------------------------------------------------
    internal class ArchiveHeaderWithSubGroups<T> : ArchiveHeader
        where T : ArchiveHeaderWithSubGroups<T>
    {
        protected List<T> m_subGroups = new List<T>();

        public ArchiveHeaderWithSubGroups(String name, ArchiveTypes type, IEnumerable<int> dims) :
            base(name, type, dims)
        {}

        #region Public Methods 
        public IReadOnlyList<T> SubGroups
        { get { return m_subGroups; } }

        public void AddSubGroup(T grp)
        {
            if (grp != null)
            {
                m_subGroups.Add(grp);
                // Shape[0] tracks the child count, so for a rank-1 Class header three children
                // make ElementCount 3 and HasSubGroups true.
                Shape[0] = m_subGroups.Count;
            }
        }

        public T OptionalSubGroup(params String[] groupNames)
        {
            try
            {
                return SubGroup(groupNames);
            }
            catch (ArchiveReadException)
            {
                // Only a failed name lookup maps to null; other exceptions still propagate.
                return default(T);
            }
        }

        public T SubGroup(params String[] groupNames)
        {
            ArchiveHeaderWithSubGroups<T> grpHeader = this;
            // SubGroup("A","B") picks the first child matching A, then that child's first child
            // matching B. No names returns this header itself. A miss reports the path as "A.B".
            foreach (String name in groupNames)
            { 
                grpHeader = grpHeader.m_subGroups.FirstOrDefault(a => (NameHelpers.NamesMatch(a.Name, name)));
                if (grpHeader == null)
                    throw new ArchiveReadException(String.Format("No subgroup '{0}' in '{1}'", groupNames.Aggregate((a, b) =>  a + "." + b), PrettyName));
            }
            return (T)grpHeader;
        }
        #endregion    
    }
}
