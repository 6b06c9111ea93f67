using System;
using System.IO;
using System.Linq;
using System.Threading;
using CodexOperations;
using FenteRia;
using Fluidics.Test;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using Xunit;

namespace Tests
{
    public class CodexOperationsTests
    {
        // As the app does, log once (loading NLog) before the serializer's type registry first scans.
        static CodexOperationsTests() => Log.TraceInformation("codex operations tests");

        private static CodexExperiment CodexHybridization(Instrument inst, bool firstCycle)
        {
            var builder = new CodexExperimentBuilder(inst);
            new CodexDirector { CodexBuilder = builder }.BuildHybridization(inst.Plate96.GetWell(0, 0), firstCycle);
            return builder.GetExperimentResult();
        }

        private static string TempFile() => Path.Combine(Path.GetTempPath(), "codex_" + Guid.NewGuid().ToString("N") + ".xml");

        [Fact]
        public void CodexHybridizationTotalsFollowFromItsSteps()
        {
            var inst = new Instrument(1);
            CodexExperiment first = CodexHybridization(inst, firstCycle: true);
            CodexExperiment later = CodexHybridization(inst, firstCycle: false);

            // DMSO: line prime 4000, 90% mix 4680, 20% mix 1040. Buffer: line rinse 4000, 20% mix 4160, wash 2500.
            Assert.Equal(9.72, first.GetDMSOMlNeeded(), 6);
            Assert.Equal(10.66, first.GetBufferMlNeeded(), 6);
            // Reservoir 1 gets the 5200 ul 20% mix; prime 2500, reporter delivery 1800 and the 20% wash
            // (800 on the first cycle, 500 later) draw from it.
            Assert.Equal(0.1, first.GetReservoir1ContentsMl(), 6);
            Assert.Equal(0.4, later.GetReservoir1ContentsMl(), 6);
            // The run time adds up the steps' times: at least the 180 s incubation and the robot's hyb time.
            Assert.True(first.GetEstimatedRunTimeSec() > 180 + EstimatedTimeCalculator.CodexHybRobotTimeMsec() / 1000);
        }

        [Fact]
        public void ProteinHybridizationTotalsFollowFromItsSteps()
        {
            var inst = new Instrument(2);
            var builder = new ProteinExperimentBuilder(inst, inst.SampleChamber);
            var director = new ProteinDirector { Builder = builder };
            director.BuildHybridization(inst.Plate96.GetWell(0, 0), firstCycle: true);
            CodexExperiment first = builder.GetExperimentResult();
            director.BuildHybridization(inst.Plate96.GetWell(0, 1), firstCycle: false);
            CodexExperiment later = builder.GetExperimentResult();

            // CAB1: reservoir 3150, sample prime 2500, wash 5000; the first cycle adds a 3000 line prime and 5000 more to the reservoir.
            Assert.Equal(18.65, first.GetCAB1MlNeeded(), 6);
            Assert.Equal(10.65, later.GetCAB1MlNeeded(), 6);
            Assert.Equal(3.0, first.GetCAB2MlNeeded(), 6);
            Assert.Equal(0.0, later.GetCAB2MlNeeded(), 6);
            // Reporter delivery draws exactly the 3150 ul a cycle puts in the left reservoir.
            Assert.Equal(5.0, first.GetReservoir1ContentsMl(), 6);
            Assert.Equal(0.0, later.GetReservoir1ContentsMl(), 6);
            Assert.True(first.GetEstimatedRunTimeSec() > later.GetEstimatedRunTimeSec());
        }

