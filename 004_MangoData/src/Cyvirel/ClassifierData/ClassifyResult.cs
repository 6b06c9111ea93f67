using System;
using System.Collections.Generic;
using Mango.Serialization;
using System.Linq;

namespace Cyvirel.ClassifierData
{
    public class ClassifyResult
    {
        public byte[,] m_classMap;
        
        private ClassInfoList m_ClassInfoList;

        /// <summary>
        /// Construct a ClassifyResult with a specified classify result and class info.
        /// </summary>
        /// <param name="classMap">The classify result.</param>
        /// <param name="classes">All registered classes.</param>
        public ClassifyResult(byte[,] classMap, ClassInfoList classes)
        {
            this.m_classMap = classMap;
            // The list is copied deeply, so later edits to the caller's classes do not change this
            // result.
            SetClassInfoList(new ClassInfoList(classes));   
        }

        /// <summary>
        /// Gets the class info list.
        /// </summary>
        /// <value>The class info list.</value>
        public ClassInfoList ClassInfoList
        {
            get
            {
                return this.m_ClassInfoList;
            }
        }

        /// <summary>
        /// Sets the class info list.
        /// </summary>
        /// <param name="classInfoList">The new ClassInfoList to use.</param>
        private void SetClassInfoList(ClassInfoList classInfoList)
        {
            this.m_ClassInfoList = classInfoList;
        }

        /// <summary>
        /// Gets a list of class names in the classification.
        /// </summary>
        /// <returns></returns>
        public List<string> GetClassNames()
        {
            // Only a null list gives the empty result; the constructor here always sets a list.
            if (this.ClassInfoList == null)
                return new List<string>(); // Return empty list

            // The erase class is left out, so the positions in this list can differ from
            // GetClassIndex.
            var result = ClassInfoList.Where(a => !a.IsEraseClass).Select(a => a.Name).ToList();
            
            return result;
        }

        /// <summary>
        /// Gets the class index of a specified class.
        /// </summary>
        /// <param name="className">The class to get the index of.</param>
        /// <returns>Index of the specified class.</returns>
        public int GetClassIndex(string className)
        {     
            // The index counts every class, the erase class included, and returns the first exact,
            // case-sensitive name match.
            for (int i = 0; i < ClassInfoList.Count; ++i)
            {
                if (ClassInfoList[i].Name.Equals(className))
                    return i;
            }
            // An unknown name throws rather than returning -1.
            throw new ArgumentOutOfRangeException(string.Format(d.ju(-1230558355), className));
        }

        /// <summary>
        /// Gets the class info for a specified class.
        /// </summary>
        /// <param name="index">The class.</param>
        /// <returns>Class info for the specified class.</returns>
        public ClassInfo GetClassInfoFor(int index)
        {
            // An index out of range throws from the underlying list.
            return this.ClassInfoList[index];
        }

    }
}
