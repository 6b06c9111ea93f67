using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dralaren.Acquisition;
using System.IO;
using System.Threading;
using FenteRia;
using Mango.Data;
using Scanner.Acquisition;
using Scanner.Data;
using Xunit;

namespace Tests
{
    // The scan, MSI-region, snapshot and reference-taking tasks drive IVectorizedSlideScanner,
    // which only a device (024/013) implements; the focus and sample steps also wait for the
    // Acapella engine and ImageMathNative. These tests cover the jobs that run without them.
    public class ScannerAcquisitionTests
    {
        [Fact]
        public void AutoExpose_WithoutScanner_ReportsTheStandInExposureAndFinishes()
        {
            var filter = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            var task = new AutoExposeWholeSlideTask(null, "20x", 1, filter);
            var progress = new List<ProgressEventArgs>();
            task.ProgressEvent += (s, e) => progress.Add(e);

            task.Process(CancellationToken.None, 100);

            Assert.Equal(200f, task.Exposure);
            Assert.Null(task.BrightestIndex);
            Assert.Equal(InstrumentTaskType.SlideContext, task.TaskType);
            Assert.Equal(new[] { 0, 50, 75, 100 }, progress.ConvertAll(p => p.StateIndex));
            Assert.True(progress[progress.Count - 1].TaskComplete);
        }

        [Fact]
        public void ReferenceUtils_NamesShadingFilesPerBandObjectiveAndType()
        {
            var filter = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            var objective = new Objective("20x", 20f);
            var folder = Path.Combine(ConfigHelperBase.HardwareFolder, "Reference");

            Assert.Equal(Path.Combine(folder, filter.ExcitedBand + "_20x.DralarenShading"),
                ReferenceUtils.ShadingInfoPath(filter, objective, AcquisitionType.Ffc));
            Assert.Equal(Path.Combine(folder, filter.ExcitedBand + "_20x_TAKT.DralarenShading"),
                ReferenceUtils.ShadingInfoPath(filter, objective, AcquisitionType.Takt));

            var assessment = ReferenceUtils.AssessmentImagePath(filter, objective, AcquisitionType.Takt);
            Assert.Equal(Path.Combine(folder, "Assessment_"), Path.GetDirectoryName(assessment));
            Assert.EndsWith("_20XTAKT.tif", assessment);
            Assert.EndsWith("_20X.tif", ReferenceUtils.AssessmentImagePath(filter, objective, AcquisitionType.Ffc));

            // A focus sweep counts both ends: 0..10 um in 2 um steps is 6 frames.
            Assert.Equal(6, new Range<double>(0, 10).StackFrameCount(2));
        }

        [Fact]
        public void AcqUtilities_RejectsBadSlideSeatingAndScalesExposureForBinning()
        {
            AcqUtilities.Validate(FocusInfo.SlideSeating.Valid);
            AcqUtilities.Validate(FocusInfo.SlideSeating.ZTooNegative);
            var thick = Assert.Throws<SlideTaskFailedException>(() =>
                AcqUtilities.Validate(FocusInfo.SlideSeating.ExcessiveTilt | FocusInfo.SlideSeating.ZTooPositive));
            Assert.Contains("too thick", thick.Message);
            Assert.Throws<SlideTaskFailedException>(() => AcqUtilities.Validate(FocusInfo.SlideSeating.Inconsistent));

            Assert.Equal(10f, AcqUtilities.AdjustForBinning(40f, 1, 2));
            Assert.Equal(160f, AcqUtilities.AdjustForBinning(40f, 2, 1));
        }

        // The alignment artefact for a filter: blue excitation with far-red emission goes to the
        // rainbow target before the white-lamp test; otherwise excitation ending at or below 445 nm
        // uses the white lamp and everything else the rainbow target.
        [Theory]
        [InlineData(380f, 400f, 650f, 700f, StageRegionType.Rainbow)]
        [InlineData(420f, 445f, 460f, 500f, StageRegionType.WhiteLamp)]
        [InlineData(440f, 460f, 470f, 500f, StageRegionType.Rainbow)]
        public void AcqUtilities_PicksTheArtifactRegionForAFilter(float exMin, float exMax, float emMin, float emMax, StageRegionType expected)
        {
            var pair = new FilterPair(
                new ExcitationFilter(new FixedFilter("ex", "m", "ex", new[] { new Range<float>(exMin, exMax) }), new[] { "X" }),
                new EmissionFilter(new FixedFilter("em", "m", "em", new[] { new Range<float>(emMin, emMax) }), new Band[0]), true);
            Assert.Equal(expected, new ExcitedFilterPair(pair, 0).GetArtifactForFilter());
        }

        // The central patch is the middle quarter of each dimension (of 8x8: rows and columns 3-4),
        // and its mean is reported; the bright border around it is left out.
        [Fact]
        public void ReferenceUtils_CentralPatchIntensityIsTheMeanOfTheMiddleQuarter()
        {
            var image = new ushort[8, 8];
            for (int r = 0; r < 8; r++)
                for (int c = 0; c < 8; c++)
                    image[r, c] = 60000;
            image[3, 3] = 1000; image[3, 4] = 1000; image[4, 3] = 3000; image[4, 4] = 3000;
            Assert.Equal((ushort)2000, image.CentralPatchIntensity());
        }

