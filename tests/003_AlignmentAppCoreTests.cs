using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlignmentApp.Core;
using FenteRia;
using Fluidics.Test;
using Lego.Util;
using Lego.Widgets;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using Xunit;

namespace Tests
{
    // The alignment app's fluidics models on the simulated instrument, built as App builds them in
    // fake mode: FluidicsTester on an instrument file made from the app's LV1/LV2 template, each model
    // constructed as AutoFacAppBuilder registers it (the instrument its only argument), the
    // instrument connected as the home screen connects it.
    [Collection("ConfigUtils")]
    public class AlignmentAppCoreTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "alignment_" + Guid.NewGuid().ToString("N"));

        public AlignmentAppCoreTests()
        {
            Directory.CreateDirectory(m_dir);
            // A config of its own, so the limits below are the models' defaults unless a test sets them.
            ConfigUtils.ConfigFilePath = Path.Combine(m_dir, "Config.xml");
        }

        public void Dispose() => Directory.Delete(m_dir, true);

        private string InstrumentFile(int layout)
        {
            string path = Path.Combine(m_dir, "FluidicsInstrument.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV" + layout), path, true);
            return path;
        }

        private FluidicsTester Connected(int layout)
        {
            var instrument = new FluidicsTester(InstrumentFile(layout), true);
            instrument.Connect();
            return instrument;
        }

        private static Enum[] Walk(BaseWizardModel wizard)
        {
            var states = new List<Enum> { wizard.CurrentStep.Status };
            while (wizard.CurrentStep.NextStep != null)
            {
                wizard.OnNextStep();
                states.Add(wizard.CurrentStep.Status);
            }
            return states.ToArray();
        }

        // ---- jobs, one each ----

        [Fact]
        public void PressureCheckPassesInsideTheConfiguredLimitsAndFailsOutside()
        {
            var model = new PressureCheckModel(Connected(1));
            model.PrepareVacuum();
            model.UpdatePressureReading();
            Assert.StartsWith("Pump line passed", model.PressureStateMessage);

            ConfigUtils.Set("ui.pressurecheck.goodpressurelowerlimit", -65);
            var strict = new PressureCheckModel(Connected(1));
            strict.PrepareVacuum();
            strict.UpdatePressureReading();
            Assert.StartsWith("Pump line failed", strict.PressureStateMessage);
            Assert.Contains("between -65 and -75", new PressureCheckWizardModel().CurrentStep.Instruction);
        }

        [Fact]
        public void DoorLockChangesTheLatchAndThePolledStateFollowsTheDoor()
        {
            var instrument = Connected(2);
            new FluidicsDoorTestModel(instrument).InitializePeripherals();
            var door = new DoorLockModel(instrument);
            door.LockDoor();
            Assert.True(instrument.IsDoorLatched);
            Assert.False(instrument.OpenDoor()); // the latch holds it
            Assert.Equal(Instrument.DoorState.Closed, door.DoorState);

            door.UnlockDoor();
            Assert.False(instrument.IsDoorLatched);
            Assert.Equal(Instrument.DoorState.Closed, door.DoorState); // unlocking does not open it
            Assert.True(instrument.OpenDoor());
            Assert.Equal(Instrument.DoorState.Open, door.DoorState);
        }

        [Fact]
        public void WeightStationTareZeroesTheNetWeightsAndStoresTheStationsVoltages()
        {
            var instrument = Connected(1);
            var model = new WeightStationTareModel(instrument);
            model.InitializeAndHome();
            model.UpdateWeights();
            Assert.Equal(instrument.NetWeight(instrument.WaterBottle), model.WeightDIWater);
            Assert.False(model.AllInRange); // full bottles on the station

            // Empty bottles read off zero until the station is tared: the template's zero is not this station's.
            var bottles = new Bottle[] { instrument.WaterBottle, instrument.DmsoBottle, instrument.BufferBottle, instrument.WasteBottle };
            Func<double[]> weights = () => { model.UpdateWeights(); return new[] { model.WeightDIWater, model.WeightDmso, model.WeightBuffer, model.WeightWaste }.Select(w => Math.Round(w, 6)).ToArray(); };
            foreach (Bottle b in bottles)
                instrument.PlaceBottle(b, 0);
            Assert.DoesNotContain(0.0, weights());

            // As the wizard asks: empty the station, tare, then reseat the bottles.
            var sensed = new Dictionary<string, double>();
            foreach (Bottle b in bottles)
            {
                instrument.RemoveBottle(b);
                sensed[b.ID] = instrument.SensedVoltage(b);
            }
            model.Tare();
            Assert.Equal(sensed, StoredTares(instrument.InstrumentConfigFilePath));
            foreach (Bottle b in bottles)
                instrument.PlaceBottle(b, 0);
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, weights());
            Assert.True(model.AllInRange);
        }

        private static Dictionary<string, double> StoredTares(string file)
        {
            var tares = new Dictionary<string, double>();
            string key = null;
            foreach (var e in System.Xml.Linq.XDocument.Load(file).Descendants())
            {
                if (e.Name.LocalName == "FixtureTareVoltages-k") key = e.Value;
                if (e.Name.LocalName == "FixtureTareVoltages-v") tares[key] = double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return tares;
        }

        [Fact]
        public void ConfidenceFluidicsTestsMoveWaterToTheNamedWellsAndReservoirs()
        {
            var instrument = Connected(1);
            new PhenoCyclerConfidenceTestModel(instrument).PrepareInstrument();
            var model = new FluidicsConfTestsModel(instrument);
            var shown = new List<string>();
            model.ShowDialogWithOKEvent += (message, title) => shown.Add(message);

            model.RunWellPlateTest();
            model.RunLeftReservoirTest(1);

            Assert.Equal(3, shown.Count);
            Assert.Contains(instrument.Plate96.GetWell(0, 0).DisplayName, shown[0]);
            Assert.Contains(instrument.Plate96.GetWell(4, 5).DisplayName, shown[1]);
            Assert.Contains(instrument.Plate96.GetWell(7, 11).DisplayName, shown[2]);
            Assert.Equal(3 * 300 + 3000, instrument.DrawnUlByPort[PumpChannel.WaterBottle]);
            Assert.Equal(instrument.GetXYPosition(instrument.Home), instrument.GetMotorXYPositionInMicrons());
        }

        [Fact]
        public void MotorControlsJogEachAxisBothWaysByBothStepSizes()
        {
            var instrument = Connected(1);
            instrument.InitializeRobot();
            var xy = new XYMotorControlModel(instrument);
            var z = new ZMotorControlModel(instrument);
            int small = (int)RobotEnums.FineMoveStepSize.Small, large = (int)RobotEnums.FineMoveStepSize.Large;

            xy.FineMoveX(RobotEnums.FineMoveDirection.Positive, RobotEnums.FineMoveStepSize.Large);
            xy.FineMoveX(RobotEnums.FineMoveDirection.Negative, RobotEnums.FineMoveStepSize.Small);
            xy.FineMoveY(RobotEnums.FineMoveDirection.Positive, RobotEnums.FineMoveStepSize.Small);
            z.FineMoveZ(RobotEnums.FineMoveDirection.Positive, RobotEnums.FineMoveStepSize.Large);
            z.FineMoveZ(RobotEnums.FineMoveDirection.Negative, RobotEnums.FineMoveStepSize.Small);

            Assert.Equal((large - small) / 1000.0, xy.GetMotorXPositionInMillimeters(), 6);
            Assert.Equal(small / 1000.0, xy.GetMotorYPositionInMillimeters(), 6);
            Assert.Equal((large - small) / 1000.0, z.GetMotorZPositionInMillimeters(), 6);
        }

        [Fact]
        public void CalibrationWizardWalksThePlateCornersWastePortAndTheLayoutsReservoirs()
        {
            Func<string, string> walk = names => string.Join(",", Array.ConvertAll(Walk(new FluidicsCalibrationWizardModel(names.Contains("4L") ? 2 : 1)), e => e.ToString()));
            string lv1 = "Beginning,A1,H1,A12,H12,WastePort,Reservoir1L,Reservoir2L,Completed";
            string lv2 = "Beginning,A1,H1,A12,H12,WastePort,Reservoir1L,Reservoir4L,Reservoir1R,Completed";
            Assert.Equal(lv1, walk(lv1));
            Assert.Equal(lv2, walk(lv2));
        }

        [Fact]
        public void HomeConnectsWithFirmwareVersionsAndSwitchingLayoutRebuildsTheInstrumentAsLayout2()
        {
            var instrument = new FluidicsTester(InstrumentFile(1), true);
            var home = new PCHomeEditorModel(instrument);
            var firmware = new List<string>();
            home.ConnectedToBoardEvent += (ok, port, version) => firmware.Add(version);
            home.ConnectedToPumpEvent += (ok, port, version) => firmware.Add(version);
            Assert.True(home.ConnectToInstrument(out MessageForUserDto message));
            Assert.Null(message);
            Assert.True(instrument.IsConnected);
            Assert.Equal(new[] { instrument.PeripheralFirmwareVersion, instrument.PumpFirmwareVersion }, firmware);
            Assert.DoesNotContain(firmware, string.IsNullOrEmpty);

            Scanner.Data.ConfigHelperBase.UseFakeHardware = true;
            home.SwitchConfiguration(2, out message);
            Assert.Null(message);
            Assert.Equal(2, new FluidicsTester(instrument.InstrumentConfigFilePath, true).LayoutVersion);
        }

        [Fact]
        public void CalibrationSavesCornersToTheInstrumentFileAndRefusesABrokenPlate()
        {
            var instrument = Connected(1);
            var model = new FluidicsCalibrationModel(instrument);
            PointD_3D a1 = model.GetWellPlateLocation(model.WellPlateA1), a12 = model.GetWellPlateLocation(model.WellPlateA12);
            PointD_3D h1 = model.GetWellPlateLocation(model.WellPlateH1), h12 = model.GetWellPlateLocation(model.WellPlateH12);
            var moved = new PointD_3D(a1.X + 100, a1.Y + 100, a1.Z + 10);
            model.WellPlateA1Point3D = moved; model.WellPlateA12Point3D = a12; model.WellPlateH1Point3D = h1; model.WellPlateH12Point3D = h12;
            model.SaveWellPlateLocations();
            var reloaded = new FluidicsTester(instrument.InstrumentConfigFilePath, true);
            Assert.Equal(new System.Drawing.Point((int)moved.X, (int)moved.Y), reloaded.GetXYPosition(reloaded.Plate96.GetWell(0, 0)));
            Assert.Equal((int)moved.Z, reloaded.GetHeight(reloaded.Plate96.GetWell(0, 0)));

            // A12 dragged far off the row: the plate's scale no longer fits, and the locator says so.
            model.WellPlateA12Point3D = new PointD_3D(a12.X + (a12.X - a1.X), a12.Y + (a12.Y - a1.Y), a12.Z);
            Exception e = Assert.ThrowsAny<Exception>(() => model.ValidateWellPlateLocations());
            Exception locator = Assert.ThrowsAny<Exception>(() => new Plate96Locator(model.WellPlateA1Point3D, model.WellPlateA12Point3D, model.WellPlateH1Point3D,
                ConfigVariables.WellPlateScaleTolerance, ConfigVariables.WellPlateSkewTolerance, ConfigVariables.WellPlateZRangeMax));
            Assert.Equal(locator.Message, e.Message);
        }

        private class Reports : IProgress<string>
        {
            public readonly List<string> All = new List<string>();
            public void Report(string value) => All.Add(value);
        }

        [Fact]
        public void PumpPortTestPurgesAndTestsEachBottlePortThroughThePump()
        {
            var instrument = Connected(1);
            var model = new PumpPortTestModel(instrument);
            Assert.NotEmpty(model.BottlePorts);
            foreach (string port in model.BottlePorts)
            {
                PumpChannel channel = instrument.AvailablePumpPorts[port];
                int before = instrument.DrawnUlByPort.TryGetValue(channel, out int d) ? d : 0;
                var progress = new Reports();
                model.PurgeLine(port, progress);       // as the VM does once the user confirms the purge
                model.TestBottlePort(port, progress);  // then the test the user inspects
                Assert.Equal(before + 4 * 5000, instrument.DrawnUlByPort[channel]);
                Assert.Equal(4, progress.All.Count(r => r == "Expelling to waste port"));
            }
        }

        [Fact]
        public void RobotStressTestRunsAndCountsTheRequestedCycles()
        {
            var instrument = Connected(2);
            instrument.InitializeRobot();
            instrument.Pause = 0;
            var model = new RobotStressTestModel(instrument);
            var progress = new Reports();
            model.RunStressTest(new System.Threading.CancellationTokenSource(), progress, 3);
            Assert.Equal(new[] { "Cycle 1 of 3.", "Cycle 2 of 3.", "Cycle 3 of 3." }, progress.All.Select(r => r.Substring(0, r.IndexOf('.') + 1)).ToArray());
            Assert.Equal(instrument.GetXYPosition(instrument.Home), instrument.GetMotorXYPositionInMicrons());
        }

        [Fact]
        public void ZSlipTestReportsMissedMicronsPerAxis()
        {
            var instrument = Connected(1);
            instrument.Pause = 0;
            var model = new ZRobotSlipTestModel(instrument);
            var progress = new Reports();
            model.RunSlipTest(new System.Threading.CancellationTokenSource(), progress, 2);
            Assert.Equal(2, progress.All.Count);
            Assert.Equal("X missed microns: 0, Y missed microns: 0, Z missed microns: 0 ", model.TestResults);
        }

        // ---- rules, grouped per model ----

        [Fact]
        public void PressureCheckLimitsAreInclusiveAndAnIdlePumpFails()
        {
            ConfigUtils.Set("ui.pressurecheck.goodpressurelowerlimit", -60);
            var atLower = new PressureCheckModel(Connected(1));
            atLower.PrepareVacuum();
            atLower.UpdatePressureReading();
            Assert.StartsWith("Pump line passed", atLower.PressureStateMessage);

            ConfigUtils.Set("ui.pressurecheck.goodpressurelowerlimit", -50);
            ConfigUtils.Set("ui.pressurecheck.goodpressureupperlimit", -60);
            var atUpper = new PressureCheckModel(Connected(1));
            atUpper.PrepareVacuum();
            atUpper.UpdatePressureReading();
            Assert.StartsWith("Pump line passed", atUpper.PressureStateMessage);

            atUpper.DisableVacuum();
            atUpper.UpdatePressureReading();
            Assert.StartsWith("Pump line failed", atUpper.PressureStateMessage);
        }

        [Fact]
        public void WeightStationTareWeighsAndTaresLayout2sBottlesAgainstTheConfiguredLimit()
        {
            var instrument = Connected(2);
            var model = new WeightStationTareModel(instrument);
            model.UpdateWeights();
            Assert.Equal(instrument.NetWeight(instrument.Cab1Bottle), model.WeightCab1);
            Assert.Equal(instrument.NetWeight(instrument.Cab2Bottle), model.WeightCab2);
            double cab1 = instrument.SensedVoltage(instrument.Cab1Bottle), cab2 = instrument.SensedVoltage(instrument.Cab2Bottle);
            model.Tare();
            var stored = StoredTares(instrument.InstrumentConfigFilePath);
            Assert.Equal(cab1, stored[instrument.Cab1Bottle.ID]);
            Assert.Equal(cab2, stored[instrument.Cab2Bottle.ID]);
            model.UpdateWeights(); // bottles still seated: less only their stored empty-bottle tares

            double largest = Math.Max(Math.Max(Math.Abs(model.WeightCab1), Math.Abs(model.WeightCab2)), Math.Max(Math.Abs(model.WeightBuffer), Math.Abs(model.WeightWaste)));
            ConfigUtils.Set("weightStationTare_valveForbidFlow", (int)Math.Floor(largest) - 1);
            var below = new WeightStationTareModel(instrument);
            below.UpdateWeights();
            Assert.False(below.AllInRange);
            ConfigUtils.Set("weightStationTare_valveForbidFlow", (int)Math.Ceiling(largest) + 1);
            var above = new WeightStationTareModel(instrument);
            above.UpdateWeights();
            Assert.True(above.AllInRange);
        }

        [Fact]
        public void FluidicsTestsRefuseReservoirsTheLayoutLacks()
        {
            var lv1 = new FluidicsConfTestsModel(Connected(1));
            Assert.Throws<ArgumentException>(() => lv1.RunRightReservoirTest(0));
            Assert.Throws<ArgumentException>(() => lv1.RunLeftReservoirTest(3));
            var lv2 = new FluidicsConfTestsModel(Connected(2));
            Assert.Throws<ArgumentException>(() => lv2.RunRightReservoirTest(1));
            Assert.Throws<ArgumentException>(() => lv2.RunLeftReservoirTest(1));
        }

        [Fact]
        public void WizardsStepBackAsWired()
        {
            var calibration = new FluidicsCalibrationWizardModel(1);
            for (int i = 0; i < 4; i++) calibration.OnNextStep();
            calibration.OnPreviousStep();
            Assert.Equal(FluidicsCalibrationWizardModel.ProgressState.Beginning, calibration.CurrentStep.Status);
            Assert.Throws<ArgumentException>(() => new FluidicsCalibrationWizardModel(3));

            var tare = new WeightStationTareWizardModel();
            Assert.Equal(new Enum[] { WeightStationTareWizardModel.ProgressState.Beginning, WeightStationTareWizardModel.ProgressState.RemoveAllBottles,
                WeightStationTareWizardModel.ProgressState.Confirmation, WeightStationTareWizardModel.ProgressState.Completed }, Walk(tare));
            var back = new WeightStationTareWizardModel();
            back.OnNextStep();
            back.OnNextStep();
            back.OnPreviousStep();
            Assert.Equal(WeightStationTareWizardModel.ProgressState.RemoveAllBottles, back.CurrentStep.Status);
            Assert.Equal("Confirmation", back.CurrentStep.NextButtonText);

            Assert.Equal(new Enum[] { PressureCheckWizardModel.ProgressState.Beginning, PressureCheckWizardModel.ProgressState.Completed },
                Walk(new PressureCheckWizardModel()));
        }
    }
}

