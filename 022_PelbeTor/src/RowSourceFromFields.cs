/*
 * Lays out fields left to right, moving each one, and groups them into rows of a fixed count; a
 * final shorter row holds any leftovers. Fields are moved only as enumeration reaches them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;


namespace PelbeTor
{
    public class RowSourceFromFields : IEnumerable<FieldRow>
    {
        readonly Point m_origin;
        readonly IEnumerable<Field> m_fieldSource;
        readonly int m_fieldsPerRow;
        public RowSourceFromFields(IEnumerable<Field> fields, Point origin, int width)
        {
            m_origin = origin;
            m_fieldSource = fields;
            m_fieldsPerRow = width;
        }
        public IEnumerator<FieldRow> GetEnumerator() {
                var rowOrigin = m_origin;
                var currOrigin = m_origin; 
                var rowFields = new List<Field>(); 
                using (var source = m_fieldSource.GetEnumerator()) {
                    while (source.MoveNext()) {
                        var field = source.Current;
                        field.MoveTo(currOrigin);
                        // Fields are placed edge to edge, e.g. origin (0,0), two per row, 10x5
                        // fields: (0,0), (10,0), then (0,5), (10,5).
                        currOrigin.X += field.FullExtent.Width;
                        rowFields.Add(field);
                        if (rowFields.Count == m_fieldsPerRow)
                        {
                            yield return new FieldRow(rowFields);
                            rowFields.Clear();
                            // The next row starts below by the height of the row's last field.
                            rowOrigin.Y += field.FullExtent.Height;
                            currOrigin = rowOrigin;
                        }
                    }
                    if (rowFields.Count > 0)
                        yield return new FieldRow(rowFields);
                }
            }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
