using System;
using System.Collections.Generic;
using System.Linq;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Xunit;

namespace Tests
{
    public class ScannerHardwareTests
    {
        // Plays the board's side of the USB link: keeps what was sent and answers each command with
        // its header word, the given reply words and the end-of-message byte.
        private class BoardLink : IUsbConnection
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public ushort[] ReplyWords = new ushort[0];
            public event Action<byte> ByteReceivedEvent;
            public bool IsConnected => true;

            public void Send(IEnumerable<byte> b)
            {
                var bytes = b.ToArray();
                Sent.Add(bytes);
                var reply = new List<byte> { bytes[0], bytes[1] };
                foreach (var w in ReplyWords) { reply.Add((byte)(w >> 8)); reply.Add((byte)w); }
                reply.Add(CommandProcessor.END_OF_MESSAGE_CHAR);
                foreach (var x in reply) ByteReceivedEvent?.Invoke(x);
            }

            public void Send(byte b) => Send(new[] { b });
            public void Push(params byte[] bytes) { foreach (var x in bytes) ByteReceivedEvent?.Invoke(x); }
            public void Disconnect() { }
            public void Reset() { }
            public void Dispose() { }
        }

        [Fact]
        public void DspCommandGoesOnTheWireAsHeaderOpcodeAndBigEndianParameters()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);

                dsp.SetAcquisitionParameters(3, AcquisitionStageMotion.ZStageMoveIncrementOnTrigger, AcquisitionOptions.TriggerLCTF, 0x00012345, -2);
                // Header: chip 0, no reply words, five parameter words plus the opcode word.
                Assert.Equal(new byte[] { 0x00, 0x06, 0x00, 0x23, 0x00, 0x03, 0x00, 0x0A, 0xFF, 0xFE, 0x00, 0x01, 0x23, 0x45 }, link.Sent[0]);

                link.ReplyWords = new ushort[] { 0x0001, 0x86A0 };
                Assert.Equal(100000, dsp.GetIlluminationDuration());
                Assert.Equal(new byte[] { 0x00, 0x21, 0x00, 0x29 }, link.Sent[1]);

                // A reply with a wrong end byte is dropped; the next command is still answered.
                link.Push(0x00, 0x21, 0x00, 0x01, 0x86, 0xA0, 0x00);
                Assert.Equal(100000, dsp.GetIlluminationDuration());
            }
        }

        [Fact]
        public void DspOpcodesCarryTheDocumentedWordCounts()
        {
            Assert.Equal(new DataBlockSize(0, 4), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.GetVersion).Value);
            Assert.Equal(new DataBlockSize(3, 0), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.SetProgressLEDElementDrive).Value);
            Assert.Equal(new DataBlockSize(13, 0), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.SetMultiBandParameters).Value);
            Assert.Equal(new DataBlockSize(0, 17), DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.GetMultiBandParameters).Value);

            // The tables vary in length: no fixed size, so the opcode alone cannot be sent.
            Assert.Null(DspOpCode.DetermineBlockSizeFromOpCode(DspOpCode.DspOpCodes.ReadSiteTable));
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(DspOpCode.DspOpCodes.ReadSiteTable).BlockSize);
        }

        [Fact]
        public void LongBlocksMoveTheirCountsToTheOperationWordAndWrongParameterCountsAreRefused()
        {
            var builder = new CommandBuilder(1);

            // 64 reply words: the header says 0xF plus the send count, the opcode word carries the reply count.
            var read = builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.ReadSpiMemoryBlock), default(EndPoint), (ushort)7);
            Assert.Equal(new ushort[] { 0x01F2, 0x40E0, 0x0007 }, read.Contents);

            // 65 parameter words: the header says 0xF, the opcode word carries the data word count.
            var write = builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.WriteSpiMemoryBlock), default(EndPoint), new ushort[65]);
            Assert.Equal(new ushort[] { 0x010F, 0x42C0 }, write.Contents.Take(2));

            // A parameter count other than the opcode's is refused.
            Assert.Throws<ArgumentException>(() => builder.MakeCommand(new DspOpCode(DspOpCode.DspOpCodes.SetIlluminationMask), default(EndPoint), 1, 2));
        }
            [Fact]
        public void PmdAxisCommandsCarryChipAndAxisAndTheVersionReplyIsSplitIntoFields()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var axis = new MotionAxisController(new EndPoint { ChipID = 1, AxisID = 2 }, cp);

                axis.ActualPosition = -2;
                Assert.Equal(new byte[] { 0x01, 0x03, 0x02, 77, 0xFF, 0xFF, 0xFF, 0xFE }, link.Sent[0]);
                // Clearing an event sends every other bit set.
                axis.ResetEventStatus(PMDEventMask.MotionComplete);
                Assert.Equal(new byte[] { 0x01, 0x02, 0x02, 52, 0xFF, 0xFE }, link.Sent[1]);

                link.ReplyWords = new ushort[] { 0x1334, 0x5678 };
                Assert.EndsWith(": 1.BrushlessServo.3.4.86.7.8", axis.GetVersionString());
            }
        }

        [Fact]
        public void MultiBandSettingsArePackedIntoThirteenWordsAndTheReplyIsScaledBack()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);
                var bands = new List<MultiBandSettingsItem>
                {
                    new MultiBandSettingsItem { ZOffsetCountsX2 = -2, ExposureMicroseconds = 0x00012345, LEDSelectionBits = IlluminationSource.FLExcitationBand1 },
                    new MultiBandSettingsItem { ZOffsetCountsX2 = 5, ExposureMicroseconds = 500, LEDSelectionBits = IlluminationSource.LabelRed | IlluminationSource.FLExcitationBand2 },
                };

                dsp.SetMultiBandParameters(bands);
                // Count, offsets as bytes two to a word, LED low bytes two to a word, then four exposures
                // high word first; the two unused slots are zero.
                var words = link.Sent[0].Skip(4).ToArray().AsWordArray();
                Assert.Equal(new ushort[] { 2, 0xFE05, 0x0000, 0x0204, 0x0000, 0x0001, 0x2345, 0x0000, 500, 0, 0, 0, 0 }, words);
                Assert.Throws<ArgumentOutOfRangeException>(() => dsp.SetMultiBandParameters(Enumerable.Repeat(new MultiBandSettingsItem(), 5).ToList()));

                // The reply gives offsets at twice the scale and exposures in ticks of 1/50 microsecond.
                link.ReplyWords = new ushort[] { 2, 7, unchecked((ushort)-7), 0, 0, 0x0104, 0x0001, 0, 0, 0, 25000, 0x0001, 0x0000, 0, 0, 0, 0 };
                var read = dsp.GetMultiBandParameters();
                Assert.Equal(new sbyte[] { 3, -3 }, read.Select(b => b.ZOffsetCountsX2));
                Assert.Equal(new[] { 500, 65536 / 50 }, read.Select(b => b.ExposureMicroseconds));
                Assert.Equal(IlluminationSource.LabelRed | IlluminationSource.FLExcitationBand2, read[0].LEDSelectionBits);

                link.ReplyWords[0] = 5;
                Assert.Throws<ArgumentException>(() => dsp.GetMultiBandParameters());
            }
        }

        [Fact]
        public void DspMemoryIsWrittenInPaddedNumberedBlocksAndReadBackToTheAskedSize()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);
                var image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

                dsp.WriteMemory(image);
                // Enable operations and writes, three blocks, then disable both.
                var blocks = link.Sent.Skip(2).Take(3).Select(b => b.Skip(4).ToArray()).ToList();
                Assert.Equal(7, link.Sent.Count);
                Assert.Equal(new[] { 0, 1, 2 }, blocks.Select(b => (b[0] << 8) | b[1]));
                Assert.Equal(image.Skip(256), blocks[2].Skip(2).Take(44));
                Assert.All(blocks[2].Skip(2 + 44), b => Assert.Equal(0xFF, b));
                Assert.Equal(128, blocks[2].Length - 2);

                // Each read returns a whole block of 64 words; the last is cut to the remaining bytes.
                link.Sent.Clear();
                link.ReplyWords = Enumerable.Range(0, 64).Select(i => (ushort)(i * 0x0202 + 0x0001)).ToArray();
                var read = dsp.ReadMemory(300);
                Assert.Equal(300, read.Length);
                Assert.Equal(new[] { 0, 1, 2 }, link.Sent.Select(b => (b[4] << 8) | b[5]));
                Assert.Equal(link.ReplyWords.AsByteArray().Take(44), read.Skip(256));
            }
        }

        [Theory]
        [InlineData(15625, 262144, 67, 1125)]
        [InlineData(3906, 65531, 16, 281)]
        public void PmdUnitsAreScaledByTheChipCycleTime(long value, int velocity, uint acceleration, uint jerk)
        {
            Assert.Equal(velocity, PMDUtils.PMDConvertVelocity(value));
            Assert.Equal(acceleration, PMDUtils.PMDConvertAcceleration(value));
            Assert.Equal(jerk, PMDUtils.PMDConvertJerk(value));
        }

        [Theory]
        [InlineData(PMDEventMask.CurrentFoldback | PMDEventMask.MotionComplete, true)]
        [InlineData(PMDEventMask.CommutationError, true)]
        [InlineData(PMDEventMask.MotionComplete | PMDEventMask.InPositiveLimit | PMDEventMask.MotionError, false)]
        public void OnlyDriveAndInstructionFaultsStopAnAxis(PMDEventMask mask, bool throws)
        {
            var ex = Record.Exception(() => PMDUtils.HandleErrors(null, mask));
            Assert.Equal(throws, ex is MotionAxisException);
            Assert.Equal(throws, ex != null);
        }

        private static int Op(byte[] message) => message[3];
        private static ushort Word(byte[] message, int index) => (ushort)((message[4 + 2 * index] << 8) | message[5 + 2 * index]);

        [Fact]
        public void TriggerSettingsAreSentOnlyWhenChangedAndTheSiteTableLeavesOutSiteZero()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var tm = new Scanner.Hardware.Impl.TriggerManager(new Dictionary<StageAxis, int> { { StageAxis.X, 1 }, { StageAxis.Y, 1 }, { StageAxis.Z, 2 } }, 8000);
                tm.AttachConnection(new DspController(cp));
                var sites = new List<FenteRia.Pair<int, int>> { new FenteRia.Pair<int, int>(10, 100), new FenteRia.Pair<int, int>(20, 200), new FenteRia.Pair<int, int>(30, 300) };

                tm.ConfigureXZSeries(sites);
                // Position and Z tables hold sites 1 and 2; the trigger count still counts site 0.
                Assert.Equal(new[] { 0xC1, 0xC2, 0x23, 0x2E }, link.Sent.Select(Op));
                Assert.Equal(new ushort[] { 0, 20, 0, 30 }, Enumerable.Range(0, 4).Select(k => Word(link.Sent[0], k)));
                Assert.Equal(new ushort[] { 0, 200, 0, 300 }, Enumerable.Range(0, 4).Select(k => Word(link.Sent[1], k)));
                Assert.Equal(new ushort[] { 3, (ushort)AcquisitionStageMotion.XZTableIteration }, new[] { Word(link.Sent[2], 0), Word(link.Sent[2], 1) });
                Assert.Equal(8000, (Word(link.Sent[3], 0) << 16) | Word(link.Sent[3], 1));

                // The same series again rewrites only the tables.
                link.Sent.Clear();
                tm.ConfigureXZSeries(sites);
                Assert.Equal(new[] { 0xC1, 0xC2 }, link.Sent.Select(Op));

                // The LCTF settle replaces the readout when it is longer.
                link.Sent.Clear();
                tm.ConfigureLCTFTrigger(2, false, 12.5f);
                Assert.Equal(new[] { 0x23, 0x2E }, link.Sent.Select(Op));
                Assert.Equal(12500, (Word(link.Sent[1], 0) << 16) | Word(link.Sent[1], 1));

                // Recorded positions exist only for the configured triggers; bad counts and steps send nothing.
                link.Sent.Clear();
                link.ReplyWords = new ushort[] { 0, 5 };
                Assert.Equal(5, tm.GetTriggeredX(1));
                Assert.Throws<ArgumentOutOfRangeException>(() => tm.GetTriggeredX(2));
                Assert.Throws<ArgumentOutOfRangeException>(() => tm.ConfigureZSeriesTrigger(128, 0, 10));
                Assert.Throws<ArgumentOutOfRangeException>(() => tm.ConfigureZSeriesTrigger(5, 0, 40000));
                Assert.Equal(new[] { 0x31 }, link.Sent.Select(Op));
            }
        }

        [Fact]
        public void SwitchingLightSourcesKeepsTheOtherSourcesAndTheLampFlagGatesFluorescence()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var im = new Scanner.Hardware.Impl.IlluminationManager();
                im.AttachConnection(new DspController(cp));
                im.ConfigureBands(new List<LEDBand> { new LEDBand { Name = "a", Mask = IlluminationSource.FLExcitationBand0 }, new LEDBand { Name = "b", Mask = IlluminationSource.FLExcitationBand2 } });
                Func<ushort[]> sent = () => link.Sent.Select(m => Word(m, 0)).ToArray();

                // Sources first, then the mask; a label colour replaces the previous one.
                im.Source = Scanner.Hardware.Impl.IlluminationManager.LightSource.Label_Green;
                im.Source = Scanner.Hardware.Impl.IlluminationManager.LightSource.Label_Red;
                Assert.Equal(new[] { 0x10, 0x17, 0x10, 0x17 }, link.Sent.Select(Op));
                Assert.Equal(new ushort[] { (ushort)(IlluminationSource.AlwaysOn | IlluminationSource.LabelGreen), (ushort)IlluminationMask.LABEL,
                    (ushort)(IlluminationSource.AlwaysOn | IlluminationSource.LabelRed), (ushort)IlluminationMask.LABEL }, sent());

                // FL bands switch without touching the label; bands not named go off.
                link.Sent.Clear();
                im.SelectFlLampBands(new[] { im.Bands[1] });
                im.SelectFlLampBands(new LEDBand[0]);
                Assert.Equal(new ushort[] { (ushort)(IlluminationSource.AlwaysOn | IlluminationSource.LabelRed | IlluminationSource.FLExcitationBand2),
                    (ushort)(IlluminationSource.AlwaysOn | IlluminationSource.LabelRed) }, sent());
                Assert.Throws<ArgumentException>(() => im.SelectFlLampBands(new[] { new LEDBand { Name = "a", Mask = IlluminationSource.FLExcitationBand0 } }));

                // The FL mask opens only while the lamp is enabled; the same source again sends nothing.
                link.Sent.Clear();
                im.Source = Scanner.Hardware.Impl.IlluminationManager.LightSource.FluorescenceLamp;
                im.Source = Scanner.Hardware.Impl.IlluminationManager.LightSource.FluorescenceLamp;
                im.FlLampEnabled = true;
                Assert.Equal((ushort)IlluminationMask.None, sent()[1]);
                Assert.Equal(4, link.Sent.Count);
                Assert.Equal((ushort)IlluminationMask.FL, sent()[3]);
                Assert.Throws<ArgumentException>(() => im.Source = Scanner.Hardware.Impl.IlluminationManager.LightSource.Unknown);
            }
        }

        [Theory]
        [InlineData(0.0215f, 21, true)]
        [InlineData(5000f, 5000000, true)]
        [InlineData(0.02f, 0, false)]
        [InlineData(5000.5f, 0, false)]
        public void ExposureIsSentInWholeMicrosecondsWithinItsLegalRange(float ms, int microseconds, bool legal)
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var im = new Scanner.Hardware.Impl.IlluminationManager();
                im.AttachConnection(new DspController(cp));
                var ex = Record.Exception(() => im.ExposureMs = ms);
                Assert.Equal(legal, ex == null);
                Assert.Equal(legal ? 1 : 0, link.Sent.Count);
                if (legal) Assert.Equal(microseconds, (Word(link.Sent[0], 0) << 16) | Word(link.Sent[0], 1));
            }
        }

        [Theory]
        [InlineData(2, 0, 3, 2, 1, 4, true)]
        [InlineData(1, 9, 5, 1, 10, 5, true)]
        [InlineData(1, 10, 5, 1, 9, 5, false)]
        [InlineData(2, 0, 5, 2, 0, 5, false)]
        public void FirmwareIsOlderWhenEitherPartIsBehind(int ma, int mi, int fpga, int oma, int omi, int ofpga, bool older)
        {
            Assert.Equal(older, new FirmwareVersion((ushort)ma, (ushort)mi, (ushort)fpga).AnyVersionOlderThan(new FirmwareVersion((ushort)oma, (ushort)omi, (ushort)ofpga)));
        }

        [Fact]
        public void TheAcquisitionBlockIsReadWholeSoAStalledSequenceCanBeDiagnosed()
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var tm = new Scanner.Hardware.Impl.TriggerManager(new Dictionary<StageAxis, int> { { StageAxis.X, 1 }, { StageAxis.Y, 1 }, { StageAxis.Z, 2 } }, 8000);
                tm.AttachConnection(new DspController(cp));
                // Count, index, state, four flags, motion, Z position (32 bits), Z step, Z start (32 bits).
                link.ReplyWords = new ushort[] { 5, 3, (ushort)Scanner.Acquisition.VectorizedAcquisitionState.Busy, 0, 1, 0, 1,
                    (ushort)AcquisitionStageMotion.XZTableIteration, 0xFFFF, 0xFFF6, 0xFFFE, 0x0001, 0x0002 };

                var state = new TriggeredAcquisitionState(tm.GetAcquisitionBlock());
                Assert.Equal(new[] { 5, 3 }, new[] { state.ImageCount, state.ImageIndex });
                Assert.Equal(Scanner.Acquisition.VectorizedAcquisitionState.Busy, state.State);
                Assert.Equal(new[] { -10, -2, 0x00010002 }, new[] { state.ZCurrentPositionCounts, state.ZStepCounts, state.ZStartPositionCounts });
            }
        }

        // A DSP link on which every command fails, as a dropped USB link does.
        private class DeadDsp : DspController
        {
            public override ushort[] ProcessCommand(IAmADspOpCode opCode, params object[] arguments) => throw new CommandProcessor.TimeoutException("no reply", 0);
        }

        [Fact]
        public void ATriggerThatCannotReachTheCameraIsReportedToTheCaller()
        {
            var tm = new Scanner.Hardware.Impl.TriggerManager(new Dictionary<StageAxis, int> { { StageAxis.X, 1 }, { StageAxis.Y, 1 }, { StageAxis.Z, 2 } }, 8000);
            tm.AttachConnection(new DeadDsp());
            Assert.Throws<CommandProcessor.TimeoutException>(() => tm.TriggerCamera());
        }

        // A Z stage whose stored nominal focus is chosen and whose focus counts can be read.
        private class CalibratedZ : Lego.Hardware.ZStage
        {
            public CalibratedZ(double mm) { NominalFocusMmFromIndex = mm; }
            public int NominalFocusCounts => m_nominalFocusCounts;
        }

        [Fact]
        public void ReloadedZCalibrationPutsNominalFocusAtItsEncoderCounts()
        {
            var path = System.IO.Path.GetTempFileName();
            try
            {
                Mango.Serialization.Serializer.SerializeToFile(path, new CalibratedZ(9.5), "Z");
                var loaded = new CalibratedZ(0);
                Mango.Serialization.Serializer.DeserializeFromFile(path, loaded, "Z");
                // 9.5 mm at 20000 counts a millimetre, on the side opposite the millimetres.
                Assert.Equal(new[] { 9.5, -190000 }, new[] { loaded.NominalFocusMmFromIndex, loaded.NominalFocusCounts });
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        // A camera whose every pixel reads a dark level of 100 plus a fixed rate per millisecond.
        private class LinearSensor : Dralaren.Acquisition.ITriggeredImagingSensor
        {
            public double CountsPerMs;
            public List<float> Exposures = new List<float>();
            public FenteRia.Range<float> ExposureTimeRange => new FenteRia.Range<float>(0.5f, 1000f);
            public float NominalDarkSignal(byte binning, byte gain, byte bitDepth) => 100;
            public void Acquire(float exposureMs, Mango.Data.CameraSettings settings, ref ushort[,] image)
            {
                Exposures.Add(exposureMs);
                image = new ushort[64, 64];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                        image[y, x] = (ushort)Math.Min(settings.MaxSignalLevel, 100 + CountsPerMs * exposureMs);
            }
            public float MaxTriggerInDelayMs => throw new NotSupportedException();
            public float MaxTriggerOutDelayMs => throw new NotSupportedException();
            public event Action<float> ExposureTimeChangedEvent { add { } remove { } }
            public event Action RequestTriggerEvent { add { } remove { } }
            public void ConfigureTriggerIn(Dralaren.Acquisition.TriggerInType type, float delayMs) => throw new NotSupportedException();
            public void ConfigureTriggerOut(Dralaren.Acquisition.TriggerOutType type, float delayMs) => throw new NotSupportedException();
            public void AcquireMultipleFrames(float expMs, Mango.Data.CameraSettings settings, int frameCount) => throw new NotSupportedException();
            public IntPtr GetNextFrame() => throw new NotSupportedException();
            public List<byte> AvailableBinSizes => throw new NotSupportedException();
            public List<byte> AvailableBitDepths => throw new NotSupportedException();
            public List<byte> AvailableGains => throw new NotSupportedException();
            public FenteRia.Range<ushort> AvailableOffsetRange => throw new NotSupportedException();
            public Mango.Data.CameraDescription Description => throw new NotSupportedException();
            public Mango.Data.CameraApiVersion ApiVersion => throw new NotSupportedException();
            public bool HasTemperatureSensor => false;
            public Mango.Data.PixelInformation PixelInfo => throw new NotSupportedException();
            public bool IsConnected => true;
            public List<Mango.Data.CameraDescription> GetAvailableCameras() => throw new NotSupportedException();
            public void Connect(int isNumber) { }
            public void Disconnect() { }
            public void ValidateConnection() { }
            public void PrepareToAcquire() { }
            public void PutSettingsToCamera(float exposureMs, Mango.Data.CameraSettings settings) => throw new NotSupportedException();
            public void Acquire(float exposureMs, Mango.Data.CameraSettings settings, ref byte[,] image) => throw new NotSupportedException();
            public void CancelAcquire() { }
            public void EnableTriggerOut(bool isEnabled) { }
            public void WaitForLastExposureComplete(int timeoutMs) { }
            public float ExpectedReadNoise(byte binning, byte gain, byte bitDepth) => 0;
            public ushort RecommendedOffset(byte binning, byte gain) => 0;
            public float ReadTemperature() => 0;
            public void Dispose() { }
        }

        [Theory]
        [InlineData(20, 1f, 97.375f, 39.8f, null)]  // first bright-enough shot (1, 2.5, 6.3, 15.8, 39.8 ms) scaled to half of full scale
        [InlineData(20, 2f, 97.375f, 60.5f, null)]  // a shot below 25 x the minimum (37.6 ms) is checked once more at the geometric mean
        [InlineData(10, 1f, 0f, 0f, Dralaren.Acquisition.Instrument.ErrorCode.FocusFailed)]
        [InlineData(1e6, 1f, 0f, 0f, Dralaren.Acquisition.Instrument.ErrorCode.FocusSaturatedAtMinimalExposure)]
        public void AutoExposureScalesTheFirstBrightEnoughShotToTheTargetAboveDark(double countsPerMs, float minMs, float expected, float lastShotMs, Dralaren.Acquisition.Instrument.ErrorCode? error)
        {
            var link = new BoardLink();
            using (var cp = new CommandProcessor(0, 2))
            {
                cp.ConnectForTest(link);
                var dsp = new DspController(cp);
                var im = new Scanner.Hardware.Impl.IlluminationManager();
                im.AttachConnection(dsp);
                var tm = new Scanner.Hardware.Impl.TriggerManager(new Dictionary<StageAxis, int> { { StageAxis.X, 1 }, { StageAxis.Y, 1 }, { StageAxis.Z, 2 } }, 8000);
                tm.AttachConnection(dsp);
                var sensor = new LinearSensor { CountsPerMs = countsPerMs };
                var settings = new Mango.Data.CameraSettings { Bits = 12, Binning = 1 };
                var helper = new Scanner.Hardware.Impl.AutoExposeHelper(null, im, tm, sensor, Scanner.Hardware.Impl.IlluminationManager.LightSource.BrightFieldLamp, 0.9995, 0.5, settings, 1, false);

                float found = 0;
                var ex = Record.Exception(() => found = helper.FindBestExposure(new FenteRia.Range<float>(minMs, 100f), false));
                Assert.Equal(error, (ex as Dralaren.Acquisition.InstrumentException)?.ErrorCode);
                if (error != null) return;
                Assert.Null(ex);
                Assert.Equal(expected, found, 0.25);
                Assert.Equal(lastShotMs, sensor.Exposures.Last(), 0.1);
                // The light pulse is set to the length of every shot, the last one too.
                var pulse = link.Sent.Last(m => Op(m) == 0x16);
                Assert.Equal(lastShotMs * 1000, (Word(pulse, 0) << 16) | Word(pulse, 1), 100.0);
            }
        }
    }
}
