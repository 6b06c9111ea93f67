using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Dralaren.Acquisition;
using FenteRia;
using FTD2XX_NET;
using Mango.Data;
using Mango.Serialization;
using Xunit;

namespace Tests
{
    public class DralarenAcquisitionTests
    {
        // Log first (loading NLog) so FenteRia's type registry does not scan while NLog loads.
        static DralarenAcquisitionTests() => Log.TraceInformation("acquisition tests");

        // A turret holding the given objectives in position order, kept in memory only.
        private class Turret : ObjectiveStore
        {
            public Turret(params Objective[] mounted)
            {
                DisableSaveForTesting = true;
                foreach (var o in mounted) AddItem(o);
                ItemsInTurret = mounted;
            }
        }

        // A simulated scope whose front panel can report changes, as scope hardware does.
        private class PanelScope : SimulatedScope
        {
            public PanelScope() : base(new Range<int>(0, 4095)) { }
            public void Report(ScopeNotification n) => FireUserChangedScopeEvent(n);
        }

        private static SimulatedStage StageWithSlide(Point origin, Rectangle userLimits)
        {
            var stage = new SimulatedStage(SlideOrientation.Landscape);
            stage.SetRegionWithOrigins(new List<StageRegionWithOrigin>
            {
                new StageRegionWithOrigin
                {
                    RegionStageOrigin = origin,
                    StageRegion = new StageRegion { Type = StageRegionType.Slide, UserLimits = userLimits },
                },
            });
            return stage;
        }

        [Fact]
        public void SimulatedScope_ChangesObjectiveAndLamp_AndFollowsPanelNotifications()
        {
            var x10 = new Objective("10x", 10f);
            var x20 = new Objective("20x", 20f);
            var scope = new PanelScope { ObjectiveStore = new Turret(x10, x20) };

            scope.SelectObjective(scope.GetObjectiveByName("20x"));
            scope.SetTransLampOn(LampState.On);
            Assert.Same(x20, scope.CurrentObjective);
            Assert.Equal(LampState.On, scope.TransLampState);

            var seen = new List<ScopeNotification>();
            scope.UserChangedScopeEvent += seen.Add;
            scope.Report(new ScopeNotification(ScopeNotification.NotificationType.ObjectiveChanged, x10));
            scope.Report(new ScopeNotification(ScopeNotification.NotificationType.ImagingModeChanged, EImagingMode.im_Fluorescence));
            scope.Report(new ScopeNotification(ScopeNotification.NotificationType.ShutterChanged, ShutterState.Open));

            Assert.Equal(3, seen.Count);
            Assert.Same(x10, scope.CurrentObjective);
            Assert.Equal(LampState.Off, scope.TransLampState);
            Assert.Equal(ShutterState.Open, scope.FLShutterState);
        }

        [Fact]
        public void Scope_RejectsUnmountedObjectiveAndUnknownShutterState()
        {
            var scope = new PanelScope { ObjectiveStore = new Turret(new Objective("10x", 10f)) };
            Assert.Throws<ConfigurationException>(() => scope.GetObjectiveByName("40x"));
            Assert.Throws<ConfigurationException>(() => scope.SelectObjective(new Objective("40x", 40f)));
            Assert.Throws<ArgumentException>(() => scope.SetFLShutterState(ShutterState.Unknown));
            Assert.Equal(ShutterState.Unknown, scope.FLShutterState);
        }

