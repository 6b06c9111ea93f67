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
