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
                // Each field is one strip of the directory (its height is the rows per strip); the
                // last strip holds only the rows left in the image. The resolution tags come with
                // the directory's info.
                lock (m_output)
                {
                    m_output.SetDirectory(m_dirNum);
                    foreach (var field in fieldRow)
                    {
                        int rows = Math.Min(field.FullExtent.Height, m_output.ImageLength - field.FullExtent.Y);
                        m_output.WriteEncodedStrip(m_output.ComputeStrip(field.FullExtent.Y), field.Image, rows * field.Stride);
                    }
                    m_output.CheckpointDirectory();
                }
                yield return fieldRow;
            }
        }
    }
}
