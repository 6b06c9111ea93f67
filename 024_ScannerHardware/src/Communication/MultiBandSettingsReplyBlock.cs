/*
 * Splits a reply of 16-bit words into a band count, four Z offsets, four LED flag sets and eight
 * exposure words. On request it turns them into one MultiBandSettingsItem per reported band.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Hardware.Communication
{
    public class MultiBandSettingsReplyBlock
    {
        int m_bandCount;
        public int BandCount { get { return m_bandCount; } }
        void SetBandCount(int a) { m_bandCount = a; }

        short[] m_zOffset;
        public short[] ZOffset { get { return m_zOffset; } }
        void SetZOffsets(short[] a) { m_zOffset = a; }

        IlluminationSource[] m_flags;
        public IlluminationSource[] LEDFlagBits { get { return m_flags; } }
        void SetFlags(IlluminationSource[] a) { m_flags = a; }

        int[] m_exposures;
        public int[] ExposureTicks { get { return m_exposures; } }
        void SetExposures(int[] a) { m_exposures = a; }

        /// <summary>
        /// A new list is built on each read. Offsets are halved, truncating toward zero (-5 becomes
        /// -2), and exposures are divided by 50 (5000 ticks gives 100). A count above 4 throws, and
        /// a count of 0 gives an empty list.
        /// </summary>
        public List<MultiBandSettingsItem> BandSettingsItems
        {
            get
            {
                if (BandCount > 4)
                {
                    throw new ArgumentException(string.Format("Band count of {0} is out of range 0 to 4.", BandCount));
                }
                return Enumerable.Range(0, BandCount)
                .Select(index =>
                {
                    var result = new MultiBandSettingsItem();
                    result.ZOffsetCountsX2 = (sbyte)(ZOffset[index] / 2);
                    result.LEDSelectionBits = LEDFlagBits[index];
                    result.ExposureMicroseconds = ExposureTicks[index] / 50;
                    return result;
                }).ToList();

            }
        }

        /// <summary>
        /// Word 0 is the band count. Words 1-4 are the Z offsets read as signed values (0xFFFE
        /// becomes -2), words 5-8 the LED flags, and words 9-16 the exposure words passed to
        /// AsIntArray. A shorter block gives shorter arrays, and an empty one throws at block[0].
        /// </summary>
        public MultiBandSettingsReplyBlock(ushort[] block)
        {
            SetBandCount(block[0]);
            SetZOffsets(block.Skip(1).Take(4).Select(a => (short)a).ToArray());
            SetFlags(block.Skip(1 + 4).Take(4).Select(a => (IlluminationSource)a).ToArray());
            SetExposures(block.Skip(1 + 4 * 2).Take(4 * 2).ToArray().AsIntArray());
        }
    }
}
