using System;
using System.Collections.Generic;

namespace PelbeTor
{
    /// <summary>
    ///     Decorator that keeps track of the min/max values of all the fields.
    /// </summary>
    public class TileRowMinMax : FieldRowSource, IHaveMinMaxVals
    {
        private double[] m_minVals;
        private double[] m_maxVals;

        private readonly Type m_pixelType;

        // Valid pixel types for findminmax are: byte, ushort, short, and float
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="source">The incoming FieldRows source we decorate</param>
        /// <param name="pixelType">The pixel type (byte, ushort, short or float)</param>
        public TileRowMinMax(IEnumerable<FieldRow> source, Type pixelType)
        : base(source) {
            // Accepts byte, UInt16, Int16 and float; any other type is rejected here, so the
            // dispatch below never silently skips a field.
            if (pixelType != typeof(byte) && pixelType != typeof(float) &&
                pixelType != typeof(UInt16) && pixelType != typeof(Int16)) {
                throw new ArgumentException(
                    String.Format(
                        "Pixeltype to TileRowMinMax() must be byte, short, or float - ({0}) specified",
                        pixelType));
            }

            m_source = source;
            m_pixelType = pixelType;
        }

        public double[] MinVals { get { return m_minVals; } }

        public double[] MaxVals { get { return m_maxVals; } }

        public override IEnumerator<FieldRow> GetEnumerator() {
            // Reset so each enumeration starts a fresh scan; until the first field is examined,
            // MinVals and MaxVals are null.
            m_minVals = m_maxVals = null;

            // Statistics accumulate as rows stream past, so the values are complete only after the
            // enumeration has run to the end.
            foreach (var objRow in m_source) {
                foreach (var field in objRow) {
                    if (m_pixelType == typeof(byte)) {
                        FieldMinMaxHelper.FindMinMaxByte(field, ref m_minVals, ref m_maxVals);
                    }
                    else if (m_pixelType == typeof(UInt16)) {
                        FieldMinMaxHelper.FindMinMaxWord(field, ref m_minVals, ref m_maxVals);
                    }
                    else if (m_pixelType == typeof(Int16)) {
                        FieldMinMaxHelper.FindMinMaxShort(field, ref m_minVals, ref m_maxVals);
                    }
                    else if (m_pixelType == typeof(float)) {
                        FieldMinMaxHelper.FindMinMaxFloat(field, ref m_minVals, ref m_maxVals);
                    }
                }

                // Each row is yielded after its fields have been scanned, so a consumer sees
                // totals that include the current row.
                yield return objRow;
            }
        }
    }
}
