using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dralaren.Acquisition;
using System.Linq;
using System.Threading;
using FenteRia;
using Lego.Acquisition;
using Mango.Data;
using Scanner.Data;
using Scanner.Hardware;
using Xunit;

namespace Tests
{
    [Collection("ConfigUtils")]
    public class LegoAcquisitionTests
    {
        // Job: read the flow-cell carrier and tray barcodes into carrier ID, cell number, checksum and tray type.
        [Fact]
        public void FlowCellBarcodes_ValidLabels_AreSplitIntoTheirFields()
        {
            var codes = new FlowCellBarcodes(2, "UPGROMANIA", "123427");
            Assert.True(codes.ValidCarrierBarcode);
            Assert.Equal("1234", codes.CarrierID);
            Assert.Equal("2", codes.CellNumber);
            Assert.Equal("7", codes.Checksum);
            Assert.Equal(TrayType.SampleTray, codes.TrayTypeOf);
            Assert.Equal(TrayType.BlockingTray, new FlowCellBarcodes(1, "ANORMOG", "").TrayTypeOf);
        }

        [Theory]
        [InlineData("12341")]    // too short
        [InlineData("123437")]   // cell digit neither 1 nor 2
        [InlineData("12A417")]   // not all digits
        public void FlowCellBarcodes_InvalidCarrierCode_GivesNoFields(string carrier)
        {
            var codes = new FlowCellBarcodes(1, "upgromania", carrier);
            Assert.False(codes.ValidCarrierBarcode);
            Assert.Equal("", codes.CarrierID);
            Assert.Equal("", codes.CellNumber);
            Assert.Equal("", codes.Checksum);
            Assert.Equal(TrayType.Unknown, codes.TrayTypeOf);
        }

        // Camera side of the live view: hands out numbered frames, or throws a dropped frame when told to.
        private class FrameSource : ILiveViewTaker<ushort[,]>
        {
            public int Taken, Setups, Calls, DropCall;
            public bool DropFrames, Recover;
            public InstrumentConfiguration InstrumentConfiguration => null;
            public void SetupForAcquisition() => Interlocked.Increment(ref Setups);
            public ushort[,] AcquireAtCurrentLocation()
            {
                if (DropFrames || Interlocked.Increment(ref Calls) == DropCall) throw new ImagingSensorDroppedFrameException("dropped", 1);
                var n = Interlocked.Increment(ref Taken);
                return new ushort[,] { { (ushort)n } };
            }
            public bool RecoverAfterDroppedFrame(ImagingSensorDroppedFrameException e) => Recover;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        // Job: the live view streams camera frames, in order, to its subscribers until stopped.
        [Fact]
        public void LegoMonoStream_DeliversFramesInOrderUntilStopped()
        {
            var source = new FrameSource();
            var stream = new LegoMonoStream(null, new ManualResetEvent(true), source);
            var frames = new ConcurrentQueue<ushort>();
            stream.FrameUpdatedEvent += f => frames.Enqueue(f[0, 0]);
            stream.SetupForAcquisition();
            stream.Start();
            Assert.True(WaitFor(() => frames.Count >= 3));
            stream.RequestStop();
            stream.WaitForStopComplete();
            Assert.Equal(1, source.Setups);
            Assert.Equal(new ushort[] { 1, 2, 3 }, frames.Take(3));
        }

        // A dropped frame the camera cannot recover from ends the stream by itself.
        [Fact]
        public void LegoMonoStream_UnrecoveredDroppedFrame_StopsTheStream()
        {
            var source = new FrameSource { DropFrames = true, Recover = false };
            var stream = new LegoMonoStream(null, new ManualResetEvent(true), source);
            stream.Start();
            var stopped = new Thread(stream.WaitForStopComplete);
            stopped.Start();
            Assert.True(stopped.Join(5000));
        }

        // Turning the live view off after the stream ended by itself (unrecovered dropped frame):
        // the stop request and the wait for the stop return.
        [Fact]
        public void LegoMonoStream_StopAfterTheStreamEndedByItself_Returns()
        {
            var source = new FrameSource { DropFrames = true, Recover = false };
            var stream = new LegoMonoStream(null, new ManualResetEvent(true), source);
            stream.Start();
            stream.WaitForStopComplete();
            stream.RequestStop();
            var stopped = new Thread(stream.WaitForStopComplete) { IsBackground = true };
            stopped.Start();
            Assert.True(stopped.Join(5000));
        }

        // Job: a Codex scan task with no acquisition passes through untouched.
        [Fact]
        public void CodexScanAcquirer_PassesNoAcquisitionTasks()
        {
            var image = new RgbImageWithExtent { Image = new byte[1, 1, 3], Extent = new RectangleD(0, 0, 1, 1) };
            var mask = new MonoImageWithExtent<byte> { Image = new byte[1, 1], Extent = new RectangleD(0, 0, 1, 1) };
            var overview = new SlideOverview(image, image, "id", true);
            var acquirer = new CodexScanAcquirer(null, null, new ArrayPool<byte>(), mask, overview);
            var task = new TaskItem { Task = TaskType.eNoAcquisition };
            acquirer.SetupForProcessing(task);
            acquirer.Process(CancellationToken.None, 100);
            Assert.Equal(TaskItemBase.Completion.SuccessNoImages, task.CompletionStatus);
        }

        // A dropped frame the camera recovers from sets the camera up again and the stream goes on.
        [Fact]
        public void LegoMonoStream_RecoveredDroppedFrame_SetsUpAgainAndKeepsStreaming()
        {
            var source = new FrameSource { Recover = true, DropCall = 2 };
            var stream = new LegoMonoStream(null, new ManualResetEvent(true), source);
            var frames = new ConcurrentQueue<ushort>();
            stream.FrameUpdatedEvent += f => frames.Enqueue(f[0, 0]);
            stream.Start();
            Assert.True(WaitFor(() => frames.Contains((ushort)3)));
            stream.RequestStop();
            stream.WaitForStopComplete();
            Assert.Equal(1, source.Setups);
        }

