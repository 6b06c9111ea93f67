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
    }
}
