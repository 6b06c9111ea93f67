using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using FenteRia;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using Xunit;

namespace Tests
{
    public class PrineraFluidicsTests
    {
        // The app has logged (loading NLog) before it first reads its instrument file; without that,
        // FenteRia's type registry fails under Mono while NLog loads in the middle of its scan.
        static PrineraFluidicsTests() => Log.TraceInformation("fluidics tests");

        // Every deck location a layout-2 instrument stores a position for.
        private static List<DeckLocation> Layout2Locations(Instrument i) => new List<DeckLocation>
        {
            i.Plate96.GetWell(0, 0), i.Plate96.GetWell(0, 11), i.Plate96.GetWell(7, 0), i.Plate96.GetWell(7, 11),
            i.ReservoirLeftA1, i.ReservoirLeftB1, i.ReservoirLeftC1, i.ReservoirLeftA4, i.ReservoirLeftB4, i.ReservoirLeftC4,
            i.ReservoirRightA1, i.ReservoirRightB1, i.Home, i.WastePort,
        };

        private static Instrument CalibratedLayout2()
        {
            var inst = new Instrument(2);
            int n = 0;
            foreach (DeckLocation loc in Layout2Locations(inst))
            {
                n++;
                inst.SetXYZLocation(loc, new PointD_3D(1000 * n, 2000 * n, 100 * n));
            }
            // Plate corners A1, A12 and H1 of a plate with the nominal 9 mm pitch.
            inst.SetXYZLocation(inst.Plate96.GetWell(0, 0), new PointD_3D(100000, 150000, 20000));
            inst.SetXYZLocation(inst.Plate96.GetWell(0, 11), new PointD_3D(100000, 51000, 20000));
            inst.SetXYZLocation(inst.Plate96.GetWell(7, 0), new PointD_3D(37000, 150000, 20500));
            return inst;
        }

        [Fact]
        public void LoadFromFileReadsTheFileSaveWroteAndSettersWriteItBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "fluidics_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Instrument inst = CalibratedLayout2();
                inst.SetXYLocation(inst.WastePort, new Point(12345, 23456));
                inst.SetBottleTare(inst.BufferBottle, 123.5);
                inst.GramsPerVolt = 250.0;
                inst.SaveToFile(path);

                Instrument loaded = Instrument.LoadFromFile(path);
                Assert.Equal(2, loaded.LayoutVersion);
                Assert.Equal(new Point(12345, 23456), loaded.GetXYPosition(loaded.WastePort));
                Assert.Equal(inst.GetHeight(inst.ReservoirRightB1), loaded.GetHeight(loaded.ReservoirRightB1));
                Assert.Equal(123.5, loaded.m_bottleLayout.BottleTareGrams[loaded.BufferBottle.ID]);
                Assert.Equal(250.0, loaded.GramsPerVolt);

                loaded.SetHeight(loaded.WastePort, 4321);
                Assert.Equal(4321, Instrument.LoadFromFile(path).GetHeight(loaded.WastePort));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Plate96LocatorPlacesH12FromThreeCalibratedCorners()
        {
            Instrument inst = CalibratedLayout2();
            Well h12 = inst.Plate96.GetWell(row: 7, column: 11);

            Assert.Equal(new Point(37000, 51000), inst.GetXYPosition(h12));
            Assert.Equal(20500, inst.GetHeight(h12));
        }

        [Fact]
        public void Plate96LocatorRejectsReversedCornersAndUnevenHeights()
        {
            var a1 = new PointD_3D(100000, 150000, 20000);
            var a12 = new PointD_3D(100000, 51000, 20000);
            var h1 = new PointD_3D(37000, 150000, 20000);

            Assert.Throws<PlateAlphaStepException>(() => new Plate96Locator(h1, a12, a1));
            Assert.Throws<PlateZRangeException>(() => new Plate96Locator(a1, a12, new PointD_3D(37000, 150000, 24000)));
        }

        [Fact]
        public void ReservoirHeightIsSetForItsWholeColumnAndMustBePositive()
        {
            var inst = new Instrument(1);
            foreach (Well w in new[] { inst.ReservoirLeftA1, inst.ReservoirLeftB1, inst.ReservoirLeftC1, inst.ReservoirLeftA2 })
            {
                inst.SetXYZLocation(w, new PointD_3D(5000, 5000, 1000));
            }

            inst.SetHeight(inst.ReservoirLeftB1, 7000);

            Assert.Equal(7000, inst.GetHeight(inst.ReservoirLeftA1));
            Assert.Equal(7000, inst.GetHeight(inst.ReservoirLeftC1));
            Assert.Equal(1000, inst.GetHeight(inst.ReservoirLeftA2));
            Assert.Throws<ArgumentException>(() => inst.SetHeight(inst.ReservoirLeftA1, 0));
        }

        [Fact]
        public void LeakStateHoldsBetweenThresholdsAndRejectsNegativeReadings()
        {
            Instrument.LeakSensorReading mid = LeakUtils.GetLeakSensorReading(560);

            Assert.Equal(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorState(Instrument.LeakState.Leaking, mid));
            Assert.Equal(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorState(Instrument.LeakState.Dry, mid));
            Assert.Equal(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorState(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorReading(500)));
            Assert.Equal(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorState(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorReading(700)));
            Assert.Throws<InvalidOperationException>(() => LeakUtils.GetLeakSensorReading(-1));
        }

        [Fact]
        public void EachBottleDrawsFromItsOwnPumpPortAndOnlyOnItsLayout()
        {
            var lv2 = new Instrument(2);
            var lv1 = new Instrument(1);

            Assert.Equal(PumpChannel.AC1BufferBottle, lv2.GetPumpChannelFromId(lv2.BufferBottle.ID));
            Assert.Equal(PumpChannel.CAB2Bottle, lv2.GetPumpChannelFromId(lv2.Cab2Bottle.ID));
            Assert.Equal(PumpChannel.ACDBufferBottle, lv2.GetPumpChannelFromId(lv2.ACDBufferBottle.ID));
            Assert.Equal(PumpChannel.SampleChamber2, lv2.GetPumpChannelFromId(lv2.SampleChamber2.ID));
            Assert.Throws<InvalidOperationException>(() => lv1.GetPumpChannelFromId(lv2.Cab1Bottle.ID));
        }
    }
}