        [Fact]
        public void SavedExperimentLoadsBackEqual()
        {
            var inst = new Instrument(1);
            var builder = new CodexExperimentBuilder(inst);
            var director = new CodexDirector { CodexBuilder = builder };
            director.BuildHybridization(inst.Plate96.GetWell(2, 3), firstCycle: true);
            director.BuildDeHybridization(inst.Plate96.GetWell(2, 3), firstCycle: false);
            CodexExperiment saved = builder.GetExperimentResult();
            string path = TempFile();
            try
            {
                saved.SaveToFile(path);
                CodexExperiment loaded = CodexExperiment.LoadFromFile(path, inst);

                Assert.Equal(saved.GetTasks().Select(t => t.GetType().Name + "/" + t.TaskName),
                             loaded.GetTasks().Select(t => t.GetType().Name + "/" + t.TaskName));
                Assert.Equal(saved.GetDMSOMlNeeded(), loaded.GetDMSOMlNeeded());
                Assert.Equal(saved.GetBufferMlNeeded(), loaded.GetBufferMlNeeded());
                Assert.Equal(saved.GetWasteMlProduced(), loaded.GetWasteMlProduced());
                Assert.Equal(saved.GetReservoir1ContentsMl(), loaded.GetReservoir1ContentsMl());
                Assert.Equal(saved.GetReservoir2ContentsMl(), loaded.GetReservoir2ContentsMl());
                Assert.Equal(saved.GetTotalDispensedToSample(inst.SampleChamber), loaded.GetTotalDispensedToSample(inst.SampleChamber));
                Assert.Equal(saved.GetEstimatedRunTimeSec(), loaded.GetEstimatedRunTimeSec());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavedAcdRnaReportersOnExperimentLoadsBackEqual()
        {
            var inst = new Instrument(2);
            var builder = new AcdRnaExperimentBuilder(inst, inst.SampleChamber);
            new AcdRnaDirector { AcdRnaBuilder = builder }.BuildReportersOn(inst.Plate96.GetWell(0, 0), inst.Plate96.GetWell(0, 1), inst.Plate96.GetWell(0, 2));
            CodexExperiment saved = builder.GetExperimentResult();
            string path = TempFile();
            try
            {
                saved.SaveToFile(path);
                CodexExperiment loaded = CodexExperiment.LoadFromFile(path, inst);

                Assert.Equal(saved.GetTasks().Select(t => t.GetType().Name), loaded.GetTasks().Select(t => t.GetType().Name));
                Assert.Equal(saved.GetTotalMlDrawnFromRightRes0(), loaded.GetTotalMlDrawnFromRightRes0());
                Assert.Equal(saved.GetTotalDispensedToSample(inst.SampleChamber), loaded.GetTotalDispensedToSample(inst.SampleChamber));
                Assert.Equal(saved.GetEstimatedRunTimeSec(), loaded.GetEstimatedRunTimeSec());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A version 1 CAB2 step keeps no first volume; with one dispense it is the whole volume.
        [Fact]
        public void Version1Cab2StepWithOneDispenseDispensesItsWholeVolume()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2");
            string path = TempFile();
            using (var tester = new FluidicsTester(config, false))
            try
            {
                tester.Connect();
                tester.Initialize();
                var exp = new CodexExperiment(tester);
                exp.AddTask(new TransferCAB2ToSample(tester, "t", "", 100, 100, 0, 1, 0, tester.SampleChamber));
                exp.SaveToFile(path);
                var xml = System.Xml.Linq.XDocument.Load(path);
                var step = xml.Descendants("InitDispense").Single().Parent;
                step.Element("Version").Value = "1";
                step.Element("IncubationSec").Remove();
                step.Element("InitDispense").Remove();
                xml.Save(path);

                foreach (IFluidicsTask task in CodexExperiment.LoadFromFile(path, tester).GetTasks())
                    task.Process(CancellationToken.None);
                Assert.Equal(100, tester.DispensedUlByPort[PumpChannel.SampleChamber1]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MaintenanceWashRunsOnTheSimulatedInstrumentAndDrawsWhatItsStepsSay()
        {
            string path = TempFile();
            try
            {
                var calibration = new Instrument(1);
                calibration.SetXYZLocation(calibration.WastePort, new PointD_3D(10000, 20000, 3000));
                calibration.SaveToFile(path);
                using (var tester = new FluidicsTester(path, false))
                {
                    tester.Connect();
                    tester.Initialize();
                    var builder = new MaintenanceExperimentBuilder(tester);
                    new MaintenanceDirector { MaintenanceBuilder = builder }.BuildMaintenanceWash();
                    CodexExperiment wash = builder.GetExperimentResult();

                    foreach (IFluidicsTask task in wash.GetTasks())
                        task.Process(CancellationToken.None);

                    int Drawn(PumpChannel p) => tester.DrawnUlByPort.TryGetValue(p, out int ul) ? ul : 0;
                    int Dispensed(PumpChannel p) => tester.DispensedUlByPort.TryGetValue(p, out int ul) ? ul : 0;
                    Assert.Equal(10000, Drawn(PumpChannel.WaterBottle));
                    Assert.Equal(wash.GetWaterMlNeeded() * 1000, Drawn(PumpChannel.WaterBottle));
                    Assert.Equal(wash.GetBufferMlNeeded() * 1000, Drawn(PumpChannel.AC1BufferBottle));
                    Assert.Equal(wash.GetDMSOMlNeeded() * 1000, Drawn(PumpChannel.DmsoBottle));
                    Assert.Equal(wash.GetTotalDispensedToSample(tester.SampleChamber) * 1000, Dispensed(PumpChannel.SampleChamber1));
                    Assert.Equal(wash.GetWasteMlProduced() * 1000, Dispensed(PumpChannel.Cannula) + Dispensed(PumpChannel.SampleChamber1));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StepsRefuseWellsOfTheWrongKind()
        {
            var inst = new Instrument(1);
            Well plateWell = inst.Plate96.GetWell(0, 0);

            Assert.Throws<ArgumentException>(() => new TransferReservoirToSample(inst, "t", "", plateWell, 100, 100, 1, inst.SampleChamber));
            Assert.Throws<ArgumentException>(() => new TransferWellPlateToSample(inst, "t", "", inst.ReservoirLeftB1, 100, inst.SampleChamber));
            Assert.Throws<ArgumentException>(() => new CodexExperimentBuilder(inst).BuildEmptyReservoirs(6000, 100));
        }

        [Fact]
        public void TimeEstimatesPadWasteMoreThanWashAndLetACallersWaitReplaceThePadding()
        {
            double Pump(int ul) => InstrumentUtils.PumpOperationTimeMsec(ul, 5);

            Assert.Equal(2500, EstimatedTimeCalculator.DrawAndDispenseTimeMsec(1000, 5, 800, 5, isWaste: true)
                             - EstimatedTimeCalculator.DrawAndDispenseTimeMsec(1000, 5, 800, 5, isWaste: false), 6);
            Assert.Equal(3 * 500, EstimatedTimeCalculator.DrawAndDispenseByStepsTimeMsec(1000, 5, 200, 5, 3, useWait: false, waitTimeMs: 100)
                                - EstimatedTimeCalculator.DrawAndDispenseByStepsTimeMsec(1000, 5, 200, 5, 3, useWait: true, waitTimeMs: 100), 6);
            Assert.Equal(Pump(1000) + 2000, EstimatedTimeCalculator.DrawAndDispenseByStepsTimeMsec(1000, 5, 200, 5, 0), 6);
            Assert.Equal(Pump(300) + Pump(100) + 10 + Pump(200) + 20 + 2000,
                EstimatedTimeCalculator.DrawAndVaryDispenseTimeMsec(300, 5, new System.Collections.Generic.List<(int, int)> { (100, 10), (200, 20) }, 5), 6);

            var lv1 = new Instrument(1);
            Assert.Equal(9000, EstimatedTimeCalculator.ZeroPumpTimeMsec(lv1));
            Assert.Equal(20000, EstimatedTimeCalculator.ZeroPumpTimeMsec(lv1, lv1.ReservoirLeftB1));
            Assert.Equal(31000, EstimatedTimeCalculator.ZeroPumpTimeMsec(new Instrument(2), lv1.ReservoirLeftB1));
        }

        [Theory]
        [InlineData(5000, 100, "5000,2500,2600")]
        [InlineData(5000, 7500, "5000,2500,5000,5000,0")]
        public void FinalEmptyReservoirSplitsEachVolumePlus2500IntoFullStrokesAndARemainder(int res1Ul, int res2Ul, string strokesUl)
        {
            var inst = new Instrument(1);
            var builder = new CodexExperimentBuilder(inst);
            new CodexDirector { CodexBuilder = builder }.BuildFinalEmptyReservoir(res1Ul, res2Ul);
            CodexExperiment empty = builder.GetExperimentResult();

            Assert.Equal(strokesUl, string.Join(",", empty.GetTasks().OfType<ReservoirWithdrawer>().Select(t => t.MicroLitersWasteProduced())));
            Assert.Equal((res1Ul + 2500) / 1000.0, empty.GetTotalMlDrawnFromRes1(), 6);
            Assert.Equal((res2Ul + 2500) / 1000.0, empty.GetTotalMlDrawnFromRes2(), 6);
            Assert.Throws<ArgumentException>(() => builder.BuildEmptyReservoir(inst.Plate96.GetWell(0, 0)));
        }

        [Fact]
        public void AcdRnaPrimingFillsReservoir4MoreOnTheFirstCycleAndCountsTheSecondChamberAsWaste()
        {
            var inst = new Instrument(2);
            var builder = new AcdRnaExperimentBuilder(inst, inst.SampleChamber2);
            var director = new AcdRnaDirector { AcdRnaBuilder = builder };
            director.BuildPrimeLines(firstCycle: true);
            CodexExperiment first = builder.GetExperimentResult();
            director.BuildPrimeLines(firstCycle: false);
            CodexExperiment later = builder.GetExperimentResult();

            // Reservoir 4 gets 4000 + 5000 ul on the first cycle, 3250 later; the buffer prime adds 3000 from the bottle.
            Assert.Equal(9.0, first.GetTotalMlDispensedToRes4(), 6);
            Assert.Equal(3.25, later.GetTotalMlDispensedToRes4(), 6);
            Assert.Equal(12.0, first.GetBufferMlNeeded(), 6);
            Assert.Equal(6.5, first.GetACDMlNeeded(), 6);
            // The 2500 ul ACD sample prime goes to the chamber the builder was given.
            Assert.Equal(2.5, first.GetTotalDispensedToSample(inst.SampleChamber2), 6);
            Assert.Equal(0.0, first.GetTotalDispensedToSample(inst.SampleChamber), 6);
            // Waste: 3000 buffer prime and 4000 ACD prime to the waste port, 2500 through chamber 2.
            Assert.Equal(9.5, first.GetWasteMlProduced(), 6);
            Assert.Equal(9.5, later.GetWasteMlProduced(), 6);
        }
    }

    public class CodexOperationCycleTests
    {
        static CodexOperationCycleTests() => Log.TraceInformation("codex operation cycle tests");

        [Theory]
        [InlineData(true, 3.04, 3.04, 11.58)]
        [InlineData(false, 3.24, 4.52, 13.26)]
        public void CodexDehybridizationDrawsEachReservoirTwiceAndEmptiesThemOnlyAfterTheFirstCycle(bool firstCycle, double res1Ml, double res2Ml, double wasteMl)
        {
            var inst = new Instrument(1);
            var builder = new CodexExperimentBuilder(inst);
            new CodexDirector { CodexBuilder = builder }.BuildDeHybridization(inst.Plate96.GetWell(1, 1), firstCycle);
            CodexExperiment dehyb = builder.GetExperimentResult();

            // Two rounds of 520 + 1000 from B2 then from B1; later cycles also withdraw 200 (B1) and 1480 (B2) to waste.
            Assert.Equal(res1Ml, dehyb.GetTotalMlDrawnFromRes1(), 6);
            Assert.Equal(res2Ml, dehyb.GetTotalMlDrawnFromRes2(), 6);
            // Sample: 2 x (520 + 5 x 200 + 1500 + 520 + 1000) plus the 2500 anti-syphon buffer push.
            Assert.Equal(11.58, dehyb.GetTotalDispensedToSample(inst.SampleChamber), 6);
            Assert.Equal(5.5, dehyb.GetBufferMlNeeded(), 6);
            Assert.Equal(wasteMl, dehyb.GetWasteMlProduced(), 6);
        }

        [Theory]
        [InlineData(true, 4.0, 10.08)]
        [InlineData(false, 3.0, 9.08)]
        public void ProteinDehybridizationPushesBufferAgainstSiphoningOnlyOnTheLastCycle(bool lastCycle, double bufferMl, double sampleMl)
        {
            var inst = new Instrument(2);
            var builder = new ProteinExperimentBuilder(inst, inst.SampleChamber);
            new ProteinDirector { Builder = builder }.BuildDehybridization(inst.Plate96.GetWell(0, 0), lastCycle);
            CodexExperiment dehyb = builder.GetExperimentResult();

            // Two rounds of CAB2 1520, buffer 1500, CAB1 520 + 1000; then CAB1 1000 to the waste port.
            Assert.Equal(3.04, dehyb.GetCAB2MlNeeded(), 6);
            Assert.Equal(4.04, dehyb.GetCAB1MlNeeded(), 6);
            Assert.Equal(bufferMl, dehyb.GetBufferMlNeeded(), 6);
            Assert.Equal(sampleMl, dehyb.GetTotalDispensedToSample(inst.SampleChamber), 6);
            Assert.Equal(sampleMl + 1.0, dehyb.GetWasteMlProduced(), 6);
        }

        [Theory]
        [InlineData("dapi", 1.95)]
        [InlineData("on", 8.85)]
        [InlineData("off", 11.95)]
        public void AcdRnaStagesPushOutEverythingTheyDrawIncludingWhatAWellLeftInTheLine(string stage, double throughputMl)
        {
            var inst = new Instrument(2);
            var builder = new AcdRnaExperimentBuilder(inst, inst.SampleChamber);
            var director = new AcdRnaDirector { AcdRnaBuilder = builder };
            Well w1 = inst.Plate96.GetWell(0, 0), w2 = inst.Plate96.GetWell(0, 1), w3 = inst.Plate96.GetWell(0, 2);
            if (stage == "dapi") director.BuildDeliverDapi(w1);
            else if (stage == "on") director.BuildReportersOn(w1, w2, w3);
            else director.BuildReportersOff(w1);
            CodexExperiment exp = builder.GetExperimentResult();

            double plateMl = exp.GetTasks().Sum(t => t.PlateWellDrawUl(w1) + t.PlateWellDrawUl(w2) + t.PlateWellDrawUl(w3)) / 1000.0;
            double drawnMl = plateMl + exp.GetTotalMlDrawnFromRightRes0() + exp.GetTotalMlDrawnFromRes4()
                           + exp.GetBufferMlNeeded() + exp.GetACDMlNeeded();
            Assert.Equal(throughputMl, drawnMl, 6);
            Assert.Equal(throughputMl, exp.GetWasteMlProduced(), 6);
            if (stage == "on")
            {
                // Reporters-on draws from reservoir 4 exactly what a later cycle's priming refills (3250).
                Assert.Equal(3.25, exp.GetTotalMlDrawnFromRes4(), 6);
                Assert.Equal(0.6, plateMl, 6);
            }
        }

        [Fact]
        public void MaintenanceWashOnLayout2WashesBothChambersAndTheCabAndAcdLines()
        {
            var inst = new Instrument(2);
            var builder = new MaintenanceExperimentBuilder(inst);
            new MaintenanceDirector { MaintenanceBuilder = builder }.BuildMaintenanceWash();
            CodexExperiment wash = builder.GetExperimentResult();

            Assert.Equal(15.0, wash.GetWaterMlNeeded(), 6);
            Assert.Equal(5.0, wash.GetTotalDispensedToSample(inst.SampleChamber), 6);
            Assert.Equal(5.0, wash.GetTotalDispensedToSample(inst.SampleChamber2), 6);
            Assert.Equal(15.0, wash.GetCAB1MlNeeded() + wash.GetCAB2MlNeeded() + wash.GetACDMlNeeded(), 6);
            Assert.Equal(35.0, wash.GetWasteMlProduced(), 6);
        }

        [Fact]
        public void SplitDispensesOnTheSimulatedInstrumentMoveWhatTheTasksBookedEachStroke()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2");
            using (var tester = new FluidicsTester(config, false))
            {
                tester.Connect();
                tester.Initialize();
                var exp = new CodexExperiment(tester);
                // 100 first, then 3 x 50; 5 x 200 from one 1000 draw; 150 + 250 from one 400 draw.
                exp.AddTask(new TransferCAB2ToSample(tester, "t", "", 250, 100, 50, 4, 0, tester.SampleChamber));
                exp.AddTask(new TransferReservoirToSample(tester, "t", "", tester.ReservoirLeftB1, 1000, 200, 5, 0, tester.SampleChamber));
                exp.AddTask(new TransferResToSampleVaryDispense(tester, "t", "", tester.ReservoirRightB1, 400,
                    new System.Collections.Generic.List<(int, int)> { (150, 0), (250, 0) }, tester.SampleChamber));
                foreach (IFluidicsTask task in exp.GetTasks())
                    task.Process(CancellationToken.None);

                Assert.Equal(250, tester.DrawnUlByPort[PumpChannel.CAB2Bottle]);
                Assert.Equal(exp.GetCAB2MlNeeded() * 1000, tester.DrawnUlByPort[PumpChannel.CAB2Bottle], 6);
                Assert.Equal((exp.GetTotalMlDrawnFromRes1() + exp.GetTotalMlDrawnFromRightRes0()) * 1000, tester.DrawnUlByPort[PumpChannel.Cannula], 6);
                Assert.Equal(1650, tester.DispensedUlByPort[PumpChannel.SampleChamber1]);
                Assert.Equal(exp.GetTotalDispensedToSample(tester.SampleChamber) * 1000, tester.DispensedUlByPort[PumpChannel.SampleChamber1], 6);
            }
        }

        [Fact]
        public void StepsRefuseCountsAndVolumesOutOfRange()
        {
            var inst = new Instrument(2);
            SampleChamber chamber = inst.SampleChamber;
            // CAB2: at least one dispense, no negative incubation, and the draw must equal first + (n - 1) x later.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TransferCAB2ToSample(inst, "t", "", 0, 0, 0, 0, 0, chamber));
            Assert.Throws<ArgumentOutOfRangeException>(() => new TransferCAB2ToSample(inst, "t", "", 100, 100, 0, 1, -1, chamber));
            Assert.Throws<ArgumentOutOfRangeException>(() => new TransferCAB2ToSample(inst, "t", "", 251, 100, 50, 4, 0, chamber));
            Assert.Equal(100, new TransferCAB2ToSample(inst, "t", "", 100, 100, 999, 1, 0, chamber).MicroLitersToDispense(chamber));
            // Incubation: 1 to 2000 s.
            Assert.Throws<ArgumentException>(() => new Incubate(inst, 0));
            Assert.Throws<ArgumentException>(() => new Incubate(inst, 2001));
            new Incubate(inst, 2000);
            // Mixing: a reservoir well, at least one pass, a positive volume.
            Assert.Throws<ArgumentException>(() => new DMSOMixer(inst, "t", "", 100, inst.Plate96.GetWell(0, 0), 1));
            Assert.Throws<ArgumentException>(() => new DMSOMixer(inst, "t", "", 100, inst.ReservoirLeftB1, 0));
            Assert.Throws<ArgumentException>(() => new DMSOMixer(inst, "t", "", 0, inst.ReservoirLeftB1, 1));
            Assert.Throws<ArgumentException>(() => new TransferResToSampleVaryDispense(inst, "t", "", inst.Plate96.GetWell(0, 0), 100,
                new System.Collections.Generic.List<(int, int)> { (100, 0) }, chamber));
        }
    }
}
