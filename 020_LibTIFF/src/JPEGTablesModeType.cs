/*
 * A flag set choosing which JPEG tables to include.
 */
using System;

namespace LibTIFF
{
    /// <summary>
    /// Flags lets Quant | Huffman (3) ask for both kinds of table; None is 0.
    /// </summary>
    [Flags]
    public enum JPEGTablesModeType : uint
    {
        None= 0,
        Quant = 1,
        Huffman = 2,
    }
}