        // A brightfield reference is the per-pixel, per-plane median of the frames taken.
        [Fact]
        public void BrightfieldReference_TakesThePerPixelMedianOfEachPlane()
        {
            ushort[,,] Cube(ushort a, ushort b, ushort c, ushort d)
            {
                var cube = new ushort[1, 2, 2];
                cube[0, 0, 0] = a; cube[0, 1, 0] = b; cube[0, 0, 1] = c; cube[0, 1, 1] = d;
                return cube;
            }
            var median = new BrightfieldProbe().Median(new List<ushort[,,]> { Cube(10, 90, 5, 70), Cube(30, 20, 50, 60), Cube(20, 40, 1, 80) });
            Assert.Equal(Cube(20, 40, 5, 70), median);
        }

        private class BrightfieldProbe : BrightfieldReferenceTakerBase<IVectorizedSlideScanner>
        {
            public BrightfieldProbe() : base(null, "probe") { }
            public ushort[,,] Median(List<ushort[,,]> frames) => RankedFilter(frames, MedianRank(frames));
            protected override void ProcessImpl() { }
            protected override void RestoreBrightfieldReferences() { }
            protected override void SaveBrightfieldReferences() { }
        }
    


        // Fluorescence references are planned for every objective but the wide-field one, lowest
        // magnification first, with the tunable filter engaged only above 4x; and for every
        // excited band of the filters not excluded from epi imaging.
        [Fact]
        public void ReferenceUtils_PlansFluorescenceReferencesForTheScannersObjectivesAndFilters()
        {
            var x4 = new Objective("4x", 4f);
            var x20 = new Objective("20x", 20f);
            var wide = new Objective("s-409165332", 2f);
            var kept = FilterFileMakerHelper.SemrockCALI0423;
            var excluded = FilterFileMakerHelper.SemrockCALI0359;
            var scope = Device<IMicroscopeInfo>.Make(("get_Objectives", a => new[] { x20, null, wide, x4 }),
                ("get_Filters", a => new[] { excluded, null, kept }));
            var scanner = Device<IVectorizedSlideScanner>.Make(("get_ScopeInfo", a => scope),
                ("get_FiltersExcludedFromEpiImaging", a => new[] { excluded.IDString }));

            var pairs = ReferenceUtils.MakeFLObjectiveTunableFilterPairsList(scanner).Cast<FLObjectiveTunableFilterPair>()
                .Select(p => (p.Objective.Name, p.TunableFilterEngaged)).ToArray();
            Assert.Equal(new[] { ("4x", false), ("20x", false), ("20x", true) }, pairs);
            Assert.Equal(kept.AllExcitedFilters().Select(f => f.IDString), ReferenceUtils.GetFLReferenceFilters(scanner).Select(f => f.IDString));
        }

        // The pixel size at the sample is the sensor pitch (nm) in um over the coupler
        // magnification, per axis.
        [Fact]
        public void AcqUtilities_EffectiveSensorPixelSizeIsThePitchOverTheCouplerMagnification()
        {
            var sensor = Device<ITriggeredImagingSensor>.Make(("get_PixelInfo", a => new PixelInformation(6500, 4000, 1, 1, 1)));
            var coupler = Device<IOpticsCoupler>.Make(("get_Magnification", a => 20f));
            var scanner = Device<IVectorizedSlideScanner>.Make(("get_TriggeredImagingSensor", a => sensor), ("get_OpticsCouplerInfo", a => coupler));
            var size = scanner.EffectiveSensorPixelSize();
            Assert.Equal(0.325, size.Width, 6);
            Assert.Equal(0.2, size.Height, 6);
        }
    

