/*
 * Exposes per-component cell statistics as read-only string properties, one property for each
 * pairing of a statistic and a component index. None of the getters keeps state of its own: each
 * passes a fixed integer index to one of three helpers of the partial CellTableContents class.
 * GetCellComponentMaxString serves maximums, GetCellComponentStdDevString serves standard
 * deviations and GetCellComponentTotalString serves totals. Here the maximum properties cover
 * indices 10 through 49, the standard deviation properties cover 0 through 49, and the total
 * properties cover 0 through 24. Nothing is cached, so every read calls the helper again and
 * returns whatever that helper yields at that moment.
 */
using System.Windows.Forms;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        /// First of the maximum properties. Each property keeps one rule: the number in its name
        /// equals the index literal passed to the helper. Several literals are written in
        /// hexadecimal, so 0xa below is 10, which matches the 10 in CellMaxComponent10. Renaming a
        /// property or editing its literal without changing the other makes the name read a
        /// different component than it states.
        /// </summary>
        public string CellMaxComponent10
        {
            get
            {
                // Only a getter is declared, so callers can read this text but never assign it
                // through the property.
                return GetCellComponentMaxString(0xa);
            }
        }

        public string CellMaxComponent11
        {
            get
            {
                // 0xb is 11, which again matches the name. Each getter in this group differs from
                // its neighbours only in this literal.
                return GetCellComponentMaxString(0xb);
            }
        }

        public string CellMaxComponent12
        {
            get
            {
                return GetCellComponentMaxString(0xc);
            }
        }

        public string CellMaxComponent13
        {
            get
            {
                return GetCellComponentMaxString(0xd);
            }
        }

        public string CellMaxComponent14
        {
            get
            {
                // This literal is written in decimal while its neighbours use hexadecimal. Both
                // notations give the same int, so the mix does not change which component is read.
                return GetCellComponentMaxString(14);
            }
        }

        public string CellMaxComponent15
        {
            get
            {
                return GetCellComponentMaxString(15);
            }
        }

        public string CellMaxComponent16
        {
            get
            {
                // 0x10 is 16, so CellMaxComponent16 reads index 16. The hexadecimal and decimal
                // spellings stay interchangeable as long as the value matches the name.
                return GetCellComponentMaxString(0x10);
            }
        }

        public string CellMaxComponent17
        {
            get
            {
                return GetCellComponentMaxString(0x11);
            }
        }

        public string CellMaxComponent18
        {
            get
            {
                return GetCellComponentMaxString(0x12);
            }
        }

        public string CellMaxComponent19
        {
            get
            {
                return GetCellComponentMaxString(0x13);
            }
        }

        public string CellMaxComponent20
        {
            get
            {
                // Decimal 20 here would be 0x14 in the hexadecimal style of the surrounding lines.
                // The helper receives the same value either way.
                return GetCellComponentMaxString(20);
            }
        }

        public string CellMaxComponent21
        {
            get
            {
                return GetCellComponentMaxString(0x15);
            }
        }

        public string CellMaxComponent22
        {
            get
            {
                return GetCellComponentMaxString(0x16);
            }
        }

        public string CellMaxComponent23
        {
            get
            {
                return GetCellComponentMaxString(0x17);
            }
        }

        public string CellMaxComponent24
        {
            get
            {
                return GetCellComponentMaxString(0x18);
            }
        }

        public string CellMaxComponent25
        {
            get
            {
                return GetCellComponentMaxString(0x19);
            }
        }

        public string CellMaxComponent26
        {
            get
            {
                // 0x1a is 16 + 10 = 26, matching CellMaxComponent26.
                return GetCellComponentMaxString(0x1a);
            }
        }

        public string CellMaxComponent27
        {
            get
            {
                return GetCellComponentMaxString(0x1b);
            }
        }

        public string CellMaxComponent28
        {
            get
            {
                return GetCellComponentMaxString(0x1c);
            }
        }

        public string CellMaxComponent29
        {
            get
            {
                return GetCellComponentMaxString(0x1d);
            }
        }

        public string CellMaxComponent30
        {
            get
            {
                // Plain 30 here is equal to 0x1e, so the index still matches the name.
                return GetCellComponentMaxString(30);
            }
        }

        public string CellMaxComponent31
        {
            get
            {
                return GetCellComponentMaxString(0x1f);
            }
        }

        public string CellMaxComponent32
        {
            get
            {
                // 0x20 is 32. Every hexadecimal literal in this group converts to exactly the
                // number in its property's name.
                return GetCellComponentMaxString(0x20);
            }
        }

        public string CellMaxComponent33
        {
            get
            {
                return GetCellComponentMaxString(0x21);
            }
        }

        public string CellMaxComponent34
        {
            get
            {
                return GetCellComponentMaxString(0x22);
            }
        }

        public string CellMaxComponent35
        {
            get
            {
                return GetCellComponentMaxString(0x23);
            }
        }

        public string CellMaxComponent36
        {
            get
            {
                return GetCellComponentMaxString(0x24);
            }
        }

        public string CellMaxComponent37
        {
            get
            {
                return GetCellComponentMaxString(0x25);
            }
        }

        public string CellMaxComponent38
        {
            get
            {
                return GetCellComponentMaxString(0x26);
            }
        }

        public string CellMaxComponent39
        {
            get
            {
                return GetCellComponentMaxString(0x27);
            }
        }

        public string CellMaxComponent40
        {
            get
            {
                // Decimal 40 is the same as 0x28, and it is the index that CellMaxComponent40
                // reads.
                return GetCellComponentMaxString(40);
            }
        }

        public string CellMaxComponent41
        {
            get
            {
                return GetCellComponentMaxString(0x29);
            }
        }

        public string CellMaxComponent42
        {
            get
            {
                // 0x2a is 32 + 10 = 42.
                return GetCellComponentMaxString(0x2a);
            }
        }

        public string CellMaxComponent43
        {
            get
            {
                return GetCellComponentMaxString(0x2b);
            }
        }

        public string CellMaxComponent44
        {
            get
            {
                return GetCellComponentMaxString(0x2c);
            }
        }

        public string CellMaxComponent45
        {
            get
            {
                return GetCellComponentMaxString(0x2d);
            }
        }

        public string CellMaxComponent46
        {
            get
            {
                return GetCellComponentMaxString(0x2e);
            }
        }

        public string CellMaxComponent47
        {
            get
            {
                return GetCellComponentMaxString(0x2f);
            }
        }

        public string CellMaxComponent48
        {
            get
            {
                return GetCellComponentMaxString(0x30);
            }
        }

        public string CellMaxComponent49
        {
            get
            {
                // 0x31 is 48 + 1 = 49. This is the highest index in the maximum properties, so
                // together they cover 10 through 49 once each.
                return GetCellComponentMaxString(0x31);
            }
        }

        /// <summary>
        /// First of the standard deviation properties, starting at index 0. They are declared in
        /// the text order of their names (0, 1, 10 to 19, 2, 20 to 29, 3, and so on) rather than in
        /// numeric order. Declaration order has no effect on what any getter returns, so a property
        /// can be added anywhere as long as its name and literal agree.
        /// </summary>
        public string CellStdDevComponent0
        {
            get
            {
                return GetCellComponentStdDevString(0);
            }
        }

        public string CellStdDevComponent1
        {
            get
            {
                return GetCellComponentStdDevString(1);
            }
        }

        public string CellStdDevComponent10
        {
            get
            {
                // In this group, indices 10 through 15 are written in decimal, while the maximum
                // properties wrote 10 to 13 as 0xa to 0xd. The int passed to the helper is
                // identical in both cases.
                return GetCellComponentStdDevString(10);
            }
        }

        public string CellStdDevComponent11
        {
            get
            {
                return GetCellComponentStdDevString(11);
            }
        }

        public string CellStdDevComponent12
        {
            get
            {
                return GetCellComponentStdDevString(12);
            }
        }

        public string CellStdDevComponent13
        {
            get
            {
                return GetCellComponentStdDevString(13);
            }
        }

        public string CellStdDevComponent14
        {
            get
            {
                return GetCellComponentStdDevString(14);
            }
        }

        public string CellStdDevComponent15
        {
            get
            {
                return GetCellComponentStdDevString(15);
            }
        }

        public string CellStdDevComponent16
        {
            get
            {
                // 0x10 is 16. From here to 0x13 the standard deviation properties use the same
                // hexadecimal spelling as the maximum properties.
                return GetCellComponentStdDevString(0x10);
            }
        }

        public string CellStdDevComponent17
        {
            get
            {
                return GetCellComponentStdDevString(0x11);
            }
        }

        public string CellStdDevComponent18
        {
            get
            {
                return GetCellComponentStdDevString(0x12);
            }
        }

        public string CellStdDevComponent19
        {
            get
            {
                return GetCellComponentStdDevString(0x13);
            }
        }

        public string CellStdDevComponent2
        {
            get
            {
                // CellStdDevComponent2 follows CellStdDevComponent19 only because of the
                // name-sorted order. It still passes index 2 to the helper.
                return GetCellComponentStdDevString(2);
            }
        }

        public string CellStdDevComponent20
        {
            get
            {
                return GetCellComponentStdDevString(20);
            }
        }

        public string CellStdDevComponent21
        {
            get
            {
                return GetCellComponentStdDevString(0x15);
            }
        }

        public string CellStdDevComponent22
        {
            get
            {
                return GetCellComponentStdDevString(0x16);
            }
        }

        public string CellStdDevComponent23
        {
            get
            {
                return GetCellComponentStdDevString(0x17);
            }
        }

        public string CellStdDevComponent24
        {
            get
            {
                return GetCellComponentStdDevString(0x18);
            }
        }

        public string CellStdDevComponent25
        {
            get
            {
                return GetCellComponentStdDevString(0x19);
            }
        }

        public string CellStdDevComponent26
        {
            get
            {
                // 0x1a is 26, matching the name.
                return GetCellComponentStdDevString(0x1a);
            }
        }

        public string CellStdDevComponent27
        {
            get
            {
                return GetCellComponentStdDevString(0x1b);
            }
        }

        public string CellStdDevComponent28
        {
            get
            {
                return GetCellComponentStdDevString(0x1c);
            }
        }

        public string CellStdDevComponent29
        {
            get
            {
                return GetCellComponentStdDevString(0x1d);
            }
        }

        public string CellStdDevComponent3
        {
            get
            {
                // Index 3 sits between 29 and 30 because of the text ordering of the property
                // names.
                return GetCellComponentStdDevString(3);
            }
        }

        public string CellStdDevComponent30
        {
            get
            {
                return GetCellComponentStdDevString(30);
            }
        }

        public string CellStdDevComponent31
        {
            get
            {
                return GetCellComponentStdDevString(0x1f);
            }
        }

        public string CellStdDevComponent32
        {
            get
            {
                return GetCellComponentStdDevString(0x20);
            }
        }

        public string CellStdDevComponent33
        {
            get
            {
                // 0x21 is 32 + 1 = 33.
                return GetCellComponentStdDevString(0x21);
            }
        }

        public string CellStdDevComponent34
        {
            get
            {
                return GetCellComponentStdDevString(0x22);
            }
        }

        public string CellStdDevComponent35
        {
            get
            {
                return GetCellComponentStdDevString(0x23);
            }
        }

        public string CellStdDevComponent36
        {
            get
            {
                return GetCellComponentStdDevString(0x24);
            }
        }

        public string CellStdDevComponent37
        {
            get
            {
                return GetCellComponentStdDevString(0x25);
            }
        }

        public string CellStdDevComponent38
        {
            get
            {
                return GetCellComponentStdDevString(0x26);
            }
        }

        public string CellStdDevComponent39
        {
            get
            {
                return GetCellComponentStdDevString(0x27);
            }
        }

        public string CellStdDevComponent4
        {
            get
            {
                // Index 4 sits between 39 and 40, following the same name-sorted pattern.
                return GetCellComponentStdDevString(4);
            }
        }

        public string CellStdDevComponent40
        {
            get
            {
                return GetCellComponentStdDevString(40);
            }
        }

        public string CellStdDevComponent41
        {
            get
            {
                return GetCellComponentStdDevString(0x29);
            }
        }

        public string CellStdDevComponent42
        {
            get
            {
                return GetCellComponentStdDevString(0x2a);
            }
        }

        public string CellStdDevComponent43
        {
            get
            {
                return GetCellComponentStdDevString(0x2b);
            }
        }

        public string CellStdDevComponent44
        {
            get
            {
                return GetCellComponentStdDevString(0x2c);
            }
        }

        public string CellStdDevComponent45
        {
            get
            {
                return GetCellComponentStdDevString(0x2d);
            }
        }

        public string CellStdDevComponent46
        {
            get
            {
                return GetCellComponentStdDevString(0x2e);
            }
        }

        public string CellStdDevComponent47
        {
            get
            {
                return GetCellComponentStdDevString(0x2f);
            }
        }

        public string CellStdDevComponent48
        {
            get
            {
                return GetCellComponentStdDevString(0x30);
            }
        }

        public string CellStdDevComponent49
        {
            get
            {
                // 0x31 is 49, the highest standard deviation index. It is the same upper bound as
                // the maximum properties, which makes the standard deviation properties the only
                // ones here that cover the whole range from 0 to 49.
                return GetCellComponentStdDevString(0x31);
            }
        }

        public string CellStdDevComponent5
        {
            get
            {
                // After the two-digit indices, single digits 5 through 9 come last. Counting every
                // entry, each index from 0 to 49 appears exactly once in this group.
                return GetCellComponentStdDevString(5);
            }
        }

        public string CellStdDevComponent6
        {
            get
            {
                return GetCellComponentStdDevString(6);
            }
        }

        public string CellStdDevComponent7
        {
            get
            {
                return GetCellComponentStdDevString(7);
            }
        }

        public string CellStdDevComponent8
        {
            get
            {
                return GetCellComponentStdDevString(8);
            }
        }

        public string CellStdDevComponent9
        {
            get
            {
                return GetCellComponentStdDevString(9);
            }
        }

        /// <summary>
        /// First of the total properties. Their range ends at 24, so they span fewer indices than
        /// the other two statistics. Each getter passes its index to GetCellComponentTotalString
        /// under the same rule that the name and the literal must agree.
        /// </summary>
        public string CellTotalComponent0
        {
            get
            {
                return GetCellComponentTotalString(0);
            }
        }

        public string CellTotalComponent1
        {
            get
            {
                return GetCellComponentTotalString(1);
            }
        }

        public string CellTotalComponent10
        {
            get
            {
                return GetCellComponentTotalString(10);
            }
        }

        public string CellTotalComponent11
        {
            get
            {
                return GetCellComponentTotalString(11);
            }
        }

        public string CellTotalComponent12
        {
            get
            {
                return GetCellComponentTotalString(12);
            }
        }

        public string CellTotalComponent13
        {
            get
            {
                return GetCellComponentTotalString(13);
            }
        }

        public string CellTotalComponent14
        {
            get
            {
                return GetCellComponentTotalString(14);
            }
        }

        public string CellTotalComponent15
        {
            get
            {
                return GetCellComponentTotalString(15);
            }
        }

        public string CellTotalComponent16
        {
            get
            {
                // 0x10 is 16, written in hexadecimal like the matching entries of the other
                // groups.
                return GetCellComponentTotalString(0x10);
            }
        }

        public string CellTotalComponent17
        {
            get
            {
                return GetCellComponentTotalString(0x11);
            }
        }

        public string CellTotalComponent18
        {
            get
            {
                return GetCellComponentTotalString(0x12);
            }
        }

        public string CellTotalComponent19
        {
            get
            {
                return GetCellComponentTotalString(0x13);
            }
        }

        public string CellTotalComponent2
        {
            get
            {
                // Index 2 follows 19 here as well, because of the text ordering of the property
                // names.
                return GetCellComponentTotalString(2);
            }
        }

        public string CellTotalComponent20
        {
            get
            {
                return GetCellComponentTotalString(20);
            }
        }

        public string CellTotalComponent21
        {
            get
            {
                return GetCellComponentTotalString(0x15);
            }
        }

        public string CellTotalComponent22
        {
            get
            {
                return GetCellComponentTotalString(0x16);
            }
        }

        public string CellTotalComponent23
        {
            get
            {
                return GetCellComponentTotalString(0x17);
            }
        }

        public string CellTotalComponent24
        {
            get
            {
                // 0x18 is 16 + 8 = 24, the highest total index. A total property for any higher
                // component would need a new property that passes a value above 24.
                return GetCellComponentTotalString(0x18);
            }
        }

        public string CellTotalComponent3
        {
            get
            {
                // After 24, the declarations return to the single digits 3 through 9.
                return GetCellComponentTotalString(3);
            }
        }

        public string CellTotalComponent4
        {
            get
            {
                return GetCellComponentTotalString(4);
            }
        }

        public string CellTotalComponent5
        {
            get
            {
                return GetCellComponentTotalString(5);
            }
        }

        public string CellTotalComponent6
        {
            get
            {
                return GetCellComponentTotalString(6);
            }
        }

        public string CellTotalComponent7
        {
            get
            {
                return GetCellComponentTotalString(7);
            }
        }

        public string CellTotalComponent8
        {
            get
            {
                return GetCellComponentTotalString(8);
            }
        }

        public string CellTotalComponent9
        {
            get
            {
                // CellTotalComponent9 is the last property of the file and passes 9. With it, the
                // total properties cover every index from 0 to 24 exactly once.
                return GetCellComponentTotalString(9);
            }
        }
    }
}
