using System;
using System.Collections.Generic;
using Mango.Tiff;

namespace PelbeTor
{
    public class StripWriter : FieldRowSource
    {
        //--- Member variables
        private Tiff m_output;
        private bool m_isRGB;
        private int m_dirNum;

        //--- Constructors
        public StripWriter(IEnumerable<FieldRow> source, Tiff output, int dirNum = 0) : base(source)
        {
            m_output = output;
            m_dirNum = dirNum;
        }

        //--- Properties
        public override string Description
        {
            get { return String.Format("Tiff format ({0}, image {1})", m_output.FileName, m_dirNum); }
        }

        //--- Methods
        public override IEnumerator<FieldRow> GetEnumerator()
        {
            foreach (var fieldRow in m_source)
            {
                // A single resolution value must describe both axes. Unequal values are rejected
                // before any tag is written.
                if (fieldRow.ResX != fieldRow.ResY)
                    throw new ArgumentException("Resolution values for field row are not equal: " + fieldRow);
                // The resolution is inverted and scaled by 10000 into the output tag. For example,
                // 0.5 becomes 20000. This happens before the row is yielded, so the tags are set
                // before the consumer writes the row.
                m_output.SetField(Mango.Tiff.TiffTag.XRESOLUTION, 10000.0 / fieldRow.ResX);
                m_output.SetField(Mango.Tiff.TiffTag.YRESOLUTION, 10000.0 / fieldRow.ResY);
                yield return fieldRow;
            }
        }
    }
}