        [Fact]
        public void SimulatedStage_MovesInsideLimits_RefusesOutside_AndSavesLoadsRegions()
        {
            var stage = StageWithSlide(new Point(1000, 2000), new Rectangle(0, 0, 25000, 75000));

            stage.MoveToXY(new PointD(500, 700));
            Assert.Equal(500, stage.CurrentPosition.X, 6);
            Assert.Equal(700, stage.CurrentPosition.Y, 6);

            Assert.Throws<ArgumentOutOfRangeException>(() => stage.MoveToXY(new PointD(-10, 700)));
            Assert.Throws<ArgumentOutOfRangeException>(() => stage.MoveToXY(new PointD(500, 75001)));
            Assert.Equal(500, stage.CurrentPosition.X, 6);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".stage.xml");
            try
            {
                stage.SaveToFile(path);
                var loaded = new SimulatedStage(SlideOrientation.Landscape);
                Serializer.DeserializeFromFile(path, loaded, "Stage");
                var region = loaded.StageRegionsWithOrigins.Single();
                Assert.Equal(new Point(1000, 2000), region.RegionStageOrigin);
                Assert.Equal(new Rectangle(0, 0, 25000, 75000), region.StageRegion.UserLimits);
                Assert.Equal(StageRegionType.Slide, region.StageRegion.Type);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FtdiHelper_WithNoFtdiDevice_ThrowsTheFtdiErrorCallersCatch()
        {
            var e = Assert.Throws<FTDI.FT_EXCEPTION>(() => FtdiHelper.GetComPortName("Pump"));
            Assert.Contains("No FTDI devices", e.Message);
        }
            // Two slide positions side by side, 39000 apart.
        private static SimulatedStage TwoSlideStage()
        {
            var stage = new SimulatedStage(SlideOrientation.Landscape);
            var limits = new Rectangle(0, 0, 25000, 75000);
            stage.SetRegionWithOrigins(new List<StageRegionWithOrigin>
            {
                new StageRegionWithOrigin { RegionStageOrigin = new Point(1000, 2000), StageRegion = new StageRegion { Type = StageRegionType.Slide, UserLimits = limits } },
                new StageRegionWithOrigin { RegionStageOrigin = new Point(40000, 2000), StageRegion = new StageRegion { Type = StageRegionType.Slide, UserLimits = limits } },
            });
            return stage;
        }

        [Fact]
        public void Stage_ReportsPositionsInTheSlideRegionItStandsIn()
        {
            var stage = TwoSlideStage();
            stage.MoveToRegionCenter(1);
            Assert.Equal(new PointD(12500, 37500), stage.CurrentPosition.XY);

            stage.DriveToLocationForTest(new PointD(-30000, 100));   // over the first slide
            Assert.Equal(0, stage.SelectedSlideIndex);
            Assert.Equal(new PointD(9000, 100), stage.CurrentPosition.XY);
        }

        [Fact]
        public void Stage_NewUserOriginShiftsEveryRegionAlike()
        {
            var stage = TwoSlideStage();
            stage.MoveToRegionCenter(0);
            stage.AssignUserCoordinatesFromCurrentPosition(new PointD(100, 200));
            Assert.Equal(new PointD(100, 200), stage.CurrentPosition.XY);

            stage.MakeCurrentPositionUserOrigin(true, false);
            Assert.Equal(new PointD(0, 200), stage.CurrentPosition.XY);
            var origins = stage.StageRegionsWithOrigins.Select(r => r.RegionStageOrigin).ToList();
            Assert.Equal(new Size(39000, 0), new Size(origins[1].X - origins[0].X, origins[1].Y - origins[0].Y));
        }

        [Fact]
        public void Device_MustBeConnectedThenMadeSafeBeforeItInitializes()
        {
            var scope = new PanelScope();
            var seen = new List<ConnectionStatus>();
            scope.ConnectionChangedEvent += (o, e) => seen.Add(e.ConnectionActivity);
            Assert.Throws<InvalidOperationException>(() => scope.MakeSafeToInitialize());
            scope.Connect();
            Assert.Throws<InvalidOperationException>(() => scope.InitializeAfterConnect());
            scope.MakeSafeToInitialize();
            scope.InitializeAfterConnect();
            Assert.True(scope.IsInitialized);
            scope.ShutdownBeforeDisconnect();
            scope.Disconnect();
            Assert.False(scope.IsInitialized || scope.IsConnected);
            Assert.Equal(new List<ConnectionStatus> { ConnectionStatus.Connected, ConnectionStatus.Disconnected }, seen);
        }

        // ---- Tunable filter: busy replies, block rules and calls made without a device ----

        [Theory]
        [InlineData('<', Dralaren.Acquisition.Impl.TunableFilter.BusyStatus.Busy)]
        [InlineData('>', Dralaren.Acquisition.Impl.TunableFilter.BusyStatus.Ready)]
        [InlineData(' ', Dralaren.Acquisition.Impl.TunableFilter.BusyStatus.Neither)]
        public void TunableFilter_BusyReplyMapsToStatus_AndOnlyAnUnknownReplyIsRejected(char reply, Dralaren.Acquisition.Impl.TunableFilter.BusyStatus expected)
        {
            var status = Dralaren.Acquisition.Impl.TunableFilterHelper.ToStatus(reply);
            Assert.Equal(expected, status);
            var e = Record.Exception(() => Dralaren.Acquisition.Impl.TunableFilterHelper.ValidateBusyStatus(status));
            Assert.Equal(expected == Dralaren.Acquisition.Impl.TunableFilter.BusyStatus.Neither, e is DeviceNotRespondingException);
        }

        [Fact]
        public void TunableFilter_WithoutConnection_FailsEachCallWithItsOwnError()
        {
            using (var filter = new Dralaren.Acquisition.Impl.TunableFilter())
            {
                Assert.Throws<ArgumentNullException>(() => filter.Connect(""));
                Assert.Throws<NotImplementedException>(() => filter.SetOpticalState(new TunableFilterState(550f, new[] { 1f })));
                var notOpen = Assert.Throws<TunableFilterException>(() => filter.GetOpticalState());
                Assert.Equal(Dralaren.Acquisition.Impl.TunableFilter.ErrorCode.NotOpen, notOpen.ErrorCode);
                Assert.Equal(Dralaren.Acquisition.Impl.TunableFilter.ErrorDescription(notOpen.ErrorCode), notOpen.Message);
                // Firmware too old for the exercise query is reported before the connection is checked.
                var old = Assert.Throws<TunableFilterException>(() => filter.GetMinutesSinceLastExercised());
                Assert.Equal(Dralaren.Acquisition.Impl.TunableFilter.ErrorCode.ReplyFailed, old.ErrorCode);
                Assert.True(filter.GetEngagedInBeam());   // reported engaged until the configuration is read
                Assert.Equal(string.Empty, Dralaren.Acquisition.Impl.TunableFilter.ErrorDescription(Dralaren.Acquisition.Impl.TunableFilter.ErrorCode.Success));
            }
        }

        [Fact]
        public void ConfigurableTunableFilter_ChecksBlockNumberAndSizeBeforeTransfer()
        {
            var filter = new Dralaren.Acquisition.Impl.ConfigurableTunableFilter();
            Assert.Throws<ArgumentOutOfRangeException>(() => filter.ReadConfigBlock(126));
            Assert.Throws<ArgumentOutOfRangeException>(() => filter.ReadConfigBlock(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => filter.ReadProgramBlock(384));
            Assert.Throws<InvalidOperationException>(() => filter.ReadProgramBlock(383));   // transfer not enabled
            Assert.Throws<InvalidOperationException>(() => filter.WriteConfigBlock(125, new byte[128]));
            var e = Assert.Throws<ArgumentException>(() => filter.WriteConfigBlock(0, new byte[5]));
            Assert.Contains("must be 128, not 5", e.Message);
        }

        // ---- Scope: epi turret moves, com port settings ----

        private static FilterPair Pair(string id) => new FilterPair(
            new ExcitationFilter(new FixedFilter("ex" + id, "m", "ex" + id, new[] { new Range<float>(400, 420) }), new[] { "X" }),
            new EmissionFilter(new FixedFilter("em" + id, "m", "em" + id, new[] { new Range<float>(500, 520) }), new Band[0]), true);

        private class FilterTurret : FilterPairStore
        {
            public FilterTurret(params FilterPair[] slots)
            {
                DisableSaveForTesting = true;
                foreach (var f in slots) if (f != null) AddItem(f);
                ItemsInTurret = slots;
            }
        }

        [Fact]
        public void Scope_CountsEpiTurretMovesTheShortWayRound()
        {
            FilterPair a = Pair("A"), b = Pair("B");
            var scope = new PanelScope { FilterStore = new FilterTurret(null, a, null, null, null, null, null, b) };
            scope.SelectEpiFilter(a);
            scope.ClearEpiPositionChangeCount();

            scope.SelectEpiFilter(b);                 // 1 -> 7 on a ring of 8: two moves
            Assert.Same(b, scope.CurrentEpiFilter);
            Assert.Equal(2, scope.EpiPositionChangeCount);
            scope.SelectEpiFilter(b);                 // already there: no move
            scope.Report(new ScopeNotification(ScopeNotification.NotificationType.EpiFilterChanged, a));
            Assert.Same(a, scope.CurrentEpiFilter);
            Assert.Equal(4, scope.EpiPositionChangeCount);
        }

        [Fact]
        public void Scope_SavesAndReadsBackItsComPorts()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".scope.xml");
            try
            {
                var scope = new PanelScope();
                scope.SetComPortInfos(new[] { new ComPortInfo("COM7", "Stage port", ComPortInfo.DeviceType.Stage, ComPortInfo.ComPortType.USB, "FTDI") });
                scope.SaveToFile(path);

                var loaded = new PanelScope();
                Serializer.DeserializeFromFile(path, loaded, "Scope");
                var port = loaded.ComPortInfos.Single();
                Assert.Equal(new object[] { "COM7", "Stage port", ComPortInfo.DeviceType.Stage, ComPortInfo.ComPortType.USB, "FTDI" },
                    new object[] { port.Name, port.DisplayName, port.HWDeviceType, port.PortType, port.Description });
            }
            finally
            {
                File.Delete(path);
            }
        }

