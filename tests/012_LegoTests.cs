using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Dralaren.Acquisition;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Scanner.Data;
using Xunit;

namespace Tests
{
    [Collection("ConfigUtils")]
    public class LegoTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "lego_" + Guid.NewGuid().ToString("N"));

        public LegoTests()
        {
            Directory.CreateDirectory(m_dir);
            ConfigUtils.ConfigFilePath = Path.Combine(m_dir, "Config.xml");
            // The focusers ask the log for its level, so it is set up as the program's start sets it up.
            string log = Path.Combine(m_dir, "NLog.config");
            File.WriteAllText(log, "<nlog xmlns=\"http://www.nlog-project.org/schemas/NLog.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<targets><target xsi:type=\"Null\" name=\"n\" /></targets><rules><logger name=\"*\" minlevel=\"Info\" writeTo=\"n\" /></rules></nlog>");
            Log.Init(log);
        }

        public void Dispose() => Directory.Delete(m_dir, true);

        // A scanner that answers only the height-sensing sweep: each image is a checkerboard whose
        // contrast peaks (Gaussian, 60 um wide) at each surface's Z.
        private sealed class HeightSensingScanner : RealProxy
        {
            private readonly (double Z, double Contrast)[] m_surfaces;

            public HeightSensingScanner(params (double Z, double Contrast)[] surfaces) : base(typeof(ILegoSlideScanner))
            {
                m_surfaces = surfaces;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != nameof(ILegoSlideScanner.TakeHeightSensingImages))
                    return new ReturnMessage(new NotSupportedException(call.MethodName), call);
                double zStart = (double)call.Args[1], zStep = (double)call.Args[2];
                var func = (Delegate)call.Args[4];
                var results = new List<AutoFocusBase.SharpnessReading>();
                for (int i = 0; i < (int)call.Args[3]; i++)
                {
                    double z = zStart + i * zStep;
                    double a = m_surfaces.Sum(f => f.Contrast * Math.Exp(-Math.Pow((z - f.Z) / 60, 2)));
                    var image = new ushort[32, 32];
                    for (int y = 0; y < 32; y++)
                        for (int x = 0; x < 32; x++)
                            image[y, x] = (ushort)(2000 + ((x + y) % 2 == 0 ? a : -a));
                    var pin = GCHandle.Alloc(image, GCHandleType.Pinned);
                    try { results.Add((AutoFocusBase.SharpnessReading)func.DynamicInvoke(new ImagePipelineInfo(pin.AddrOfPinnedObject(), new Size(32, 32), i, 0))); }
                    finally { pin.Free(); }
                }
                return new ReturnMessage(results, null, 0, call.LogicalCallContext, call);
            }
        }

        private static double HsoFocus(HsoHelper.SweepDirection direction, params (double Z, double Contrast)[] surfaces)
        {
            // The sweep HsoHelper makes without an expected surface: 54 images, 20 um apart, from
            // 600 um below the HSO point; 560 um is the default minimum peak separation.
            var focuser = new HsoAutoFocuser((ILegoSlideScanner)new HeightSensingScanner(surfaces).GetTransparentProxy(), "10x", 560);
            focuser.SetupForProcessing(new PointD(10, 20), new HsoHelper.SearchPars(-1920, 20, 54), direction);
            focuser.Process(CancellationToken.None, 54);
            Assert.True(focuser.Reading.SharpnessIsValid);
            return focuser.Reading.Z;
        }

        [Fact]
        public void HsoFocusFindsTheSharpestSurfaceAndPrefersAStrongOneAPeakSeparationBelow()
        {
            Assert.Equal(-1220, HsoFocus(HsoHelper.SweepDirection.TowardHigherZ, (-1220, 1000)), 6);
            Assert.Equal(-1220, HsoFocus(HsoHelper.SweepDirection.TowardLowerZ, (-1220, 1000)), 6);
            // A surface 560 um lower with at least half the variance and signal is the focus plane;
            // a weaker one is not.
            Assert.Equal(-1780, HsoFocus(HsoHelper.SweepDirection.TowardHigherZ, (-1220, 1000), (-1780, 800)), 6);
            Assert.Equal(-1220, HsoFocus(HsoHelper.SweepDirection.TowardHigherZ, (-1220, 1000), (-1780, 300)), 6);
        }

        [Fact]
        public void ShadingSitesAreWholeSpotsInsideTheLargeSampleOnly()
        {
            // 50 um pixels: a 150 x 100 pixel sample (7.5 x 5 mm) and a 40 x 30 pixel blob that
            // holds a spot (1250 x 1000 um) but is under the four-spot minimum area.
            var image = new ushort[200, 300];
            for (int y = 0; y < 200; y++)
                for (int x = 0; x < 300; x++)
                    image[y, x] = (ushort)((x >= 50 && x < 200 && y >= 50 && y < 150) || (x >= 220 && x < 260 && y >= 155 && y < 185) ? 3000 : 100);
            var mosaic = new Mango.Data.MonoImageWithExtent<ushort> { Image = image, Extent = new RectangleD(0, 0, 15000, 10000) };

            var sites = new ShadingSiteFinder { DiagnosticImageFolder = null }.FindAllSites(mosaic);

            // Windows (25 x 20 pixels) step half a spot over the sample; each site is a window
            // centre, so at least 12 pixels in from the sample's left and right edges and 10 from
            // its top and bottom.
            Assert.InRange(sites.Count, 70, 88);
            Assert.All(sites, p =>
            {
                Assert.InRange(p.X, 2500 + 600, 10000 - 600);
                Assert.InRange(p.Y, 2500 + 500, 7500 - 500);
            });
        }

        [Fact]
        public void StageRegionsWithOrigins_GiveEachCarrierRegionItsTypeLimitsAndOrigin()
        {
            var regions = StageRegionDefaults.StageRegionsWithOrigins;

            // 4 FL slides, 4 BF slides, 4 labels, load point, 2 plastic references, fiducial,
            // stage leveling, 2 flow-cell slides, 2 flow-cell labels: none dropped by the pairing.
            Assert.Equal(21, regions.Count);
            for (int slot = 0; slot < 4; slot++)
            {
                Assert.Equal(StageRegionType.UserSlideFL, regions[slot].StageRegion.Type);
                Assert.Equal(StageRegionType.UserSlideBF, regions[4 + slot].StageRegion.Type);
                Assert.Equal(StageRegionType.UserSlideLabel, regions[8 + slot].StageRegion.Type);
                Assert.Equal(new Point(27500 + 30000 * slot, 10700), regions[slot].RegionStageOrigin);
                Assert.Equal(regions[slot].RegionStageOrigin, regions[4 + slot].RegionStageOrigin);
                Assert.Equal(new Rectangle(-1500, 17250, 28000, 54000), regions[slot].StageRegion.UserLimits);
            }

            var fiducial = regions.Single(r => r.StageRegion.Type == StageRegionType.AlignmentFiducialReflectiveRegion);
            Assert.Equal(StageRegionDefaults.AlignmentFiducialNominalOrigin, fiducial.RegionStageOrigin);
            Assert.Equal(new Rectangle(-1815, -1815, 3630, 3630), fiducial.StageRegion.UserLimits);

            var flowCellLabels = regions.Where(r => r.StageRegion.Type == StageRegionType.FlowCellLabel).ToList();
            Assert.Equal(new[] { new Point(55000, 10700), new Point(115000, 10700) }, flowCellLabels.Select(r => r.RegionStageOrigin));
            Assert.All(flowCellLabels, r => Assert.Equal(new Rectangle(5500, 10500, 18000, 3000), r.StageRegion.UserLimits));
        }

        // Scan exposure defaults: sample AF before narrow before wide, scaled by (NA 10x / NA objective)^2.
        [Theory]
        [InlineData("10x", 0, 100f)]
        [InlineData("10x", 1, 12f)]
        [InlineData("10x", 2, 4f)]
        [InlineData("20x", 2, 1.4f)]
        public void ScanDefaultExposureTime_FollowsFilterKindAndObjectiveAperture(string objective, int kind, float expected)
        {
            var filter = new[] { FilterInfo.SAMPLE_AF_FILTER, FilterInfo.DAPI_OPAL570_690_FILTER, FilterInfo.DAPI_OPAL780_MSI_FILTER }[kind];
            Assert.Equal(expected, DataUtilities.GetScanDefaultExposureTime(new Mango.Data.Objective(objective), filter), 3);
        }

        // Multispectral needs the sample AF band and otherwise only bands of the narrow multi-band filters.
        [Theory]
        [InlineData(true, 0, 1)]      // sample AF + DAPI/Opal570/690 band 1
        [InlineData(false, 1)]        // no sample AF band
        [InlineData(false, 0, 2)]     // sample AF + a wide filter's band
        public void SupportMultispectral_NeedsSampleAFAndOnlyNarrowBands(bool expected, params int[] bands)
        {
            var pairs = new[]
            {
                new Mango.Data.ExcitedFilterPair(FilterInfo.SAMPLE_AF_FILTER, 0),
                new Mango.Data.ExcitedFilterPair(FilterInfo.DAPI_OPAL570_690_FILTER, 1),
                new Mango.Data.ExcitedFilterPair(FilterInfo.DAPI_OPAL780_MSI_FILTER, 0),
            };
            var rules = bands.Select(b => new Mango.Data.SpectralSegmentRules(pairs[b], b == 1 ? 1 : 0, true));
            Assert.Equal(expected, DataUtilities.SupportMultispectral(rules));
        }

        // Brightfield rendering gamma: black stays black, the shading white point renders at 240, brighter clamps.
        [Fact]
        public void GammaLut_MapsShadingWhitePointToRenderingWhitePoint()
        {
            var lut = BFCompensation.GammaLut;
            Assert.True(lut.Length > BFCompensation.ShadingWhitePoint * 1.1);
            Assert.Equal(0, lut[0]);
            Assert.Equal(BFCompensation.RenderingWhitePoint, lut[BFCompensation.ShadingWhitePoint]);
            Assert.Equal(163, lut[BFCompensation.ShadingWhitePoint / 2]);   // 240 * 0.5^(1.8 / 3.24)
            Assert.True(lut.Zip(lut.Skip(1), (a, b) => a <= b).All(x => x));
        }

        // The buffered TIFF writers refuse fields they cannot cut into quarter tiles and bands they were not given.
        [Fact]
        public void BufferedTiffCreators_RefuseUnquarterableFieldsAndUnknownBands()
        {
            var pool = new ArrayPool<byte>();
            Assert.Throws<ArgumentException>(() => new BufferedRowTiffCreatorBF(null, null, 2050, pool));
            Assert.Throws<ArgumentException>(() => new BufferedColTiffCreatorBF(null, null, 2050, pool));
            var fl = new BufferedColTiffCreatorFL(null, new PelbeTor.PelbeTorInfo[0], pool, TypeCode.UInt16, 1, false);
            Assert.Throws<KeyNotFoundException>(() => fl.RecordColumn("DAPI", new List<Mango.Data.ImageTile<byte[]>>()));
        }

        // Flow-cell overview: a side is blanked past its edge line (plus a 6-pixel margin) only when
        // at least three of the eight slices see the line; the sample inside is kept.
        [Theory]
        [InlineData(80, true)]
        [InlineData(20, false)]
        public void TrimSampleToEdges_BlanksPastALineSeenInThreeSlices(int lineRows, bool trimmed)
        {
            var image = new ushort[80, 256];
            for (int y = 0; y < 80; y++)
                for (int x = 0; x < 256; x++)
                    image[y, x] = (ushort)(x >= 20 && x <= 28 && y < lineRows ? 5000 : x >= 60 && x < 120 ? 3000 : 100);

            var lines = SampleEdgeLineDetector.TrimSampleToEdges(image);

            Assert.Equal(lineRows / 10, lines.Count(l => l.frontLineX == 24));
            Assert.All(lines, l => Assert.Null(l.backLineX));
            Assert.Equal(trimmed ? 100 : 5000, image[0, 24]);
            Assert.Equal(3000, image[0, 60]);
        }
    }
}

