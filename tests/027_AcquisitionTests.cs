using Dralaren.Acquisition;
using FenteRia;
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
    }
}
