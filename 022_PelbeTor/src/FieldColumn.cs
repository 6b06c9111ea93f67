using Cyvirel.ImageMath;
using FenteRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace PelbeTor
{
    /// <summary>
    /// Stacks equal-sized fields top to bottom into one column; disposing the column disposes every
    /// field it holds.
    /// </summary>
    public class FieldColumn: IEnumerable<Field>, IDisposable
    {
        //There are two constructors. The first one takes a list of column TIFF filepaths and an origin point.
        //It reads one TIFF after another off disk into a single FieldColumn.
        //
        //The second constructor takes a list of previusly loaded Fields and assembles them into a FieldColumn.
        //Use, for instance, at the end of a pipeline to allow the user to seek.



        List<Field> m_fields;
        Rectangle m_fullExtent, m_validExtent;

        public FieldColumn(List<string> paths, Point origin, FenteRia.IArrayPool<byte> arrayPool = null)
        {
            // Size starts empty and is set only after every field is loaded and its height is
            // known.
            m_fullExtent = new Rectangle(origin, Size.Empty);

            //Load the first field.
            //This sets spp, bps, and full extent so we can check all fields.
            m_fields = new List<Field>(paths.Count);
            // The first path sets the field size that every later field must match; an empty path
            // list throws here.
            Field field = new Field(paths[0], origin, 0, TypeCode.Empty, arrayPool);
            m_fields.Add(field);

            //Load the rest of the fields.
            Size fieldSize = field.FullExtent.Size;
            for (int rr = 1; rr < paths.Count; ++rr)
            {
                // Each field is placed directly below the previous one, e.g. 512px-high fields
                // starting at Y=100 land at 100, 612, 1124.
                origin.Y += fieldSize.Height;
                field = new Field(paths[rr], origin, 0, TypeCode.Empty, arrayPool);
                if (field.FullExtent.Size != fieldSize)
                    throw new Exception(string.Format("New field is {0}px, but the column's fields are {1}px.", fieldSize, field.FullExtent.Size));
                m_fields.Add(field);
            }

            // Full extent is one field wide and the sum of the heights, e.g. three 512x512 fields
            // give 512x1536.
            m_fullExtent.Size = new Size(fieldSize.Width, fieldSize.Height * m_fields.Count);
            // Loaded fields start with the valid extent equal to the full extent.
            m_validExtent = m_fullExtent;
        }

        public FieldColumn(List<Field> fields)
        {
            //Exceptions reduce the flexibility of a class, but they improve code maintainability by catching layout mistakes.

            if (fields.GroupBy(a => a.FullExtent.Left).Count() > 1)
                throw new ArgumentException("Fields must share a left edge.");
            // Only the valid width must match; heights and valid lefts may differ between fields.
            if (fields.GroupBy(a => a.ValidExtent.Width).Count() > 1)
                throw new ArgumentException("Fields must share a valid width.");

            // Copies the list so later changes to the caller's list do not alter the column.
            m_fields = new List<Field>(fields);
            // Both extents are bounding boxes, so any gaps between fields fall inside them.
            m_fullExtent = DrawingUtil.BoundsRect(m_fields.Select(a => a.FullExtent));
            m_validExtent = DrawingUtil.BoundsRect(m_fields.Select(a => a.ValidExtent));
        }

        public Rectangle FullExtent { get { return m_fullExtent; } }
        public Rectangle ValidExtent { get { return m_validExtent; } }
        /// <summary>
        /// Spp, Bps and TypeCode come from the first field only and throw if the column is empty or
        /// disposed.
        /// </summary>
        public int Spp { get { return m_fields[0].Spp; } }
        public int Bps { get { return m_fields[0].Bps; } }
        public TypeCode TypeCode { get { return m_fields[0].TypeCode; } }

        internal IArrayPool<byte> ArrayPool()
        {
            // An empty or disposed column falls back to a dummy pool instead of throwing.
            if (m_fields == null || m_fields.Count <= 0)
                return new DummyArrayPool<byte>();
            else
                return m_fields[0].ArrayPool;
        }

        public override string ToString()
        {
            return "ValidExtent = " + ValidExtent.ToString();
        }

        public Rectangle ExtractTo(byte[] dest, Rectangle window)
        {
            // Each field writes its own part of the window into dest; the result bounds the parts
            // written.
            return DrawingUtil.BoundsRect(m_fields.Select(a => a.ExtractTo(dest, window)));
        }

        public bool IntersectsWith(Rectangle rect)
        {
            return m_fields.Any(a => a.IntersectsWith(rect));
        }

        public IEnumerator<Field> GetEnumerator() { return m_fields.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose()
        {
            foreach (var field in m_fields)
                field.Dispose();
            m_fields = null;
        }
    }
}
