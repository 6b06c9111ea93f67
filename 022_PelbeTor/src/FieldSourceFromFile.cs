/*
 * Turns a list of file paths into a lazy sequence of fields, one per path, each built at
 * Point.Empty with the same ifd, element type and optional array pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using FenteRia;

namespace PelbeTor
{
    public class FieldSourceFromFile : IEnumerable<Field>
    {

        private List<string> paths;
        private FenteRia.IArrayPool<byte> arrayPool;
        private int ifd;
        private TypeCode typeCode;
        

        public FieldSourceFromFile(List<string> paths, IArrayPool<byte> arrayPool = null)
        {
            this.paths = paths;
            this.arrayPool = arrayPool;
            this.ifd = 0;
            this.typeCode = TypeCode.Byte;
        }

        /// <summary>
        /// Chains to the first constructor, then overrides its defaults of ifd 0 and TypeCode.Byte.
        /// </summary>
        public FieldSourceFromFile(List<string> paths, int ifd, System.TypeCode typeCode, IArrayPool<byte> arrayPool = null) : this(paths, arrayPool)
        {
            this.ifd = ifd;
            this.typeCode = typeCode;

        }


        public IEnumerator<Field> GetEnumerator()
        {
            foreach (var path in paths)
            {
                // A Field is constructed only when the enumeration reaches its path, so
                // enumerating twice builds new fields.
                yield return new Field(path, Point.Empty, ifd, typeCode, arrayPool);
            }
        }


        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
