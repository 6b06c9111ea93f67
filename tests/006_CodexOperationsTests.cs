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
}