        // The RGB and multispectral brightfield bands are the brightfield filter's emission bands
        // with those detector names (hidden strings, here their placeholders).
        [Fact]
        public void HWAccess_BrightfieldBandsAreTheNamedEmissionBandsOfTheBrightfieldFilter()
        {
            Band MakeBand(string name, float home) => new Band(home, new WavelengthGroup(TunableFilterBandwidth.Unknown, new[] { home }), AutoExposeType.Enabled, name, true);
            var bf = new FilterPair(
                new ExcitationFilter(new FixedFilter("bf ex", "m", "bf-EX", new[] { new Range<float>(400f, 700f) }), new[] { "BF" }),
                new EmissionFilter(new FixedFilter("bf em", "m", "bf-EM", new[] { new Range<float>(400f, 500f), new Range<float>(500f, 600f), new Range<float>(600f, 700f) }),
                    new[] { MakeBand("Blue", 450f), MakeBand("s-409165350", 550f), MakeBand("s-409165354", 650f) }), true);
            var scope = Device<IMicroscopeInfo>.Make(("get_BrightfieldFilter", a => bf));
            var scanner = Device<IVectorizedSlideScanner>.Make(("get_ScopeInfo", a => scope));
            Assert.Equal(new[] { 550f }, scanner.GetRgbBFBand().Wavelengths.ToArray());
            Assert.Equal(new[] { 650f }, scanner.GetMultispectralBFBand().Wavelengths.ToArray());
        }
            // A TMA sample with no pen marks is scanned over its bounding box padded by half a
        // millimetre: 20 mask pixels of 25 um on each side.
        [Fact]
        public void ScanAcquirer_TmaHalfSlideMaskPadsTheSampleByHalfAMillimetre()
        {
            var sample = new byte[300, 800];
            for (int r = 100; r < 200; r++)
                for (int c = 300; c < 400; c++)
                    sample[r, c] = 255;
            var model = new MonoImageWithExtent<byte> { Image = sample, Extent = new RectangleD(0, 0, 800 * 25, 300 * 25) };

            var padded = (MonoImageWithExtent<byte>)typeof(ScanAcquirerBase<IVectorizedSlideScanner>)
                .GetMethod("MakeHalfSlideMask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(new ScanProbe(), new object[] { model, 0.5 });

            Assert.Equal(new System.Drawing.Rectangle(280, 80, 140, 140), Cyvirel.ImageMath.Inspect.BoundingRect(padded.Image));
            Assert.Equal(model.Extent, padded.Extent);
        }

        // A flat-field (FFC) shading measurement records the camera's dark offset, taken from the
        // first reference image, so the shading calculation can remove it.
        [Fact]
        public void AfShadingTaker_FfcShadingRecordsTheDarkOffsetOfTheReferenceImages()
        {
            var filter = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            var buffers = new List<IntPtr>();
            Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>> Image()
            {
                buffers.Add(System.Runtime.InteropServices.Marshal.AllocHGlobal(8));
                var table = new UnitConversionTable(EPixelUnitType.pu_DarkMeanSubtract, new SerializableLinearScaleInfo<double>(-100, new[] { 1.0 }));
                return new Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>(buffers[buffers.Count - 1], new FilteredImageInfo<ExcitedFilterPair>(filter, 10f,
                    new System.Drawing.Size(2, 2), 1, default(ResampleSettings), "", "", false, EImagingMode.im_Fluorescence, typeof(ushort), null, EPixelUnitType.pu_Raw, table, null, DateTime.Now, Guid.Empty, null));
            }
            var scanner = Device<IVectorizedSlideScanner>.Make(("Get_MPP", a => new SizeD(1, 1)),
                ("TakeFluorescentReferences", a => ((System.Collections.IList)a[1]).Cast<object>().Select(xz => Image()).ToList()));
            var taker = new AfShadingTaker(scanner, new PointD_3D(0, 0, 0), 0, filter, new Objective("20x", 20f), AcquisitionType.Ffc);
            List<System.Drawing.Size[]> Offsets(params System.Drawing.Size[] sizes) => new List<System.Drawing.Size[]> { sizes };
            var info = (FLShadingCalculator.ShadingInfo)typeof(AfShadingTaker).GetMethod("ProcessFFC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(taker, new object[] { Offsets(new System.Drawing.Size(0, 0), new System.Drawing.Size(1, 0)), new List<System.Drawing.Size[]>(),
                    Offsets(new System.Drawing.Size(0, 0), new System.Drawing.Size(0, 1)), new List<System.Drawing.Size[]>(), Offsets(new System.Drawing.Size(0, 0)),
                    new Objective("20x", 20f), AcquisitionType.Ffc, new PointD_3D(0, 0, 0), new SpectralSegmentRules(filter, filter.DefaultMsiIndex(false), false).ApplyExposureTime(10f) });
            buffers.ForEach(System.Runtime.InteropServices.Marshal.FreeHGlobal);

            Assert.Equal((ushort)100, info.DarkSignal);
        }

        private class ScanProbe : ScanAcquirerBase<IVectorizedSlideScanner>
        {
            public ScanProbe() : base(null, null, FLPowerSelection.Normal, FLOverviewBinningStyle.Averaging, null, "probe", "probe") { }
            protected override FocusInfoMakerBase CreateFocusInfoMakerBF(MonoImageWithExtent<byte> m, Protocol p, FocusInfo i, string f) => null;
            protected override FocusInfoMakerBase CreateFocusInfoMakerFL(MonoImageWithExtent<byte> m, Protocol p, FocusInfo i, string f) => null;
            protected override void AssignFocusInfo(WholeSlideScan scan, MonoImageWithExtent<byte> markup) { }
            protected override IRasterAcquirer MakeRasterAcquirerFL(FocusInfo f, Protocol p, MonoImageWithExtent<byte> m, RgbImageWithExtent o, RgbImageWithExtent l) => null;
            protected override IRasterAcquirer MakeRasterAcquirerBF(FocusInfo f, Protocol p, MonoImageWithExtent<byte> m, RgbImageWithExtent o, RgbImageWithExtent l) => null;
            protected override void ProcessImpl() { }
        }
    }
}
