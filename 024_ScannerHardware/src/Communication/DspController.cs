using FenteRia;
using Scanner.Acquisition;
using Scanner.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Hardware.Communication
{
    /*
     *  Class that handles all comms to the DSP
     *  
     *  Other functionality:
     *  SPI memory upload and download
     */
    public class DspController : ControllerBase, IDspController
    {

        #region ISTCodeInterface Members

        public DspController()
        {
        }

        public DspController(CommandProcessor commandProcessor) : base(default(EndPoint), commandProcessor)
        {
        }


        /// <summary>
        /// Sets the drive current for the Allegro stepper motor controllers.
        /// <note type="note">This only works on systems with STM controllers</note>
        /// </summary>
        /// <param name="value">The number of STM clock cycles that make up that single PWM when the PWM is high.</param>
        public void SetAllegroDriveCurrent(EndPoint ep, ushort value)
        {
            //No Result Needed (May throw an exception if unsucces..)
            this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetAllegroDriveCurrent), ep, value);
        }

        /// <summary>
        /// Sets the hold current for the Allegro stepper motor controllers.
        /// <note type="note">This only works on systems with STM controllers</note>
        /// </summary>
        /// <param name="value">The number of STM clock cycles that make up that single PWM when the PWM is high.</param>
        public void SetAllegroHoldCurrent(EndPoint ep, ushort value)
        {
            //No Result Needed (May Throw if Unscuess..)
            this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetAllegroHoldCurrent), ep, value);

        }

        /// <summary>
        /// Retrieves the digital potentiometer settings used to drive the Alligro motor controller.
        /// <note type="note">This only works on systems with STM controllers</note>
        /// </summary>
        /// <returns>the number of STM clock cycles that make up that single PWM when the PWM is high mark period.</returns>
        public ushort GetAllegroDriveCurrent(EndPoint ep)
        {
            return ReplyHelper.AsWord(this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetAllegroDriveCurrent), ep));


        }

        /// <summary>
        /// Retrieves the digital potentiometer settings used to hold while sitll in the Alligro motor controller.
        /// <note type="note">This only works on systems with STM controllers</note>
        /// </summary>
        /// <returns>the number of STM clock cycles that make up that single PWM when the PWM is high mark period.</returns>
        public ushort GetAllegroHoldCurrent(EndPoint ep)
        {
            return ReplyHelper.AsWord(this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetAllegroHoldCurrent), ep));
        }

        public void GetAllegroParameters(EndPoint ep, out byte microstepping, out byte enable)
        {
            ushort combinedResult = ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetAllegroParameters), ep));
            // The reply packs microstepping into bits 0-2 and enable into the bits above them.
            microstepping = (byte)(combinedResult & 0x07);
            enable = (byte)(combinedResult >> 3);
        }

        public void SetAllegroParameters(EndPoint ep, byte microstepping, byte enable)
        {
            // Same packing as GetAllegroParameters. Microstepping values above 7 spill into the
            // enable bits, and the cast drops any enable bits above bit 15.
            ushort combinedValue = (ushort)(microstepping | (enable << 3));
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetAllegroParameters), ep, combinedValue);
        }


        /// <summary>
        /// Gets the DSP firmware version
        /// </summary>
        /// <returns>The DSP firmware version</returns>
        public FirmwareVersion GetVersion()
        {
            // The reply must hold at least three words (major, minor, build); a shorter one throws
            // IndexOutOfRangeException.
            ushort[] results = ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetVersion));

            ushort major = results[0];
            ushort minor = results[1];
            ushort build = results[2];

            return new FirmwareVersion(major, minor, build);
        }


        /// <summary>
        /// Chooses an illumination source to enable.
        /// </summary>
        /// <param name="source">IlluminationSource to select</param>
        public void SelectIlluminationSources(IlluminationSource source)
        {
            ushort[] selectSourceResult =  ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationSources), (ushort)source);
            
        }


        /// <summary>
        /// Get the currently selected light source
        /// </summary>
        /// <returns>The selected illumination source</returns>
        public IlluminationSource GetSelectedIlluminationSources()
        {
            // The reply word is cast straight to the enum, so values with no matching member pass
            // through unchecked.
            return (IlluminationSource) ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetIlluminationSources)));
        }

        public void SetIlluminationMask(IlluminationMask mask)
        {
            ushort[] selectSourceResult = ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationMask), (ushort)mask);
            
        }

        public IlluminationMask GetIlluminationMask()
        {
            return (IlluminationMask) ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetIlluminationMask)));
        }

        /// <summary>
        /// Sets the illumination duration for source on time.
        /// </summary>
        /// <param name="duration">Number of time units the source will remain on</param>
        public void SetIlluminationDuration(int duration)
        {
            ushort[] result = ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationDuration), duration);
        }

        /// <summary>
        /// Gets the current illumination duration
        /// </summary>
        /// <returns>A number of time units</returns>
        public int GetIlluminationDuration()
        {
            return ReplyHelper.AsInt(this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetIlluminationDuration)));
        }
        public void SetPostIlluminationTriggerDelay(int duration)
        {
            ushort[] result = this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetPostIlluminationTriggerDelay), duration);
        }


        /// <summary>
        /// Gets the current delay
        /// </summary>
        /// <returns>A number of time units for the delay time.</returns>
        public int GetPostIlluminationTriggerDelay()
        {
            int retVal = 0;
            retVal = ReplyHelper.AsInt(this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetPostIlluminationTriggerDelay)));
            return retVal;
        }

        public DisplayLEDDriveSettings ProgressLEDCircuitConfiguration
        {
            // Write-only property; this class has no command to read the configuration back.
            set { ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetProgressLEDCircuitConfiguration), (ushort)value); }
        }

        /// <param name="element">
        /// PWMx160
        /// </param>
        public void SetProgressLEDDriveLevel(byte element, ushort intensity, bool blinking)
        {
            // Element indexes 0-159 are accepted, so there are 160 elements. Intensity is limited
            // to 12 bits (0-4095).
            if (element > 159) { throw new ArgumentException(Resources.PWM_Index_Out_Of_Range); }

            if (intensity > 4095){ throw new ArgumentException(Resources.PWM_Int_Out_of_Range); }

            int blinkBit = blinking ? 1 : 0;
            // Only stages the level for one element; UpdateProgressLEDPattern pushes the staged
            // array to the LEDs.
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetProgressLEDElementDrive), (ushort)element, intensity, (ushort)blinkBit);
        }

        public void UpdateProgressLEDPattern()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.PushProgressLEDDriveArray));
        }

        public void SendTriggerToCamera()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SendTriggerToCamera));
        }

        public void SetIlluminationIsContinuous(bool enable)
        {
            ushort data = enable? (ushort)0x01 : (ushort)0x00;
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationIsContinuous), data);
        }

        public bool GetIlluminationIsContinuous()
        {
            // Any non-zero reply word counts as true.
            return ReplyHelper.AsWord(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetIlluminationIsContinuous))) > 0;
        }

        public void SetReadoutAndLctfSettleTime(int durationMicroseconds)
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetReadoutAndLctfSettleTime), durationMicroseconds);
        }

        public int GetReadoutAndLctfSettleTime()
        {
            return ReplyHelper.AsInt(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetReadoutAndLctfSettleTime)));
        }


        /// <summary>
        /// Retrieves a recorded X position from the PMD internal memory.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetRecordedXPosition(ushort index)
        {
            return ReplyHelper.AsInt(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetRecordedXPosition), index));
        }

        /// <summary>
        /// Retrieves an interpolated Z position based on the specified X position.
        /// </summary>
        /// <param name="xPosition"></param>
        /// <returns></returns>
        public int GetInterpolatedZPosition(int xPosition)
        {
            return ReplyHelper.AsInt(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetInterpolatedZForNextX), xPosition));
        }


        /// <summary>
        /// Sets the amount of current to drive the LED.
        /// </summary>
        /// <param name="ledBit">The LED is going to drive. ORing together multiple constants isn't supported.</param>
        /// <param name="intensity">The current in mA to drive the LED.</param>
        public void SetFluorescentLEDIntensity(byte ledBit, ushort intensity)
        {
            // Make sure only one bit is set
            if ((ledBit & (ledBit - 1)) != 0)
            {
                throw new ArgumentOutOfRangeException("ledBit", "only one bit should be set");
            }

            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetFluorescenceLEDIntensity), (ushort)ledBit, intensity);
        }
        public void SetAcquisitionParameters(ushort numImages, AcquisitionStageMotion motion, AcquisitionOptions options, int zStartLocation, short zIncrement)
        {
            // Motion and options are OR'd into one word, so their flag values must not overlap.
            ushort composite = (ushort)((ushort)motion | (ushort)options);
            // The arguments go out in this order (count, flags, z increment, z start), which
            // differs from the parameter order.
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetAcquisitionParameters), numImages, composite, zIncrement, zStartLocation);
        }

        public void SetMultiBandParameters(List<MultiBandSettingsItem> items)
        {
            if (items == null) { throw new ArgumentNullException(); }
            // At most four band items are accepted; an empty list is sent.
            if (4 < items.Count) { throw new ArgumentOutOfRangeException(); }

            MultiBandSettingsSendBlock block = new MultiBandSettingsSendBlock(items);
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetMultiBandParameters), block.DataBlock);
        }

        public ushort[] GetMultiBandParameterBlock()
        {
            return ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetMultiBandParameters));
        }

        public List<MultiBandSettingsItem> GetMultiBandParameters()
        {
            MultiBandSettingsReplyBlock results = new MultiBandSettingsReplyBlock(GetMultiBandParameterBlock());
            return results.BandSettingsItems;
        }

        /// <summary>
        /// Retrieves the last recorded local position stored on the PMD IC for
        /// the specified axis. For use with SDL recording mode.
        /// </summary>
        /// <param name="axis">Which axis to read</param>
        /// <returns>A Local position in 25nm increments</returns>
        public int GetPMDLocalPosition(StageAxis axis)
        {
            return ReplyHelper.AsInt(ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetLocalPMDPosition), (ushort)axis));
        }

        /// <summary>
        /// Retrieve the DSP event bits
        /// </summary>
        /// <remarks>DSP System Event Status Bits - Status Register - (3 fields with one word each) </remarks>
        /// <returns>bitfield - see remarks for deatils</returns>
        public DspEventStatus GetDspEvents()
        {
            return (DspEventStatus)ReplyHelper.AsWord(this.ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetStatusRegister)));
        }

        /// <summary>
        /// Clear DSP Event Bits
        /// </summary>
        /// <remarks>DSP System Event Status Bits - Status Register - (3 fields with one word each) - To-ClearMask field.</remarks>
        /// <param name="toClearMask">Mask for what to clear in the status register.</param>
        public void ClearDspEvents(DspEventStatus toClearMask)
        {


            // Bits set in the mask are cleared; bits that are zero are left as they are.
            this.ProcessCommand(
                new DspOpCode(DspOpCode.DspOpCodes.ClearStatusRegister),
                (ushort)toClearMask);
                      
        }

        public ushort[] GetAcquisitionBlock()
        {
            return ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetAcquisitionBlockContents));
        }

        public VectorizedAcquisitionState GetAcquisitionState()
        {
            // Only the first reply word is used; an empty reply throws InvalidOperationException.
            return (VectorizedAcquisitionState)ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.GetAcquisitionState)).First();
        }

        public void CancelAcquisition()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.ClearAcquisitionState));
        }


        /// <summary>
        /// The X/site values and the Z values go out as two separate tables of equal length, site
        /// table first. The size is given as Count * 2, two words per int, and is cast to byte, so
        /// more than 127 entries wraps the size.
        /// </summary>
        public virtual void SetSiteLookupTable(List<Pair<int, int>> siteTable)
        {
            // Write the site table
            // Write the Z table
            ProcessVariableLengthCommand(
                new DspOpCode(DspOpCode.DspOpCodes.WritePositionTable),
                new DataBlockSize((byte)(siteTable.Count * 2)),
                siteTable.Select(p => p.First).ToArray());

            ProcessVariableLengthCommand(
                new DspOpCode(DspOpCode.DspOpCodes.WriteZTable),
                new DataBlockSize((byte)(siteTable.Count * 2)),
                siteTable.Select(p => p.Second).ToArray());
        }

        /// <summary>
        /// Reads count entries from each table and zips them by position. If one reply is shorter,
        /// the result is cut to the shorter length. count above 127 wraps the size byte.
        /// </summary>
        internal virtual List<Pair<int, int>> GetSiteLookupTable(byte count)
        {
            var sites = ReplyHelper.AsIntArray(
                ProcessVariableLengthCommand(
                    new DspOpCode(DspOpCode.DspOpCodes.ReadSiteTable),
                    new DataBlockSize(0, (byte)(count * 2))));

            var zValues = ReplyHelper.AsIntArray(
                ProcessVariableLengthCommand(
                    new DspOpCode(DspOpCode.DspOpCodes.ReadZTable),
                    new DataBlockSize(0, (byte)(count * 2))));

            return sites.Zip(zValues, (site, z)=>new Pair<int,int>(site, z)).ToList();
        }

        internal List<int> GetSites(byte count)
        {
            return ReplyHelper.AsIntArray(
                ProcessVariableLengthCommand(
                    new DspOpCode(DspOpCode.DspOpCodes.ReadSiteTable),
                    new DataBlockSize(0, (byte)(count * 2)))).ToList();
        }

        internal bool CameraReadyForTest()
        {
            return ReplyHelper.AsWord(this.ProcessCommand(
                new DspOpCode(DspOpCode.DspOpCodes.GetCameraReadyForTest)
                )) != 0;
        }

        internal void SetLCTFTriggerForTest(bool enable)
        {
            ushort data = enable ? (ushort)1 : (ushort)0;
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.SetLCTFTriggerForTest), data);
        }

        private const int DspSpiBlockSize = 128;

        public void WriteMemory(byte[] image)
        {
            // Memory operations and write enable must both be on before any block is written, and
            // are turned off in reverse order afterwards. An exception from a block write leaves
            // both enabled.
            EnableSpiMemoryOperations();
            EnableSpiMemoryWrite();
            System.Threading.Thread.Sleep(200);
            int counter = 0;
            // Splits the image into 128-byte blocks by running index; the lambda bumps a captured
            // counter, so it relies on GroupBy enumerating in order and only once. A short last
            // block is padded with 0xFF to a full 128 bytes, e.g. a 300-byte image gives blocks of
            // 128, 128 and 44+84 padding.
            var blocks = image.GroupBy(_ => counter++ / DspSpiBlockSize)
                .Select(g => g.ToArray())
                .Select(block => AddPadding(block, DspSpiBlockSize, 0xFF)).ToList();
            int i = 0;
            foreach (var segment in blocks)
            {
                // The value printed after "0x" is the decimal block index, not a hex address.
                FenteRia.Log.TraceDebug("Writing DSP Segments At Addr 0x{0} of {1}", i, blocks.Count);
                // The block index is sent as a segment number, not a byte address; the device
                // places block i at i * 128. The cast to ushort wraps past 65535 blocks.
                WriteSegment(segment, (ushort)i, default(EndPoint));
                FenteRia.Log.TraceDebug("Done Writing DSP Segments At Addr 0x{0} of {1}", i, blocks.Count);
                ++i;

            }
            System.Threading.Thread.Sleep(200);
            DisableSpiMemoryWrite();
            DisableSpiMemoryOperations();
           
        }

        public byte[] ReadMemory(int size)
        {
            int remaining = size;
            int total = 0;
            List<byte[]> result = new List<byte[]>();
            // Block count rounds up: size 300 reads blocks 0, 1 and 2, taking 128, 128 and 44
            // bytes. Size 0 or less reads nothing and returns an empty array.
            for (ushort i = 0; i * DspSpiBlockSize < size; ++i)
            {
                var nextBlockSize = remaining < DspSpiBlockSize ? remaining : DspSpiBlockSize;
                var segment = ReadSegment(i, nextBlockSize, default(EndPoint));
                result.Add(segment);
                remaining -= nextBlockSize;
                total += nextBlockSize;
                Log.TraceDebug("Read: {0} bytes Seg Count: {1} Addr: 0x{2} Remain: {3}", nextBlockSize, i, i*DspSpiBlockSize, remaining);
            
                
            }
           
            Log.TraceDebug("Total Read: {0}", total);
            return result.SelectMany(s => s).ToArray();
           
        }

        private void EnableSpiMemoryOperations()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.EnableSpiMemoryOperations));
        }

        private void DisableSpiMemoryOperations()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.DisableSpiMemoryOperations));
        }

        private void DisableSpiMemoryWrite()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.DisableSpiMemoryWrite));
        }

        private void EnableSpiMemoryWrite()
        {
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.EnableSpiMemoryWrite));
        }

        private void WriteSegment(byte[] segment, ushort segmentNumber, EndPoint ep)
        {
            // The segment number goes first, followed by the block's bytes packed into words by
            // ReplyHelper.AsWordArray.
            var arguments = (new object[] { segmentNumber}).Concat(ReplyHelper.AsWordArray(segment).Cast<object>()).ToArray();
            ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.WriteSpiMemoryBlock), ep, arguments);
        }

        private byte[] ReadSegment(ushort segmentNumber, int nextBlockSize, EndPoint ep)
        {
            // The device always replies with a whole block; Take trims it to the bytes still
            // wanted, so the result holds exactly size bytes.
            return ReplyHelper.AsByteArray(
                ProcessCommand(new DspOpCode(DspOpCode.DspOpCodes.ReadSpiMemoryBlock), ep, segmentNumber)).Take(nextBlockSize).ToArray();
        }

        /// <summary>
        /// Returns the input unchanged when it already has the target length, otherwise a new array
        /// filled with padValue with the input copied to the front. Input longer than
        /// preferedLength makes BlockCopy throw.
        /// </summary>
        private byte[] AddPadding(byte[] segment, int preferedLength, byte padValue)
        {
            if (segment.Length == preferedLength) return segment;
            var block = new byte[preferedLength];
            block.AssignAll(padValue);
            Buffer.BlockCopy(segment, 0, block, 0, segment.Length);
            return block;
        }

        #endregion

        /// <summary>
        /// Uses the default endpoint for commands that don't target a specific device.
        /// </summary>
        public virtual ushort[] ProcessCommand(IAmADspOpCode opCode, params object[] arguments)
        {
            return ProcessCommand(opCode, default(EndPoint), arguments);
        }

        /// <summary>
        /// Builds the command, runs it synchronously and returns its reply words. Failures surface
        /// as exceptions from the command processor; there is no result code to check.
        /// </summary>
        protected virtual ushort[] ProcessCommand(IAmADspOpCode opCode, EndPoint ep, params object[] arguments)
        {
            var cmd = m_cmdBuilder.MakeCommand(opCode, ep, arguments);
            CommandProcessor.ProcessCommand(cmd);
            return cmd.ReplyData;
        }

        /// <summary>
        /// DataBlockSize is mondatory as it describes the size of the 
        /// outgoing and or incoming data blocks
        /// </summary>
        protected ushort[] ProcessVariableLengthCommand(IAmADspOpCode opCode, DataBlockSize blockSize, int[] values = null)
        {
            // A null values array is passed on as null for read commands, where blockSize alone
            // describes the incoming data.
            var cmd = m_cmdBuilder.MakeCommand(opCode, default(EndPoint), blockSize, values != null ? (values.Cast<object>().ToArray()) : null);
            CommandProcessor.ProcessCommand(cmd);
            return cmd.ReplyData;
        }

    }

}