namespace Tests
{
    using System.Drawing;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using CommunityToolkit.Mvvm.Messaging;
    using Dralaren.Acquisition;
    using Lego.Acquisition;
    using Lego.Data;
    using Lego.Hardware;
    using Mango.Data;

    // The microscope-alignment models. No simulated scanner exists, so each model gets an
    // ILegoServiceScanner that answers only the members named by the test; any other call fails it.
    [Collection("ConfigUtils")]
    public class MicroscopeAlignmentTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "microscope_" + Guid.NewGuid().ToString("N"));

        public MicroscopeAlignmentTests()
        {
            Directory.CreateDirectory(m_dir);
            ConfigUtils.ConfigFilePath = Path.Combine(m_dir, "Config.xml");
        }

        public void Dispose() => Directory.Delete(m_dir, true);

        private sealed class Answering : RealProxy, IRemotingTypeInfo
        {
            private readonly Dictionary<string, Func<object[], object>> m_answers;

            public Answering(Type type, Dictionary<string, Func<object[], object>> answers) : base(type) { m_answers = answers; }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o) => true;

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (!m_answers.TryGetValue(call.MethodName, out var answer))
                    return new ReturnMessage(new NotSupportedException(call.MethodName), call);
                try { return new ReturnMessage(answer(call.Args), null, 0, call.LogicalCallContext, call); }
                catch (Exception e) { return new ReturnMessage(e, call); }
            }
        }

        private static T Answer<T>(Dictionary<string, Func<object[], object>> answers) => (T)new Answering(typeof(T), answers).GetTransparentProxy();

        private static ILegoServiceScanner ScannerAt(Func<PointD_3D> position, double zOffsetMm = 0) =>
            Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["get_StageInfo"] = a => Answer<IStageInfo>(new Dictionary<string, Func<object[], object>>
                {
                    ["get_CurrentPosition"] = b => position(),
                    ["get_ZOffsetMmFromIdealNominal"] = b => zOffsetMm,
                }),
            });

        private static Enum[] Walk(Lego.Widgets.BaseWizardModel wizard)
        {
            var states = new List<Enum> { wizard.CurrentStep.Status };
            while (wizard.CurrentStep.NextStep != null)
            {
                wizard.OnNextStep();
                states.Add(wizard.CurrentStep.Status);
            }
            return states.ToArray();
        }

        [Fact]
        public void ObjectiveOffsetsAreMeasuredFromTheirOwnOriginAndHeldToTheTolerances()
        {
            var at = new PointD_3D(1000, 2000, 300);
            var model = new ObjectiveOffsetModel(ScannerAt(() => at))
            {
                ObjectiveTable = new Dictionary<ObjectiveOffsetWizardModel.ProgressState, string>
                {
                    [ObjectiveOffsetWizardModel.ProgressState.Align10x] = "10x",
                    [ObjectiveOffsetWizardModel.ProgressState.Align20xLWD] = "20xLWD",
                },
                OffsetTable = new Dictionary<string, PointD_3D>(),
            };
            model.Set4XOrigin(false);
            at = new PointD_3D(5000, 5000, 50);
            model.Set4XOrigin(true);

            at = new PointD_3D(1100, 1900, 310);
            model.UpdateTable(ObjectiveOffsetWizardModel.ProgressState.Align10x, false);
            model.UpdateTable(ObjectiveOffsetWizardModel.ProgressState.Align4x, false);   // no objective: ignored
            at = new PointD_3D(5200, 5000, 50);
            model.UpdateTable(ObjectiveOffsetWizardModel.ProgressState.Align20xLWD, true);

            Assert.Equal(new PointD_3D(100, -100, 10), model.OffsetTable["10x"]);
            Assert.Equal(new PointD_3D(200, 0, 0), model.OffsetTable["20xLWD"]);
            Assert.Equal(2, model.OffsetTable.Count);
            // 150 um is the default XY and Z tolerance: 200 in X fails, 100 passes.
            Assert.False(model.IsOffsetTableValid(out string msg));
            Assert.StartsWith("20xLWD X > 150", msg);
            Assert.DoesNotContain("10x", msg);
            model.OffsetTable.Remove("20xLWD");
            Assert.True(model.IsOffsetTableValid(out msg));
        }

        [Fact]
        public void ObjectiveWizardsAddTheLwdStepsOnlyOnAScantrex()
        {
            Assert.Equal(new Enum[] { ObjectiveMagWizardModel.ProgressState.Start, ObjectiveMagWizardModel.ProgressState.Set4x,
                ObjectiveMagWizardModel.ProgressState.Set10x, ObjectiveMagWizardModel.ProgressState.Set20x, ObjectiveMagWizardModel.ProgressState.Done },
                Walk(new ObjectiveMagWizardModel()));
            Assert.Equal(5, Walk(new ObjectiveOffsetWizardModel()).Length);

            ConfigHelper.IsScantrex = true;
            try
            {
                Assert.Equal(ObjectiveMagWizardModel.ProgressState.Set20xLWD, Walk(new ObjectiveMagWizardModel())[4]);
                Assert.Equal(new Enum[] { ObjectiveOffsetWizardModel.ProgressState.Beginning, ObjectiveOffsetWizardModel.ProgressState.Align4x,
                    ObjectiveOffsetWizardModel.ProgressState.Align10x, ObjectiveOffsetWizardModel.ProgressState.Align20x,
                    ObjectiveOffsetWizardModel.ProgressState.Align4xForLWD, ObjectiveOffsetWizardModel.ProgressState.Align20xLWD,
                    ObjectiveOffsetWizardModel.ProgressState.Completed }, Walk(new ObjectiveOffsetWizardModel()));
            }
            finally
            {
                ConfigHelper.IsScantrex = false;
            }
        }

        [Fact]
        public void NominalFocusOffsetMustLieBetweenMinus400AndTheConfiguredBoundInWholeMicrons()
        {
            Assert.True(new NominalFocusModel(ScannerAt(() => default, -0.4009)).ValidateRange(out string msg));   // -400.9 truncates to -400
            Assert.Equal(string.Empty, msg);
            Assert.True(new NominalFocusModel(ScannerAt(() => default, 0.2)).ValidateRange(out msg));
            Assert.False(new NominalFocusModel(ScannerAt(() => default, -0.401)).ValidateRange(out msg));
            Assert.Equal("Offset -401um is outside range -400um -> 200um", msg);
            Assert.False(new NominalFocusModel(ScannerAt(() => default, 0.201)).ValidateRange(out msg));
        }

        [Fact]
        public void StageCoordinatesCheckTheWfovAgainstThe4xOffsetAndShiftEveryRegion()
        {
            var model = new StageCoordinatesModel(null);
            model.ResetEditor(new PointD(300, 400));
            Assert.Equal(new PointD(-300, -400), model.WFOVOffset);
            Assert.True(model.ReportOnCoordinateOffsets(out _));

            model.WFOVOffset = new PointD(-300 + 499, -400 - 500);
            Assert.True(model.ReportOnCoordinateOffsets(out _));
            model.WFOVOffset = new PointD(-300 + 500, -400);
            Assert.False(model.ReportOnCoordinateOffsets(out string msg));
            Assert.EndsWith("{X=500,Y=0}", msg);

            var before = StageRegionDefaults.StageRegionsWithOrigins.Select(r => r.RegionStageOrigin).ToList();
            var after = model.ApplyOffsetsToStageRegions().Select(r => r.RegionStageOrigin).ToList();
            Assert.Equal(before.Select(p => p + new Size(-300, -400)), after);
        }

        [Fact]
        public void StageLimitCheckVisitsTheFourExtremesAndNamesTheOneThatFails()
        {
            var regions = StageRegionDefaults.StageRegionsWithOrigins.ToList();
            var margin = new Size(50, 50);
            var moves = new List<string>();
            int timeout = 300;
            double refuseYBeyond = double.MaxValue;
            var scanner = Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["MoveToRegionCenter"] = a => null,
                ["get_XStageMotionTimeoutMs"] = a => timeout,
                ["set_XStageMotionTimeoutMs"] = a => { timeout = (int)a[0]; return null; },
                ["get_YStageMotionTimeoutMs"] = a => timeout,
                ["set_YStageMotionTimeoutMs"] = a => { timeout = (int)a[0]; return null; },
                ["MoveToXAbsolute"] = a => { Assert.Equal(1000, timeout); moves.Add("X" + a[0]); return null; },
                ["MoveToYAbsolute"] = a =>
                {
                    if ((double)a[0] > refuseYBeyond) throw new TimeoutException();
                    moves.Add("Y" + a[0]);
                    return null;
                },
            });
            var checker = new StageLimitChecker(scanner);

            Assert.True(checker.CanVisitRegionLimits(regions, margin, out _));
            // The margin is added to width and height, so each side grows by half of it.
            int left = regions.Min(r => r.RegionStageOrigin.X + r.StageRegion.UserLimits.Left - 25);
            int right = regions.Max(r => r.RegionStageOrigin.X + r.StageRegion.UserLimits.Right + 25);
            int top = regions.Min(r => r.RegionStageOrigin.Y + r.StageRegion.UserLimits.Top - 25);
            int bottom = regions.Max(r => r.RegionStageOrigin.Y + r.StageRegion.UserLimits.Bottom + 25);
            Assert.Equal(new[] { "X" + left, "X" + right, "Y" + top, "Y" + bottom }, moves);
            Assert.Equal(300, timeout);

            refuseYBeyond = bottom - 1;
            Assert.False(checker.CanVisitRegionLimits(regions, margin, out string whyNot));
            Assert.Equal("The Bottom stage limit region might be too close to the stage limits.", whyNot);
            Assert.Equal(300, timeout);
        }

        [Fact]
        public void FineMagnificationGivesEachObjectiveItsBrightfieldExposure()
        {
            var exposures = new Dictionary<string, float>();
            var scanner = Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["BFMonoInPlaceTaker"] = a => { exposures[(string)a[0]] = (float)a[1]; return null; },
            });
            var model = new FineMagAdjustModel(scanner);
            foreach (var name in new[] { "4x", "10x", "20x", "20xLWD" })
                model.CreateBFMonoInPlaceTaker(new Objective(name, 1f));

            Assert.Equal(new[] { ConfigHelper.BrightfieldExposure4x, ConfigHelper.BrightfieldExposure10x, ConfigHelper.BrightfieldExposure20x,
                ConfigHelper.BrightfieldExposure20x }, new[] { "4x", "10x", "20x", "20xLWD" }.Select(n => exposures[n]));
            Assert.Throws<ArgumentException>(() => model.CreateBFMonoInPlaceTaker(new Objective("2x", 2f)));
        }

        // A six-position objective turret kept in memory only.
        private class Turret : ObjectiveStore
        {
            public Turret(Objective[] byPosition, params Objective[] spare)
            {
                DisableSaveForTesting = true;
                foreach (var o in byPosition.Where(o => o != null).Concat(spare)) AddItem(o);
                ItemsInTurret = byPosition;
            }
        }

        [Fact]
        public void HardwareSetupOffersTheMountedItemThenEmptyThenTheSparesAndStepsTheTurretRound()
        {
            Objective x4 = new Objective("4x", 4f), x10 = new Objective("10x", 10f), x20 = new Objective("20x", 20f), x40 = new Objective("40x", 40f);
            var turret = new Turret(new[] { x4, null, x10, null, null, null }, x20, x40);
            var scope = new SimulatedScope(new Range<int>(0, 4095)) { ObjectiveStore = turret };
            var accessible = new List<int>();
            var model = new HardwareSetupModel(Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["get_ScopeInfo"] = a => scope,
                ["MakeObjectiveAccessible"] = a => { accessible.Add((int)a[0]); return null; },
                ["MakeEpiFilterAccessible"] = a => null,
            }));
            model.Setup();
            model.CurrentMode = HardwareSetupModel.StoreType.Objective;

            Assert.Equal(new[] { x4.DisplayName, "Empty", x10.DisplayName, "Empty", "Empty", "Empty" }, model.GetMountedStoreItems());
            Assert.Equal(new[] { x10.DisplayName, "Empty", x20.DisplayName, x40.DisplayName }, model.GetAssignableItems(2));
            Assert.Equal(new[] { "Empty", x20.DisplayName, x40.DisplayName }, model.GetAssignableItems(1));

            model.AssignItemToTurret(1, x40.DisplayName);
            model.AssignItemToTurret(2, "Empty");
            Assert.Equal(new[] { x4, x40, null, null, null, null }, turret.MountedByPosition);
            Assert.Equal(new[] { x10, x20 }, turret.Unmounted.OrderBy(o => o.NominalMag));

            Assert.Equal(0, model.MakeTurretItemAvailable(5, 1));
            Assert.Equal(5, model.MakeTurretItemAvailable(0, -1));
            Assert.Equal(new[] { 0, 0, 5 }, accessible);   // Setup brings position 0 in first
        }

        [Fact]
        public void CondenserCenteringGoesToTheGridSlidesSmallCrosshairInsideA3By2mmBox()
        {
            // One fluorescence region, then the four brightfield slide regions: grid slide 3 (the
            // default) is region 4.
            var regions = new List<StageRegion> { new StageRegion { Type = StageRegionType.Fluorescence } };
            regions.AddRange(Enumerable.Repeat(new StageRegion { Type = StageRegionType.BrightField }, 4));
            var moves = new List<object>();
            var scanner = Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["get_StageInfo"] = a => Answer<IStageInfo>(new Dictionary<string, Func<object[], object>> { ["get_Regions"] = b => regions }),
                ["MoveToRegionCenter"] = a => { moves.Add(a[0]); return null; },
                ["MoveToXY"] = a => { moves.Add(a[0]); return null; },
            });
            var limits = new List<RectangleD>();
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<Lego.Util.XYStageLimitsMessage>(recipient, (r, m) => limits.Add(m.Limit));
            try
            {
                new CondenserAlignmentModel(scanner).SetupForCenteringAndHeightAdjustment();
            }
            finally
            {
                WeakReferenceMessenger.Default.UnregisterAll(recipient);
            }

            Assert.Equal(new object[] { 4, new PointD(19000, 40000) }, moves);
            Assert.Equal(new[] { RectangleD.Empty, new RectangleD(17500, 39000, 3000, 2000) }, limits);
        }

        [Fact]
        public void SystemTestsOpenOnlyOnAConnectedScannerAndSeeACarrierUnlessItIsMissing()
        {
            var carrier = LegoCarrierStatus.LegoCarrierType.Missing;
            bool connected = false;
            var model = new SysConfTestModel(Answer<ILegoServiceScanner>(new Dictionary<string, Func<object[], object>>
            {
                ["get_IsConnected"] = a => connected,
                ["GetCarrierType"] = a => carrier,
            }));
            Assert.False(model.CheckCanOpen());
            connected = true;
            Assert.True(model.CheckCanOpen());
            Assert.False(model.IsAnyCarrierOnStage());
            carrier = LegoCarrierStatus.LegoCarrierType.Slide;
            Assert.True(model.IsAnyCarrierOnStage());
            Assert.False(new SysConfTestModel(null).CheckCanOpen());
        }
    }
}

