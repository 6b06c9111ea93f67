/*
 * Gives raw block read and write access to a tunable filter. There is a config area of 126 blocks
 * and a program area of 384 blocks, and each block is 128 bytes. Each transfer validates the block
 * number and maps it to a device block index: config n becomes n + 2 and program n becomes n +
 * 0x4000. It then takes m_lock, selects that index through the 'i' property, and sends or receives
 * one block. Every transfer throws InvalidOperationException until BlockTransferEnabled has been
 * set to true, which writes the 'L' property.
 */
using System;
using FenteRia;

namespace Dralaren.Acquisition.Impl
{
    /// <summary>
    /// A tunable filter device (liquid crystal retarder) implemented
    /// by the BX3.
    /// </summary>
    public class ConfigurableTunableFilter : TunableFilter
    {
        public int ConfigBlocks { get { return 126; }  }
        public int ProgramBlocks { get{ return 384; } }
        public int BlockSize { get { return 128; } }

        private bool blockTransferEnabled = false;
        /// <summary>
        /// The property is write-only, and 'L' is sent only when the value actually changes (0x2710
        /// to enable, 0 to disable). The local flag is updated after SetIntProperty returns, so a
        /// failing call leaves it as it was.
        /// </summary>
        public bool BlockTransferEnabled
        {
            set
            {
                if(value != blockTransferEnabled)
                {
                    SetIntProperty('L', value ? 0x2710:0, true);
                    blockTransferEnabled = value;
                }
            }
        }

        public byte[] ReadConfigBlock(int blockNo)
        {
            CheckBlockNo(blockNo);
            // Example: config block 5 is read from block index 7.
            return ReadBlock(blockNo + 2);
        }

        public void WriteConfigBlock(int blockNo, byte[] block)
        {
            CheckBlockNo(blockNo);
            WriteBlock(blockNo + 2, block);
        }

        public byte[] ReadProgramBlock(int blockNo)
        {
            CheckProgramBlockNo(blockNo);
            // Example: program block 10 is read from block index 0x4000 + 10 = 0x400A.
            return ReadBlock(blockNo + 0x4000);
        }

        public void WriteProgramBlock(int blockNo, byte[] block)
        {
            CheckProgramBlockNo(blockNo);
            WriteBlock(blockNo + 0x4000, block);
        }

        private byte[] ReadBlock(int blockInx)
        {
            lock (m_lock)
            {
                if (!blockTransferEnabled)
                {
                    throw new InvalidOperationException("You must set BlockTransferEnabled to true first.");
                }

                // Selecting the index and transferring the block happen under one lock, so another
                // holder of m_lock cannot change the index between the two steps.
                SetIntProperty('i', blockInx, true);

                return GetBinaryBlock(BlockSize);
            }
        }

        private void WriteBlock(int blockInx, byte[] block)
        {
            // The data is validated before the lock is taken, so a null or wrongly sized array
            // fails without touching the device.
            CheckBlockData(block);

            lock (m_lock)
            {
                if (!blockTransferEnabled)
                {
                    throw new InvalidOperationException("You must set BlockTransferEnabled to true first.");
                }

                SetIntProperty('i', blockInx, true);

                SendBinaryBlock(block);
            }
        }

        private void CheckBlockData(byte[] block)
        {
            if (block == null)
            {
                throw new NullReferenceException("Block Data array must not be null");
            }
            if (block.Length != BlockSize)
            {
                throw new ArgumentException(string.Format("Block Data array size must be {0}, not {1}", BlockSize, block.Length));
            }
        }

        private void CheckBlockNo(int blockNo)
        {
            CheckBlockNo(blockNo, ConfigBlocks);
        }

        private void CheckProgramBlockNo(int blockNo)
        {
            CheckBlockNo(blockNo, ProgramBlocks);
        }

        private void CheckBlockNo(int blockNo, int maxBlocks)
        {
            Range<int> blockRange = new Range<int>(0, maxBlocks);
            if(!blockRange.ContainsOpenRight(blockNo))
            {
                // The message gives the upper bound as maxBlocks - 1, for example [0..125] for
                // config blocks and [0..383] for program blocks.
                throw new ArgumentOutOfRangeException(string.Format("Block No must be in range [{1}..{2}], this is currently {0}", blockNo, blockRange.Min, blockRange.Max-1));
            }
        }


       
    }
}