        // A Codex scan needs the tissue overview, the label and the sample mask.
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void CodexScanAcquirer_MissingOverviewOrMask_IsRefused(bool withOverview, bool withMask)
        {
            var image = new RgbImageWithExtent { Image = new byte[1, 1, 3], Extent = new RectangleD(0, 0, 1, 1) };
            var mask = withMask ? new MonoImageWithExtent<byte> { Image = new byte[1, 1], Extent = new RectangleD(0, 0, 1, 1) } : null;
            var overview = new SlideOverview(image, withOverview ? image : null, "id", true);
            Assert.Throws<ArgumentNullException>(() => new CodexScanAcquirer(null, null, new ArrayPool<byte>(), mask, overview));
        }
    


        // A Codex scan goes to the region of its slot (first carrier-slot region + slot); a fault
        // there marks the task failed with the fault's message and is passed on.
        [Fact]
        public void CodexScanAcquirer_FaultDuringScan_MarksTheTaskFailed()
        {
            var moved = new List<int>();
            var regions = new[] { StageRegionType.UserSlide, StageRegionType.eCarrierSlotContainingSlide, StageRegionType.eCarrierSlotContainingSlide, StageRegionType.eCarrierSlotContainingSlide }
                .Select(t => new StageRegion { Type = t }).ToArray();
            var stage = Device<IStageInfo>.Make(("get_Regions", a => regions));
            var scanner = Device<ILegoSlideScanner>.Make(("get_StageInfo", a => stage),
                ("MoveToRegionCenter", a => { moved.Add((int)a[0]); throw new InvalidOperationException("stage jammed"); }));
            var image = new RgbImageWithExtent { Image = new byte[1, 1, 3], Extent = new RectangleD(0, 0, 1, 1) };
            var mask = new MonoImageWithExtent<byte> { Image = new byte[1, 1], Extent = new RectangleD(0, 0, 1, 1) };
            var acquirer = new CodexScanAcquirer(scanner, null, new ArrayPool<byte>(), mask, new SlideOverview(image, image, "id", true));
            var task = new TaskItem { Task = TaskType.ScanOnly, Location = new SlideLocation(0, 2) };
            acquirer.SetupForProcessing(task);

            Assert.Throws<InvalidOperationException>(() => acquirer.Process(CancellationToken.None, 100));
            Assert.Equal(new[] { 3 }, moved.ToArray());
            Assert.Equal(TaskItemBase.Completion.Failure, task.CompletionStatus);
            Assert.Equal("stage jammed", task.ErrorMsg);
        }

        // This scanner refuses multispectral snapshots; the refusal still puts the FL shutter and
        // the stage back as they were before the snapshot.
        [Fact]
        public void SnapshotTaker_MsiSnapshot_IsRefusedAndRestoresShutterAndStage()
        {
            var shutter = new List<ShutterState>();
            var moves = new List<PointD_3D>();
            var start = new PointD_3D(new PointD(1000, 2000), 50);
            var scope = Device<IMicroscopeInfo>.Make(("get_FLShutterState", a => ShutterState.Closed));
            var stage = Device<IStageInfo>.Make(("get_CurrentPosition", a => start));
            var truck = Device<ITunableFilterTruck>.Make(("get_TunableFilterPosition", a => default(TunableFilterPosition)));
            var scanner = Device<ILegoSlideScanner>.Make(("get_ScopeInfo", a => scope), ("get_StageInfo", a => stage),
                ("get_TunableFilterTruckInfo", a => truck), ("SetFLShutterState", a => { shutter.Add((ShutterState)a[0]); return null; }),
                ("SelectFLLedPower", a => null), ("MoveToXYZ", a => { moves.Add((PointD_3D)a[0]); return null; }),
                ("Get_MPP", a => new SizeD(0.5, 0.5)), ("get_CorrectedSensorPatchSize", a => new System.Drawing.Size(100, 100)));
            var resolution = new AcqResolution("20x", 20f, 1);
            var task = new SnapshotTaskItem { Task = TaskType.AcquireMsiRegionsOnly, StudyName = "study", SlideId = "slide", SequenceNumber = 1, Protocol = new Protocol("p", EImagingMode.im_Fluorescence, resolution, resolution) };
            var taker = new SnapshotTaker(scanner, task, "DAPI", new ArrayPool<byte>());

            Assert.Throws<NotSupportedException>(() => taker.Process(CancellationToken.None, 100));
            Assert.False(taker.SnapshotTaken);
            Assert.Equal(new[] { ShutterState.Open, ShutterState.Closed }, shutter.ToArray());
            Assert.Equal(new[] { start }, moves.ToArray());
        }
    }

    // Test device (scanner, stage, scope): answers only the members a test names; any other call fails
    // the test. The 010 and 025 tests use it.
    internal class Device<T> : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> m_answers = new Dictionary<string, Func<object[], object>>();
        private Device() : base(typeof(T)) { }
        public static T Make(params (string member, Func<object[], object> answer)[] answers)
        {
            var device = new Device<T>();
            foreach (var a in answers) device.m_answers[a.member] = a.answer;
            return (T)device.GetTransparentProxy();
        }
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                if (!m_answers.TryGetValue(call.MethodName, out var answer)) throw new NotSupportedException("unexpected call " + call.MethodName);
                return new ReturnMessage(answer(call.InArgs), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e) { return new ReturnMessage(e, call); }
        }
    }
}
