/*
 * Pairs a 16-bit opcode value with its data block size.
 */
using System;

namespace Scanner.Hardware.Communication
{
    public interface IAmAnOpCode
    {
        UInt16 OpCodeValue { get; }
        DataBlockSize BlockSize { get; }

    }

}
