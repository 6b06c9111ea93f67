/*
 * Converts between blocks of 16-bit reply words and ints, uints, bytes and signed bytes. Every
 * conversion is big-endian: the high word comes before the low word, and the high byte before the
 * low byte. Multi-word values therefore round-trip through these helpers when they are paired
 * consistently.
 */
using System;
using System.Collections.Generic;

namespace Scanner.Hardware
{
    public static class ReplyHelper
    {
        public static ushort AsWord(this ushort[] dataBlock, int startIndex = 0)
        {
            return dataBlock[startIndex];
        }

        public static short AsShort(this ushort[] dataBlock, int startIndex = 0)
        {
            return (short)dataBlock[startIndex];
        }

        /// <summary>
        /// Joins two words with the high word first, e.g. {0x0001, 0x0002} becomes 0x00010002; a
        /// high word of 0x8000 or more gives a negative int.
        /// </summary>
        public static int AsInt(this ushort[] dataBlock, int startIndex = 0)
        {
            return (dataBlock[startIndex] << 16) | dataBlock[startIndex + 1];
        }

        public static uint AsUInt(this ushort[] dataBlock, int startIndex = 0)
        {
            return (uint)((dataBlock[startIndex] << 16) | dataBlock[startIndex + 1]);
        }

        public static int[] AsIntArray(this ushort[] dataBlock)
        {
            // Each int needs exactly two words, so an odd-length block throws instead of dropping
            // the last word.
            if ((dataBlock.Length % 2) > 0)
            {
                throw new ArgumentException("Cannot convert array with odd number of elements to int array.");
            }

            int[] intArray = new int[dataBlock.Length / 2];
            for (int i = 0; i < intArray.Length; i++)
            {
                intArray[i] = (dataBlock[2 * i] << 16) | dataBlock[2 * i + 1];
            }

            return intArray;
        }

        /// <summary>
        /// Each word yields two bytes, high byte first, e.g. 0x1234 gives 0x12 then 0x34; an empty
        /// block gives an empty array.
        /// </summary>
        public static byte[] AsByteArray(this ushort[] dataBlock)
        {
            List<byte> byteArray = new List<byte>();
            for (int i = 0; i < dataBlock.Length; i++)
            {
                byteArray.Add((byte)(dataBlock[i] >> 8));
                byteArray.Add((byte)dataBlock[i]);
            }

            return byteArray.ToArray();
        }

        public static ushort[] AsWordArray(this byte[] bytes)
        {
            // Integer division means a trailing odd byte is ignored rather than rejected.
            ushort[] wordArray = new ushort[bytes.Length / 2];

            for (int wordIndex = 0; wordIndex < wordArray.Length; wordIndex++)
            {
                wordArray[wordIndex] = (ushort)((bytes[wordIndex * 2] << 8) | bytes[wordIndex * 2 + 1]);
            }

            return wordArray;
        }

        public static ushort[] AsWordArray(this sbyte[] sBytes)
        {
            if (sBytes.Length % 2 != 0)
            {
                throw new ArgumentException("Cannot convert odd number of bytes to a word array.");
            }

            ushort[] wordArray = new ushort[sBytes.Length / 2];

            int byteIndex = 0;
            for (int wordIndex = 0; wordIndex < wordArray.Length; wordIndex++)
            {
                // Casting sbyte to byte keeps the bit pattern, so -1 becomes 0xFF before it is
                // shifted into the word.
                byte highByte = (byte)sBytes[byteIndex++];
                byte lowByte = (byte)sBytes[byteIndex++];

                wordArray[wordIndex] = (ushort)((highByte << 8) | lowByte);
            }

            return wordArray;
        }

        public static ushort[] AsWordArray(this int[] intArray)
        {
            ushort[] wordArray = new ushort[intArray.Length * 2];

            int index = 0;
            foreach (int intValue in intArray)
            {
                // The high word is emitted before the low word, e.g. -1 gives 0xFFFF, 0xFFFF,
                // which matches what AsIntArray reads back.
                wordArray[index++] = (ushort)((intValue & 0xFFFF0000) >> 16);
                wordArray[index++] = (ushort)(intValue & 0x0000FFFF);
            }

            return wordArray;
        }

        public static sbyte[] AsSByteArray(this ushort[] dataBlock)
        {
            List<sbyte> byteArray = new List<sbyte>();
            foreach (ushort data  in dataBlock)
            {
                // The high byte is reinterpreted as signed, so 0x80 becomes -128.
                byteArray.Add((sbyte) (data >> 8));
                byteArray.Add((sbyte) data);
            }

            return byteArray.ToArray();
        }
    }
}
