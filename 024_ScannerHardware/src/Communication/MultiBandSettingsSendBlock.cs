/*
 * Packs up to four MultiBandSettingsItem values into a fixed 13-word block for sending: the count
 * first, then offset words, LED words and exposure words.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Hardware.Communication
{
    public class MultiBandSettingsSendBlock
    {
        MultiBandSettingsItem[] m_items;
        readonly ushort m_count;

        /// <summary>
        /// Items past the fourth are dropped and missing slots get default items. Six items give a
        /// count of 4; one item gives a count of 1 plus three all-zero slots.
        /// </summary>
        public MultiBandSettingsSendBlock(IEnumerable<MultiBandSettingsItem> items)
        {
            m_count = (ushort)Math.Min(4, items.Count());
            m_items = new MultiBandSettingsItem[4];
            for (int i = 0; i < 4; i++)
            {
                m_items[i] = (i < m_count) ? items.ElementAt(i) : new MultiBandSettingsItem();
            }
        }

        /// <summary>
        /// Words 1-2 take the first two words AsWordArray makes from the four offsets. Words 3-4
        /// are taken the same way from the LED bytes; the byte cast keeps only the low eight bits
        /// of each selection. Words 5-12 take the first eight exposure words.
        /// </summary>
        public ushort[] DataBlock
        {
            get
            {
                var ZOffsets = m_items.Select(z => z.ZOffsetCountsX2).ToArray().AsWordArray();
                var LEDFlags = m_items.Select(z=> (byte)z.LEDSelectionBits).ToArray().AsWordArray();
                var exposures = m_items.Select(z => z.ExposureMicroseconds).ToArray().AsWordArray();

                var result = new ushort[1 + 4/2 + 4/2 + 2 * 4];

                result[0] = m_count;
                for (int i = 0; i < 4/2; i++)
                {
                    result[1 + i] = ZOffsets[i];
                    result[1 + 4/2 + i] = LEDFlags[i];
                }
                for(int i = 0; i < 4*2; i++)
                {
                    result[1 + 4/2 + 4/2 + i] = exposures[i];
                }
                return result;
            }
        }
    }
}
