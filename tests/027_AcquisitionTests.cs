using System.IO;
using System.Linq;
using Dralaren.Acquisition;
using FenteRia;
using Mango.Data;
using Xunit;

namespace Tests
{
    public class AcquisitionTests
    {
        // Log first (loading NLog) so FenteRia's type registry does not scan while NLog loads.
        static AcquisitionTests() => Log.TraceInformation("acquisition loader tests");

        [Fact]
        public void SimulatedSlideLoader_LoadsAndUnloadsASlide()
        {
            var loader = new SimulatedSlideLoader();
            loader.MapMaterialsInCassette(0, false);
            var slide = loader.GetCassetteAtLocation(0)[0];
            Assert.NotNull(slide);

            loader.Load(0, 0);
            Assert.True(loader.SlideOnStage);
            Assert.False(loader.IsMaterialPresent(0, 0));

            loader.Unload(0, 0);
            Assert.False(loader.SlideOnStage);
            Assert.Same(slide, loader.GetCassetteAtLocation(0)[0]);
        }

        [Fact]
        public void SimulatedSlideLoader_RefusesEmptySlotAndOccupiedTarget()
        {
            var loader = new SimulatedSlideLoader();
            loader.MapMaterialsInCassette(1, false);    // cassette 1 holds a slide in every second slot
            Assert.Throws<MaterialHandlingException>(() => loader.Load(1, 1));
            loader.Load(1, 0);
            Assert.Throws<MaterialHandlingException>(() => loader.Unload(1, 2));
            Assert.True(loader.SlideOnStage);
        }
            [Theory]
        [InlineData(0, 7)]
        [InlineData(1, 3)]
        [InlineData(1, 4)]
        [InlineData(3, 8)]
        public void SimulatedSlideLoader_ReinventoryAgreesWithTheMappedCassette(int cassette, int slot)
        {
            var loader = new SimulatedSlideLoader();
            loader.MapMaterialsInCassette(cassette, false);
            Assert.Equal(loader.IsMaterialPresent(cassette, slot), loader.ReinventoryAndCheckForMaterialPresence(cassette, slot));
        }

        // A scanner of the simulated scope and loader, with no camera, tunable filter or coupler.
        private class Scanner : SlideScannerBase<SimulatedScope, SimulatedSlideLoader, SimulatedSlideLoader, Slide>
        {
            public Scanner(SimulatedScope scope, SimulatedSlideLoader loader)
                : base(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), null, null, null, null, scope, loader, loader, false, null) { }
            public override void SetTransLampState(LampState state) { }
            protected override void SetupForImagingModeImpl(EImagingMode mode) { }
            public override void SetTransLampBrightness(int driveLevel) { }
            protected override void ConnectImagingSensorImpl() { }
            protected override void ConnectTunableFilterImpl() { }
        }

        private static SpectralSegmentBasis Band(float exposureMs)
        {
            return new SpectralSegmentBasis(new SpectralSegmentRules(new WavelengthGroup(TunableFilterBandwidth.Narrow, new[] { 500f })), new[] { exposureMs });
        }

        [Theory]
        [InlineData(16, 1, -1, 160)]                                  // exposure + 150 ms transfer
        [InlineData(8, 1, -1, 60)]                                    // 8-bit images transfer in 50 ms
        [InlineData(16, 3, -1, 510 + 3 * 2000)]                       // each of several bands costs a filter switch
        [InlineData(16, 3, 0, 510 + 3 * 2000 + 10 * (200 + 10 + 150))] // autofocus: 10 moves and images
        [InlineData(16, 3, 1, 510 + 5 * 2000 + 10 * (200 + 20 + 150))] // focusing on a middle band switches away and back
        public void EstimatedAcquisitionTime_AddsExposuresTransfersSwitchesAndFocus(int bitDepth, int bandCount, int focusBand, double ms)
        {
            var scanner = new Scanner(new SimulatedScope(new Range<int>(0, 255)), new SimulatedSlideLoader());
            var bands = Enumerable.Range(1, bandCount).Select(i => Band(10 * i)).ToList();
            Assert.Equal(ms, scanner.EstimatedAcquisitionTimeMs(bands, focusBand < 0 ? null : bands[focusBand], bitDepth), 3);
        }
    }
}