namespace Tests
{
    using System.Reflection;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Threading;
    using Dralaren.Acquisition;
    using Lego.Acquisition;
    using Lego.Data;
    using Lego.Hardware;
    using Mango.Data;
    using Prinera.Fluidics;

    // Rules of the fluidics and microscope models that the job tests above do not reach: the
    // calibration's plate checks and reservoir geometry, the stress and slip tests' counting,
    // cancelling and failure reports, and the objective-magnification setup check.
    [Collection("ConfigUtils")]
    public class AlignmentRuleTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "alignrules_" + Guid.NewGuid().ToString("N"));

        public AlignmentRuleTests()
        {
            Directory.CreateDirectory(m_dir);
            ConfigUtils.ConfigFilePath = Path.Combine(m_dir, "Config.xml");
        }

        public void Dispose() => Directory.Delete(m_dir, true);

        private FluidicsTester Connected(int layout)
        {
            string path = Path.Combine(m_dir, "FluidicsInstrument.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV" + layout), path, true);
            var instrument = new FluidicsTester(path, true);
            instrument.Connect();
            return instrument;
        }

        // Passes each call to the target (if any) unless the test answers it itself.
        private sealed class Intercept<T> : RealProxy
        {
            private readonly object m_target;
            private readonly Dictionary<string, Func<object[], object>> m_answers;

            private Intercept(object target, Dictionary<string, Func<object[], object>> answers) : base(typeof(T)) { m_target = target; m_answers = answers; }

            public static T Over(object target, Dictionary<string, Func<object[], object>> answers) => (T)new Intercept<T>(target, answers).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    object result = m_answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                        : m_target != null ? call.MethodBase.Invoke(m_target, call.Args) : throw new NotSupportedException(call.MethodName);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e) { return new ReturnMessage(e.InnerException, call); }
                catch (Exception e) { return new ReturnMessage(e, call); }
            }
        }

        private class Reports : IProgress<string>
        {
            public readonly List<string> All = new List<string>();
            public void Report(string value) => All.Add(value);
        }

        [Fact]
        public void CalibrationHoldsTheRecordedH12ToThePlatesPredictionAndThePlateBelowTheZTravel()
        {
            var instrument = Connected(1);
            var model = new FluidicsCalibrationModel(instrument);
            var warnings = new List<string>();
            model.ShowOKWarningDialogEvent += (message, title) => warnings.Add(title);
            PointD_3D a1 = model.WellPlateA1Point3D, a12 = model.WellPlateA12Point3D, h1 = model.WellPlateH1Point3D;
            int max = instrument.RobotMaxMoveZMicrons, z = max / 2;
            // Corners at the given heights; H12 recorded where the plate puts it, plus an error.
            Func<double, double, double, double, double, Exception> validate = (zA1, zA12, zH1, dx, dz) =>
            {
                model.WellPlateA1Point3D = new PointD_3D(a1.X, a1.Y, zA1);
                model.WellPlateA12Point3D = new PointD_3D(a12.X, a12.Y, zA12);
                model.WellPlateH1Point3D = new PointD_3D(h1.X, h1.Y, zH1);
                model.WellPlateH12Point3D = new PointD_3D(h1.X + a12.X - a1.X + dx, h1.Y + a12.Y - a1.Y, zH1 + zA12 - zA1 + dz);
                return Record.Exception(() => model.ValidateWellPlateLocations());
            };

            Assert.Null(validate(z, z, z, 1000, 1000));   // both 1000 um tolerances are inclusive
            Assert.IsType<WellPlateWarningException>(validate(z, z, z, 1001, 0));
            Assert.IsType<WellPlateWarningException>(validate(z, z, z, 0, 1001));
            Assert.Null(validate(max - 2005, max - 1005, max - 1005, 0, 0));   // H12 at 5 um below the travel
            Assert.IsType<PlateZMaxException>(validate(max - 2004, max - 1004, max - 1004, 0, 0));
            Assert.Empty(warnings);
            Assert.Null(validate(z, z + 1500, z, 0, 0));
            Assert.Empty(warnings);
            Assert.Null(validate(z, z + 1501, z, 0, 0));   // a tilted plate only warns
            Assert.Equal(new[] { "Validation Warning" }, warnings);

            Assert.True(model.IsZBeyondMaxTravel(max));
            Assert.False(model.IsZBeyondMaxTravel(max - 1));
        }

        [Fact]
        public void ReservoirCalibrationPlacesTheColumn23mmEachSideOfBAndRefusesOtherColumns()
        {
            var lv1 = Connected(1);
            var model = new FluidicsCalibrationModel(lv1);
            model.SetLeftReservoirLocations(1, new PointD_3D(50000, 30000, 1234.9));
            Assert.Equal(new System.Drawing.Point(73000, 30000), lv1.GetXYPosition(lv1.ReservoirLeftA2));
            Assert.Equal(new System.Drawing.Point(50000, 30000), lv1.GetXYPosition(lv1.ReservoirLeftB2));
            Assert.Equal(new System.Drawing.Point(27000, 30000), lv1.GetXYPosition(lv1.ReservoirLeftC2));
            Assert.Equal(1234, lv1.GetHeight(lv1.ReservoirLeftB2));
            Assert.Throws<ArgumentException>(() => model.SetLeftReservoirLocations(2, new PointD_3D(50000, 30000, 0)));

            var lv2 = Connected(2);
            new FluidicsCalibrationModel(lv2).SetRightReservoirLocations(new PointD_3D(60000, 20000, 900));
            Assert.Equal(new System.Drawing.Point(83000, 20000), lv2.GetXYPosition(lv2.ReservoirRightA1));
            Assert.Equal(new System.Drawing.Point(60000, 20000), lv2.GetXYPosition(lv2.ReservoirRightB1));
            Assert.Equal(900, lv2.GetHeight(lv2.ReservoirRightB1));
        }

        [Theory]
        [InlineData(1, "Estimated Run Time = 0 hours 7 minutes 30 seconds")]    // 5 cycles at 90 s
        [InlineData(2, "Estimated Run Time = 0 hours 9 minutes 10 seconds")]    // 5 cycles at 110 s
        public void RobotTestEstimatesFollowTheLayoutAndTheCycleCount(int layout, string stress)
        {
            var instrument = Connected(layout);
            Assert.Equal(stress, new RobotStressTestModel(instrument).EstimatedRunTimeText);
            var slip = new ZRobotSlipTestModel(instrument);
            Assert.Equal("00:03:00", slip.EstimatedTimeText);   // 10 cycles at 18 s
            slip.NumberOfCycles = 200;
            Assert.Equal("01:00:00", slip.EstimatedTimeText);
        }

        [Fact]
        public void StressTestCancelStopsBeforeTheNextMoveRehomesAndCountsNoPartCycle()
        {
            var tester = Connected(2);
            tester.InitializeRobot();
            var cancel = new CancellationTokenSource();
            int moves = 0, logged = 0;
            var instrument = Intercept<IConfigurableInstrument>.Over(tester, new Dictionary<string, Func<object[], object>>
            {
                ["MoveToZNoRetry"] = a =>
                {
                    tester.MoveToZNoRetry((DeckLocation)a[0], (int)a[1]);
                    if (++moves == 3) cancel.Cancel();
                    return null;
                },
                ["GetEncoderPosition"] = a => { logged++; return tester.GetEncoderPosition(); },
            });
            var progress = new Reports();
            new RobotStressTestModel(instrument).RunStressTest(cancel, progress, 2);

            Assert.Equal(3, moves);
            Assert.Equal(0, logged);
            Assert.Equal(2, progress.All.Count);
            Assert.StartsWith("Cycle 1 of 2.", progress.All[0]);
            Assert.Equal("Cancelling Robot Test", progress.All[1]);
            Assert.Equal(System.Drawing.Point.Empty, tester.GetMotorXYPositionInMicrons());
        }

        [Theory]
        [InlineData(1, "invalid", "Homing in progress. Home robot before starting a test")]
        [InlineData(2, "invalid", "Test completed, but homing encountered an error. Verify that robot is in a safe position.")]
        [InlineData(1, "other", "Z-Robot slip Test: Failed. Abort")]
        [InlineData(0, "critical", "Z-Robot slip Test: Failed. Abort")]
        public void SlipTestReportsWhichStepFailed(int failingHoming, string failure, string result)
        {
            var tester = Connected(1);
            tester.Pause = 0;
            int homings = 0;
            Func<Exception> fault = () => failure == "invalid" ? new InvalidOperationException() : failure == "other" ? new TimeoutException() : new Prinera.Fluidics.Hardware.RobotCriticalMotionException("slip");
            var instrument = Intercept<IConfigurableInstrument>.Over(tester, new Dictionary<string, Func<object[], object>>
            {
                ["HomeFromCurrentPosition"] = a => { if (++homings == failingHoming) throw fault(); tester.HomeFromCurrentPosition(); return null; },
                ["MoveToZNoRetry"] = a => { if (failingHoming == 0 && (int)a[1] > 0) throw fault(); tester.MoveToZNoRetry((DeckLocation)a[0], (int)a[1]); return null; },
            });
            var model = new ZRobotSlipTestModel(instrument);
            model.RunSlipTest(new CancellationTokenSource(), new Reports(), 2);
            Assert.Equal(result, model.TestResults);
        }

        [Fact]
        public void SlipTestCancelHomesAndLeavesNoResult()
        {
            var tester = Connected(1);
            tester.Pause = 0;
            var model = new ZRobotSlipTestModel(tester);
            model.RunSlipTest(new CancellationTokenSource(), new Reports(), 1);
            Assert.NotEmpty(model.TestResults);

            var cancel = new CancellationTokenSource();
            var progress = new Reports();
            model.RunSlipTest(cancel, new Progress(r => { progress.Report(r); if (r == "Cycle number: 2") cancel.Cancel(); }), 3);
            Assert.Equal(new[] { "Cycle number: 1", "Cycle number: 2", "Received stop request, canceling task..." }, progress.All);
            Assert.Equal(string.Empty, model.TestResults);
            Assert.Equal(System.Drawing.Point.Empty, tester.GetMotorXYPositionInMicrons());
        }

        private sealed class Progress : IProgress<string>
        {
            private readonly Action<string> m_report;
            public Progress(Action<string> report) { m_report = report; }
            public void Report(string value) => m_report(value);
        }

        // A 200 um square of a smooth test pattern at 1 um per pixel; (cx, cy) is where the view's
        // corner falls on the pattern, in pixels.
        private static MonoImageWithExtent<ushort> View(double left, double top, int cx, int cy)
        {
            var image = new ushort[200, 200];
            for (int y = 0; y < 200; y++)
                for (int x = 0; x < 200; x++)
                {
                    double px = x + cx, py = y + cy;
                    image[y, x] = (ushort)(15000 + 5000 * Math.Sin(px / 7.0) * Math.Cos(py / 11.0) + 4000 * Math.Sin((px + 2 * py) / 13.0) + 3000 * Math.Cos((3 * px - py) / 17.0));
                }
            return new MonoImageWithExtent<ushort> { Image = image, Extent = new RectangleD(left, top, 200, 200) };
        }

        [Theory]
        [InlineData(50, MagCalculationResult.CalculationStatus.Success)]              // Y within 1/50 of X
        [InlineData(200, MagCalculationResult.CalculationStatus.Marginal)]            // within 5/200
        [InlineData(1000, MagCalculationResult.CalculationStatus.XYMismatchExcessive)]
        public void MagnificationComesFromTheRegisteredShiftsAndYIsJudgedAgainstXBySensorWidth(int sensorWidth, MagCalculationResult.CalculationStatus status)
        {
            var scanner = Intercept<ILegoSlideScanner>.Over(null, new Dictionary<string, Func<object[], object>>
            {
                ["get_VirtualSensorPatch"] = a => new System.Drawing.Rectangle(0, 0, sensorWidth, sensorWidth),
            });
            // A 100 um stage move shifts the view 100 px in X (true 10x) but only 99 px in Y.
            MagCalculationResult result = ObjectiveMagCalculator.Calculate(scanner, View(0, 0, 0, 0), View(100, 0, 100, 0), View(0, 100, 0, 99), new Objective("10x", 10f));
            Assert.Equal(status, result.Status);
            Assert.Equal(10, result.ActualMagnificationX, 6);
            Assert.Equal(10.0 * 100 / 101, result.ActualMagnificationY, 6);
            Assert.Equal((10 + 10.0 * 100 / 101) / 2, result.ActualMeanMagnification, 6);
        }

        private static FilterPair Filter(string id) => new FilterPair(
            new ExcitationFilter(new FixedFilter("ex" + id, "m", "ex" + id, new[] { new Range<float>(400, 420) }), new[] { "X" }),
            new EmissionFilter(new FixedFilter("em" + id, "m", "em" + id, new[] { new Range<float>(500, 560) }), new Band[0]), true);

        // The wedge run on a 10x objective that magnifies actualMag, for which Get_MPP gives 0.8 um
        // per pixel, as the scanner works it out from the actual magnification; each filter's view
        // lies 1 px from the brightfield one, and the failing filters cannot be imaged.
        private WedgeCorrectionModel WedgeRun(float actualMag, FilterPair[] filters, params FilterPair[] failing)
        {
            var objective = new Objective("10x", 10f) { ActualMag = actualMag };
            var scope = Intercept<IMicroscopeInfo>.Over(null, new Dictionary<string, Func<object[], object>>
            {
                ["get_Filters"] = a => filters,
                ["get_CurrentObjective"] = a => objective,
            });
            Func<object, int, object> take = (projection, shift) =>
            {
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(View(0, 0, shift, 0).Image, System.Runtime.InteropServices.GCHandleType.Pinned);
                try { return new List<MonoImageWithExtent<ushort>> { (MonoImageWithExtent<ushort>)((Delegate)projection).DynamicInvoke(new Scanner.Data.ImagePipelineInfo(handle.AddrOfPinnedObject(), new System.Drawing.Size(200, 200), 0, 0)) }; }
                finally { handle.Free(); }
            };
            var scanner = Intercept<ILegoServiceScanner>.Over(null, new Dictionary<string, Func<object[], object>>
            {
                ["get_ScopeInfo"] = a => scope,
                ["get_FiltersExcludedFromEpiImaging"] = a => new string[0],
                ["get_StageInfo"] = a => Intercept<IStageInfo>.Over(null, new Dictionary<string, Func<object[], object>> { ["get_CurrentPosition"] = b => new PointD_3D(0, 0, 0) }),
                ["Get_MPP"] = a => new SizeD(0.8, 0.8),
                ["TakeBFMonoImages"] = a => take(a[5], 0),
                ["TakeBFMonoImagesWithEpiFilter"] = a => failing.Contains((FilterPair)a[2]) ? throw new TimeoutException() : take(a[6], 1),
            });
            var model = new WedgeCorrectionModel(scanner);
            model.UpdateFilters();
            model.CalculateWedgeCorrection(new Reports(), m_dir);
            return model;
        }

        // The same views give the same wedge whether or not the objective's actual magnification
        // is its nominal one: Get_MPP already holds the actual magnification.
        [Fact]
        public void WedgeOffsetUsesTheScannersMicronsPerPixelAsItIs()
        {
            var filter = Filter("A");
            WedgeRun(10f, new[] { filter }).SaveToConfig();
            PointD atNominal = EpiFilterWedge.Get(filter.IDString).Value;
            WedgeRun(12.5f, new[] { filter }).SaveToConfig();
            Assert.NotEqual(0, atNominal.X);
            Assert.Equal(atNominal, EpiFilterWedge.Get(filter.IDString).Value);
        }

        [Fact]
        public void WedgeSaveKeepsTheOffsetsMeasuredAndLeavesOutAFilterThatFailedEveryPass()
        {
            FilterPair good = Filter("A"), bad = Filter("B");
            var model = WedgeRun(10f, new[] { good, bad }, bad);
            model.SaveToConfig();
            Assert.NotNull(EpiFilterWedge.Get(good.IDString));
            Assert.Null(EpiFilterWedge.Get(bad.IDString));
            Assert.Single(model.GetCalculatedWedgeInfoList());
        }

        [Fact]
        public void ObjectiveMagSetupNeedsAConnectedScannerWith10xAndOnAScantrexThe20xLwd()
        {
            var mounted = new List<Objective> { new Objective("4x", 4f), new Objective("20x", 20f) };
            bool connected = false;
            var scope = Intercept<IMicroscopeInfo>.Over(null, new Dictionary<string, Func<object[], object>> { ["get_Objectives"] = a => mounted });
            var scanner = Intercept<ILegoServiceScanner>.Over(null, new Dictionary<string, Func<object[], object>>
            {
                ["get_IsConnected"] = a => connected,
                ["get_ScopeInfo"] = a => scope,
            });
            var model = new ObjectiveMagModel(scanner);

            Assert.False(model.IsSetUp(out MessageForUserDto msg));
            Assert.Equal("Connect to the hardware first.", msg.Message);
            connected = true;
            Assert.False(model.IsSetUp(out msg));
            Assert.Equal("These objectives are not installed: 10x,", msg.Message);
            mounted.Add(new Objective("10x", 10f));
            Assert.True(model.IsSetUp(out msg));
            Assert.Null(msg);

            ConfigHelper.IsScantrex = true;
            try
            {
                Assert.False(model.IsSetUp(out msg));
                Assert.Equal("These objectives are not installed: 20xLWD,", msg.Message);
                mounted.Add(new Objective("20xLWD", 20f));
                Assert.True(model.IsSetUp(out msg));
            }
            finally
            {
                ConfigHelper.IsScantrex = false;
            }
        }

        [Fact]
        public void SystemTestRunCountsPassedTestsAsPassedAndGoesOnToTheSequences()
        {
            // The tests do not compile against the NUnit engine's API, so its interfaces are faked by name.
            Func<string, Type> api = name => Type.GetType("NUnit.Engine." + name + ", nunit.engine.api", true);
            Func<string, Dictionary<string, Func<object[], object>>, object> fake = (name, answers) =>
                typeof(Intercept<>).MakeGenericType(api(name)).GetMethod("Over").Invoke(null, new object[] { null, answers });
            var runs = new List<string>();
            object filters = fake("ITestFilterBuilder", new Dictionary<string, Func<object[], object>>
            {
                ["SelectWhere"] = a => { runs.Add((string)a[0]); return null; },
                ["GetFilter"] = a => api("TestFilter").GetField("Empty").GetValue(null),
            });
            object service = fake("ITestFilterService", new Dictionary<string, Func<object[], object>> { ["GetTestFilterBuilder"] = a => filters });
            object services = fake("IServiceLocator", new Dictionary<string, Func<object[], object>> { ["GetService"] = a => service });
            object engine = fake("ITestEngine", new Dictionary<string, Func<object[], object>> { ["get_Services"] = a => services });
            object nunit = fake("ITestRunner", new Dictionary<string, Func<object[], object>>
            {
                ["Run"] = a =>
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.LoadXml("<test-run><test-case fullname='T.A' result='Passed'/></test-run>");
                    return doc.DocumentElement;
                },
            });
            // The engine and its runner come from the console runner's tools; stand them in for the constructor's.
            var runner = (TestRunner)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TestRunner));
            foreach (var (field, value) in new (string, object)[] { ("mITestRunner", nunit), ("mTestEngine", engine), ("mStopOnError", true), ("mSaveTestRunResultsLocation", m_dir) })
                typeof(TestRunner).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, value);

            string summary = runner.RunAllTests();

            Assert.Equal(new[] { "cat!=TEST_SEQUENCE", "cat==TEST_SEQUENCE" }, runs);
            Assert.DoesNotContain("See log files", summary);
            Assert.Single(Directory.GetFiles(m_dir, "Pass Two_TestRunResults_*.xml"));
        }
    }
}
