/*
 * Holds one band's Z offset, exposure and LED selection as plain mutable fields, which ValueEquals
 * compares one by one and ToString formats as a single line.
 */
using FenteRia;

namespace Scanner.Hardware.Communication
{
    public class MultiBandSettingsItem : IValueEqualityComparable<MultiBandSettingsItem>
    {
        sbyte m_offset;
        public sbyte ZOffsetCountsX2 { get { return m_offset; } set { m_offset = value; } }

        int m_exposure;
        public int ExposureMicroseconds { get { return m_exposure; } set { m_exposure = value; } }

        IlluminationSource m_ledBitField;
        public IlluminationSource LEDSelectionBits { get { return m_ledBitField; } set { m_ledBitField = value; } }

        /// <summary>
        /// Returns true only when all three values match. other is dereferenced without a null
        /// check, so it must not be null.
        /// </summary>
        public bool ValueEquals(MultiBandSettingsItem other)
        {
            return ZOffsetCountsX2 == other.ZOffsetCountsX2
                && ExposureMicroseconds == other.ExposureMicroseconds
                && LEDSelectionBits == other.LEDSelectionBits;
        }

        public override string ToString()
        {
            return string.Format("Offset {0} Expsr {1}, LEDs {2}", ZOffsetCountsX2, ExposureMicroseconds, LEDSelectionBits);
        }
    }
}