        // ---- Connection polling ----

        private class FlakyDevice : IConnectable
        {
            public int Attempts;
            public int SucceedOn;
            public bool IsConnected => Attempts >= SucceedOn;
            public event ConnectionEventHandler ConnectionChangedEvent { add { } remove { } }
            public bool ConnectNow() { System.Threading.Interlocked.Increment(ref Attempts); return IsConnected; }
            public void StartConnectionPoll(int intervalMs) { }
            public void Disconnect() { }
        }

        [Fact]
        public void ConnectionPoll_RetriesUntilConnectedThenStops_AndTriesOnceWithoutInterval()
        {
            var flaky = new FlakyDevice { SucceedOn = 3 };
            using (var poll = new Dralaren.Acquisition.Impl.ConnectionPoll(flaky))
            {
                poll.Start(10);
                var deadline = DateTime.UtcNow.AddSeconds(5);
                while (!flaky.IsConnected && DateTime.UtcNow < deadline) System.Threading.Thread.Sleep(10);
                System.Threading.Thread.Sleep(100);
                Assert.Equal(3, flaky.Attempts);
            }

            var once = new FlakyDevice { SucceedOn = 99 };
            using (var poll = new Dralaren.Acquisition.Impl.ConnectionPoll(once))
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => poll.Start(-1));
                poll.Start(0);
                System.Threading.Thread.Sleep(50);
                Assert.Equal(1, once.Attempts);
            }
        }

        [Fact]
        public void SimulatedStageAndScope_LoadBackFromTheFilesTheySave()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                var stage = TwoSlideStage();
                stage.SaveToFile(Path.Combine(dir, "sim.stage"));
                var scope = new SimulatedScope(new Range<int>(0, 4095));
                scope.SetComPortInfos(new[] {
                    new ComPortInfo("COM3", "Scope", ComPortInfo.DeviceType.Scope, ComPortInfo.ComPortType.RS232, "serial"),
                    new ComPortInfo("COM9", "Tonebox", ComPortInfo.DeviceType.Tonebox, ComPortInfo.ComPortType.USB, "usb") });
                scope.SaveToFile(Path.Combine(dir, "sim.scope"));

                var loadedStage = Assert.IsType<SimulatedStage>(Stage.LoadFromFile(Path.Combine(dir, "sim.stage")));
                var loadedScope = Assert.IsType<SimulatedScope>(Scope.LoadFromFile(Path.Combine(dir, "sim.scope")));
                Assert.Equal(2, loadedStage.SlideCapacity);
                Assert.Equal(stage.StageRegionsWithOrigins.Select(r => (r.RegionStageOrigin, r.StageRegion)),
                    loadedStage.StageRegionsWithOrigins.Select(r => (r.RegionStageOrigin, r.StageRegion)));
                Assert.Equal(scope.ComPortInfos.Select(p => (p.Name, p.DisplayName, p.HWDeviceType, p.PortType, p.Description)),
                    loadedScope.ComPortInfos.Select(p => (p.Name, p.DisplayName, p.HWDeviceType, p.PortType, p.Description)));
                Assert.Equal(2, loadedScope.ComPortInfos.Count());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // ---- Stage regions of other kinds than slides ----

        [Fact]
        public void Stage_MovesInsideARegionOfAnyType()
        {
            var stage = new SimulatedStage(SlideOrientation.Landscape);
            stage.SetRegionWithOrigins(new List<StageRegionWithOrigin>
            {
                new StageRegionWithOrigin { RegionStageOrigin = new Point(1000, 2000), StageRegion = new StageRegion { Type = StageRegionType.UserSlideFL, UserLimits = new Rectangle(0, 0, 25000, 75000) } },
            });
            stage.MoveToXY(new PointD(500, 700));
            Assert.Equal(new PointD(500, 700), stage.CurrentPosition.XY);
        }

        [Fact]
        public void Stage_SlideIndexCountsAnUndefinedRegionBeforeTheSlides()
        {
            var stage = new SimulatedStage(SlideOrientation.Landscape);
            var limits = new Rectangle(0, 0, 25000, 75000);
            stage.SetRegionWithOrigins(new List<StageRegionWithOrigin>
            {
                new StageRegionWithOrigin { RegionStageOrigin = new Point(-100000, 2000), StageRegion = new StageRegion { Type = StageRegionType.Undefined, UserLimits = limits } },
                new StageRegionWithOrigin { RegionStageOrigin = new Point(1000, 2000), StageRegion = new StageRegion { Type = StageRegionType.Slide, UserLimits = limits } },
                new StageRegionWithOrigin { RegionStageOrigin = new Point(40000, 2000), StageRegion = new StageRegion { Type = StageRegionType.Slide, UserLimits = limits } },
            });
            stage.MoveToRegionCenter(2);
            Assert.Equal(2, stage.SelectedSlideIndex);
            Assert.Equal(new PointD(12500, 37500), stage.CurrentPosition.XY);
        }
    }
}