namespace Tests
{
    public class LegoRuleTests
    {
        // Answers every call on an interface by member name ("get_ScopeInfo", ...).
        private sealed class Answers<T> : RealProxy
        {
            private readonly Func<string, object> m_answer;
            private Answers(Func<string, object> answer) : base(typeof(T)) { m_answer = answer; }
            public static T Make(Func<string, object> answer) => (T)new Answers<T>(answer).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(m_answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }

        private static Dralaren.Acquisition.IMicroscopeInfo Scope(Mango.Data.Objective current, params string[] objectives) =>
            Answers<Dralaren.Acquisition.IMicroscopeInfo>.Make(m => m == "get_CurrentObjective" ? current
                : m == "get_Objectives" ? objectives.Select(o => new Mango.Data.Objective(o)).ToList() : throw new NotSupportedException(m));

        // Chromatic focus offsets are interpolated linearly between the objective's table points;
        // one objective gets none, and an objective without a table is refused.
        [Theory]
        [InlineData(-824910270, 600.0, -60.5)]   // 10x between 540 nm (-61) and 660 nm (-60)
        [InlineData(-824910260, 719.0, -65.0)]   // 20x half-way from 660 nm (-63) to 778 nm (-67)
        [InlineData(-824910248, 778.0, -69.0)]   // 4x at its last point
        [InlineData(-824910289, 700.0, 0.0)]
        [InlineData(1, 600.0, double.NaN)]
        public void ChromaticCorrection_InterpolatesThePerObjectiveTable(int objectiveNameId, double wavelength, double expected)
        {
            var helper = new ChromaticFocusHelper();
            var o = new Mango.Data.Objective(TextLookup.GetKeyString(objectiveNameId), 10);
            if (double.IsNaN(expected))
                Assert.Throws<ArgumentException>(() => helper.ChromaticCorrection(o, wavelength));
            else
                Assert.Equal(expected, helper.ChromaticCorrection(o, wavelength), 6);
        }

