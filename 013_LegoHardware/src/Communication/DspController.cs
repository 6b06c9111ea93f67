#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Scanner.Hardware.Communication;
using Scanner.Hardware;
using FenteRia;
using System.Linq;

#endregion //Using Directives

namespace Lego.Hardware.Communication
{
	/// <summary>
    /// This class extends <see cref="Scanner.Hardware.Communication.DspController"/> by allowing the settings of
    /// UCBM timeouts and allowing the execution of UCBM shovel commands.
	/// </summary>
	public class DspController : Scanner.Hardware.Communication.DspController, IDspController
	{
        public DspController(CommandProcessor cp) : base(cp) { }

        /// <summary>
        /// Sets or gets the UCBM Timeout Threshold.
        /// 1 = 1 Second, 2 = 2 Seconds, etc.
        /// If it does not receive a reply from the UCBM in this time it will attempt to shovel the Command up to 3 times
        /// before asserting the UCBM Fault Line
        /// </summary>
        public UInt16 UCBMTimeout
        {
            // The value is in seconds. If no reply arrives in that time, the command is resent up
            // to 3 times before the fault line is asserted.
            [return: SuppressMessage("Microsoft.Naming", "CA1709")]
            get { return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetUCBMTimeout)), 0); }
            set { ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SetUCBMTimeout), value); }
        }

        /// <summary>
        /// This will Shovel (attempt resending from Scanner) the Submitted Buffer (<paramref name="command"/>) to the UCBM to 
        /// send back the Related Read.
        /// </summary>
        /// <param name="command">The Ushort[7] of data to send to the UCBM</param>
        /// <returns>Returns the UShort[8] containing the UCBM's response.</returns>
        public UInt16[] ShovelUCBMCommand(UInt16[] command)
        {
            // The opcode table sets the size for this command to 14 words in and 10 out, so the
            // command array must fit that size.
            return ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.UCBMShovelCommand), command);
        }

        //--------------------------------------------
        // FilterTruck Opto control

        /// <summary>
        /// Sets whether the filtertruck OPTO is enabled
        /// </summary>
        /// <param name="enableVal">0 = disable, 1 = enable</param>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public void SetFilterTruckOptoEnable(UInt16 enableVal)
        {
            Log.TraceDebug("ENABLE OPTO REQUESTED: {0}", enableVal);
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SetEnableFilterTruckOpto), enableVal);
        }
        /// <summary>
        /// gets whether the filtertruck OPTO is enabled
        /// </summary>
        /// <returns>0 = disabled, 1 = enabled</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public UInt16 GetFilterTruckOptoEnable()
        {
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetEnableFilterTruckOpto)), 0);

        }

        // BF SHUTTER OPTO CONTROL
        /// <summary>
        /// This will give you the State of the Bright Field LED Shutter OPTO.
        /// </summary>
        /// <returns>0 means the Opto is Blocked, 1 is Unblocked</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public UInt16 GetBFShutterOptoState()
        {
            // An empty argument array is passed because this query sends no parameters.
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetBFShutterOptoState),
            new object[] {}), 0);
        }

        /// <summary>
        /// This will show whether the Shutter Opto is Enabled (power)
        /// </summary>
        /// <returns>0 means Disabled, 1 is Enabled</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public UInt16 GetBFShutterOptoEnable()
        {
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetBFShutterOptoEnable),
            new object[] { }), 0);
        }

        /// <summary>
        /// And this will let you set it.
        /// </summary>
        /// <param name="enableVal">1 to Enable, 0 to Disable.</param>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public void SetBFShutterOptoEnable(UInt16 enableVal)
        {
            // This call only sets the enable; the reply is not checked.
            ushort[] returnvals = ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SetBFShutterOptoEnable), enableVal);
        }
        /// <summary>
        /// Start the motion with the specified direction and steps
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="steps"></param>
        public void StartBFShutterMotion(UInt16 direction, UInt16 steps)
        {
            // The order is fixed as direction then step count, because the block size for this
            // opcode is 2 words in.
            UInt16[] motionArgs = new UInt16[] { direction, steps };
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.StartBFShutterMotion), motionArgs);
        }

        /// <summary>
        /// Acquires the motion status
        /// </summary>
        /// <returns></returns>
        public UInt16 GetBFShutterMotionStatus()
        {
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetShutterMotionStatus),
                new object[] { }), 0);
        }

        /// <summary>
        /// Returns the slide carrier status if a slide carrier is available or not
        /// </summary>
        /// <returns>0 - slide carrier not present</returns>
        /// <returns>1 - slide carrier present</returns>
        public ushort GetSlideCarrierStatus()
        {
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetSlideCarrierStatus)),
                0);
        }

        /**************************************/
        /* BFLamp conditioner control function */
        /**************************************/
        /// <summary>
        /// Implements <see cref="DspController.SetBFLampIntensity(UInt16)"/>
        /// </summary>
        /// <param name="brightness">The new brightness</param>
        public void SetBFLampIntensity(UInt16 brightness)
        {
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SetBFIntensity), brightness);
        }

        /// <summary>
        /// Implements <see cref="DspController.GetBFLampIntensity()"/>
        /// </summary>
        /// <returns>The current brightness</returns>
        public UInt16 GetBFLampIntensity()
        {
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetBFIntensity)), 0);
        }

        //============================================
        /// <summary>
        /// This will place data into the Billboard LED array corresponding to the index sent.
        /// </summary>
        /// <param name="index">0-8 where 0-7 is the logo</param>
        /// <param name="leddata">Value to load the Led Array</param>
        public void WriteBillBoardLEDarray(UInt16 index, UInt16 leddata)
        {
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.WriteBillBoardLEDarray), index, leddata);
        }
        /// <summary>
        /// There are two registers in the LED manager that must be set at the same time with the IlluminateBillBoardLEDs comment.
        /// </summary>
        public void IlluminateBillBoardLEDs()
        {
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.IlluminateBillBoardLEDs));
        }

        /// <summary>
        /// This will Write the value indicated to the Billboard LED Manager configuration register
        /// </summary>
        /// <param name="configdata">Integer to be loaded into the config register</param>
        public void WriteBillBoardConfigReg(UInt16 configdata)
        {
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.WriteBillBoardConfigReg), configdata);
        }
        //============================================

        /// <summary>
        /// Send this Space Mouse Mode Command
        /// </summary>
        /// <param name="command">mode command to use</param>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public void SendSpaceMouseCommand(UInt16 command)
        {
            ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SetSpaceMouseCommand),
            new object[] { command });
        }

        /// <summary>
        /// This will get the space mouse data, which should be three values
        /// </summary>
        /// <returns>Values are in the first three locations (boxes)</returns>
        [SuppressMessage("Microsoft.Usage", "CA2233", Justification="Operation() does not overflow because operands are UInt16")]
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public UInt16[] GetSpaceMouseData()
        {
            return ProcessCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.GetSpaceMouseData),
                new object[] { });
        }

        /// <summary>
        /// Sets the DSP lookup tables - overrides from the base class 
        /// to handle the larger lookup tables needed by DS
        /// </summary>
        /// <param name="siteTable">Lookup table for position PIs and Z PIs as two separate tables</param>
        public override void SetSiteLookupTable(List<Pair<Int32, Int32>> siteTable)
        {
            // Each table is split at 127 entries. The first 127 go through the base opcodes and
            // any excess goes through the Lego extra opcodes, which are sent after the base block.
            Int32[] basePositions;
            //DSP can only accept so many lookup table entries in one DataBlock command, so we take the 
            //first so many, then loop back around and grab the rest of them and send them via their own 
            //individual DataBlocks
            int baseTableSize = Math.Min(siteTable.Count, 127);

            // Take is deferred, so baseTable is enumerated again for each Select, once for
            // positions and once for Z values.
            var baseTable = siteTable.Take(baseTableSize);
            basePositions = baseTable.Select(e => e.First).ToArray();
            // Positions and Z values go as two separate tables of Int32, and each entry uses 2
            // words.
            base.ProcessVariableLengthCommand(new DspOpCode(DspOpCode.DspOpCodes.WritePositionTable),
                                              new DataBlockSize((byte)(baseTableSize * 2), 0), basePositions);

            var baseZs = baseTable.Select(e => e.Second).ToArray();
            base.ProcessVariableLengthCommand(new DspOpCode(DspOpCode.DspOpCodes.WriteZTable),
                                              new DataBlockSize((byte)(baseTableSize * 2), 0), baseZs);

            // A table of exactly 127 entries or fewer needs no extra block.
            if (siteTable.Count > 127)
            {
                var restOfSiteTable = siteTable.Skip(baseTableSize);

                // No cap is applied to the remainder. More than 127 extra entries (254 in total)
                // would overflow the byte cast in the block size.
                var restOfCount = restOfSiteTable.Count();
                basePositions = restOfSiteTable.Select(e => e.First).ToArray();
                base.ProcessVariableLengthCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SendExtraPositionEntries),
                                                  new DataBlockSize((byte)(restOfCount * 2), 0), basePositions);

                baseZs = restOfSiteTable.Select(e => e.Second).ToArray();
                base.ProcessVariableLengthCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.SendExtraZEntries),
                                                  new DataBlockSize((byte)(restOfCount * 2), 0), baseZs);

            }
        }

        /// <summary>
        /// Overrides base implementation to reflect lookup tables of DS size
        /// </summary>
        /// <param name="siteEntries"></param>
        /// <returns></returns>
        internal override List<Pair<Int32, Int32>> GetSiteLookupTable(Byte siteEntries)
        {
            // The read side uses the same 127 split as the write side, so the indices line up with
            // SetSiteLookupTable.
            int baseTableSize = Math.Min((int)siteEntries, 127);
            //first get the default base parts of the site table from the DSP
            List<Int32> positionPiEntries = ReplyHelper.AsIntArray(
                                       ProcessVariableLengthCommand(new DspOpCode(DspOpCode.DspOpCodes.ReadSiteTable),
                                        new DataBlockSize(0, (Byte)(baseTableSize * 2))
                                       )).ToList();
            List<Int32> zPiEntries = ReplyHelper.AsIntArray(
                                       ProcessVariableLengthCommand(new DspOpCode(DspOpCode.DspOpCodes.ReadZTable),
                                        new DataBlockSize(0, (Byte)(baseTableSize * 2))
                                       )).ToList();

            // Only the entries past 127 are read with the extra opcodes, and they are appended
            // after the base entries so the original order is kept.
            if (siteEntries > baseTableSize)
            {
                // Example: siteEntries 200 gives 127 base entries and a remainder of 73, read as
                // 146 words.
                int siteCountRemainder = siteEntries - baseTableSize;
                int[] extraPositionPiEntries = ReplyHelper.AsIntArray(
                                        ProcessVariableLengthCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.ReadExtraPositionTableEntries),
                                         new DataBlockSize(0, (Byte)(siteCountRemainder * 2))
                                        ));
                positionPiEntries.AddRange(extraPositionPiEntries);
                int[] extraZPiEntries = ReplyHelper.AsIntArray(
                                        ProcessVariableLengthCommand(new DspOpCode(DspOpCode.LegoDspOpCodes.ReadExtraZTableEntries),
                                         new DataBlockSize(0, (Byte)(siteCountRemainder * 2))
                                        ));
                zPiEntries.AddRange(extraZPiEntries);
            }
            // Zip pairs each position with the Z value at the same index and stops at the shorter
            // list if the two lengths differ.
            return positionPiEntries.Zip(zPiEntries, (first, second) => new Pair<Int32, Int32>(first, second)).ToList();
        }
    }
}
