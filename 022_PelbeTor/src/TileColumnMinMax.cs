using System;
using System.Collections.Generic;

namespace PelbeTor
{
    /// <summary>
    ///     Decorator that keeps track of the min/max values of all the fields.
    /// </summary>
    public class TileColumnMinMax : FieldColumnSource, IHaveMinMaxVals
    {
        private double[] m_minVals;
        private double[] m_maxVals;

        private readonly Type m_pixelType;
        // Valid pixel types for findminmax are: byte, ushort, and float

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="source">The incoming FieldColumns source we decorate</param>
        /// <param name="pixelType">The pixel type (byte, ushort or float)</param>
        public TileColumnMinMax(IEnumerable<FieldColumn> source, Type pixelType)
        : base(source) {
            // Only byte, UInt16 and float are accepted; Int16 is rejected here even though the row
            // version allows it.
            if (pixelType != typeof(byte) && pixelType != typeof(float) &&
                pixelType != typeof(UInt16)) {
                throw new ArgumentException(
                    String.Format(
                        "Pixeltype to TileColumnMinMax() must be byte, short, or float - ({0}) specified",
                        pixelType));
            }

            m_source = source;
            m_pixelType = pixelType;
        }

        public double[] MinVals { get { return m_minVals; } }

        public double[] MaxVals { get { return m_maxVals; } }

        public override IEnumerator<FieldColumn> GetEnumerator() {
            // Reset so each enumeration starts a fresh scan; until the first field is examined,
            // MinVals and MaxVals are null.
            m_minVals = m_maxVals = null;

            // Statistics accumulate as columns stream past, so the values are complete only after
            // the enumeration has run to the end.
            foreach (var objRow in m_source) {
                foreach (var field in objRow) {
                    if (m_pixelType == typeof(byte)) {
                        FieldMinMaxHelper.FindMinMaxByte(field, ref m_minVals, ref m_maxVals);
                    }
                    else if (m_pixelType == typeof(UInt16)) {
                        FieldMinMaxHelper.FindMinMaxWord(field, ref m_minVals, ref m_maxVals);
                    }
                    else if (m_pixelType == typeof(float)) {
                        FieldMinMaxHelper.FindMinMaxFloat(field, ref m_minVals, ref m_maxVals);
                    }
                }
                // Each column is yielded after its fields have been scanned, so a consumer sees
                // totals that include the current column.
                yield return objRow;
            }
        }
    }
}