        // The expected flow-cell surface height depends on the carrier type; an unknown type is refused.
        [Theory]
        [InlineData(LegoCarrierStatus.FlowCellCarrierType.Single, 400.0)]
        [InlineData(LegoCarrierStatus.FlowCellCarrierType.Dual, 12.58)]
        [InlineData(LegoCarrierStatus.FlowCellCarrierType.None, double.NaN)]
        public void ExpectedSurfaceHeight_FollowsFlowCellType(LegoCarrierStatus.FlowCellCarrierType type, double expected)
        {
            if (double.IsNaN(expected))
                Assert.Throws<ArgumentException>(() => DataUtilities.GetExpectedSurfaceHeight(type));
            else
                Assert.Equal(expected, DataUtilities.GetExpectedSurfaceHeight(type));
        }

        // Reference objectives are those of the scanner (in its order) named in each kind's list.
        [Fact]
        public void ReferenceObjectives_AreTheScannersObjectivesNamedForEachKind()
        {
            var scope = Scope(null, "10x", "4x", "2x", "20x");
            var scanner = Answers<Dralaren.Acquisition.ISlideScanner>.Make(m => m == "get_ScopeInfo" ? scope : throw new NotSupportedException(m));
            Assert.Equal(new[] { "10x", "2x", "20x" }, DataUtilities.BrightfieldReferenceObjectives(scanner).Select(o => o.Name));
            Assert.Equal(new[] { "10x", "2x", "20x" }, DataUtilities.FluorescentReferenceObjectives(scanner).Select(o => o.Name));
            Assert.Equal(new[] { "10x" }, DataUtilities.PhenoCyclerReferenceObjectives(scanner).Select(o => o.Name));
            Assert.Equal(new[] { "20x" }, DataUtilities.OverviewOnlyReferenceObjectives(scanner).Select(o => o.Name));
        }

        // A move to a region resets the magnification only when an objective above 10x is in place.
        [Theory]
        [InlineData(null, false)]
        [InlineData("10x", false)]
        [InlineData("20x", true)]
        public void MoveToRegion_ResetsMagnificationAbove10x(string current, bool reset)
        {
            var scope = Scope(current == null ? null : new Mango.Data.Objective(current));
            var scanner = Answers<Scanner.Acquisition.IVectorizedSlideScanner>.Make(m => m == "get_ScopeInfo" ? scope : throw new NotSupportedException(m));
            Assert.Equal(reset ? Scanner.Data.MoveToRegionAction.ResetMagnification : Scanner.Data.MoveToRegionAction.None,
                new Lego.Data.MoveToRegionChecker(scanner).GetActionforMoveTo(0));
        }
    }
}
