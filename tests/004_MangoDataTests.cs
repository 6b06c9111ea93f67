using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using LibTIFF;
using Newtonsoft.Json.Linq;
using PelbeTor;
using Xunit;

namespace Tests
{
    public class MangoDataTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t004_" + Guid.NewGuid().ToString("N"));

        public MangoDataTests()
        {
            // Log must be set up before the serializer first scans the loaded assemblies: its
            // warning about a test-host assembly it cannot scan would otherwise re-enter Log's
            // initialisation under Mono.
            Log.TraceDebug("004 tests");
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        // Two fluorescence segments through the two first excitation bands of one filter cube.
        private static SpectralSegmentBasis[] Segments() =>
            new[] { 0, 1 }.Select(band => new SpectralSegmentBasis(
                new SpectralSegmentRules(new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, band), band, true),
                new[] { 0.25f * (band + 1) })).ToArray();

        private static Cube MakeCube()
        {
            var segments = Segments();
            var camera = new CameraSettings(2, 0, 12, ReadoutSpeed.Normal, 1, new Rectangle(0, 0, 4, 3), 1);
            var instrument = new InstrumentConfiguration(new Objective("20x"), 500f, FluorescenceLampType.SolaLed,
                TunableFilterType.NotPresent, InstrumentType.Vectra, SensorType.IMX265);
            var table = camera.MakeUnitConversionTable(segments.Select(s => s.Exposure[0]).ToArray(), 100, instrument);
            var data = new ushort[3, 4, 2];   // [row, column, layer]
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                    for (int l = 0; l < 2; l++)
                        data[y, x, l] = (ushort)(1000 * l + 10 * y + x);
            var info = new CubeInfo(new Size(4, 3), 2, ResampleSettings.Unity, "field.im3", "field", false, false,
                EImageFormat.cft_Cube, EImagingMode.im_Fluorescence, typeof(ushort), EPixelUnitType.pu_Raw, table, segments,
                camera, instrument, new DateTime(2020, 5, 6, 7, 8, 9), Guid.NewGuid(), new PointD_3D(1.5, 2.5, 3.5));
            return new Cube(data, info);
        }

        [Fact]
        public void Cube_SavedAsIm3_ReadsBackWithSamePixelsAndInfo()
        {
            var cube = MakeCube();
            string path = Path.Combine(_dir, "field.im3");

            using (var thumbnail = new Bitmap(4, 3)) cube.SaveAsIm3(path, thumbnail);
            var back = Cube.FromIm3(path);

            Assert.Equal((ushort[,,])cube.Data, (ushort[,,])back.Data);
            Assert.Equal(cube.Info.ImageSize, back.Info.ImageSize);
            Assert.Equal(cube.Info.ImagingMode, back.Info.ImagingMode);
            Assert.Equal(cube.Info.NativePixelUnits, back.Info.NativePixelUnits);
            Assert.Equal(cube.Info.AcquiredTime, back.Info.AcquiredTime);
            Assert.Equal(cube.Info.ImageID, back.Info.ImageID);
            Assert.Equal(cube.Info.SampleLocation, back.Info.SampleLocation);
            Assert.Equal(InstrumentType.Vectra, back.Info.InstrumentConfiguration.InstrumentType);
            Assert.Equal(FluorescenceLampType.SolaLed, back.Info.InstrumentConfiguration.LampType);
            Assert.Equal("20x", back.Info.InstrumentConfiguration.Objective.Name);
            Assert.Equal(cube.Info.SpectralSegments.Select(s => s.ExcitedFilterPair.IDString),
                         back.Info.SpectralSegments.Select(s => s.ExcitedFilterPair.IDString));
            Assert.Equal(cube.Info.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts].ScaleFactors,
                         back.Info.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts].ScaleFactors);
        }

        [Fact]
        public void Cube_FromIm3_RejectsOtherExtensionsAndFilesWithoutTheMarker()
        {
            string path = Path.Combine(_dir, "junk.im3");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            Assert.Throws<ArgumentException>(() => Cube.FromIm3(Path.Combine(_dir, "field.tif")));
            Assert.Throws<InvalidDataException>(() => Cube.FromIm3(path));
        }

        [Fact]
        public void SpectralLibrary_WithTwoStains_SurvivesSaveAndLoad()
        {
            var segments = Segments();
            var stains = new[] { 0, 1 }.Select(i => (AbstractStain)new Stain("stain" + i, new DateTime(2021, 1, 2),
                EImagingMode.im_Fluorescence, segments.Select((basis, b) => new SpectralSegment(basis, new[] { 10f * (i + 1) + b })),
                new UnitConversionTable(EPixelUnitType.pu_NormalizedCounts, new LinearScaleInfo<double>(0, new[] { 1.0, 1.0 })),
                EPixelUnitType.pu_NormalizedCounts, "category", "notes", i == 0 ? Color.Red : Color.Lime)).ToList();
            var library = new SpectralLibrary(stains);
            string path = Path.Combine(_dir, "library.xml");

            library.SerializeToFile(path);
            var back = SpectralLibrary.DeserializeFromFile(path);

            Assert.Equal(new[] { "stain0", "stain1" }, back.Elements.Select(e => e.Stain.Name));
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb() }, back.Elements.Select(e => e.Stain.Color.ToArgb()));
            Assert.True(library.ValueEquals(back));
        }

        [Fact]
        public void UnitConversionTable_ConvertsCountsToTheRequestedUnits()
        {
            var camera = new CameraSettings(1, 0, 12, ReadoutSpeed.Normal, 1, new Rectangle(0, 0, 4, 4), 1);
            var table = camera.MakeUnitConversionTable(new[] { 10f, 40f }, 100, null);
            var counts = new ushort[] { 1100, 1100 };

            Assert.Equal(new[] { 1000.0, 1000.0 }, table.ConversionToUnits(EPixelUnitType.pu_DarkMeanSubtract).Apply(counts));
            double[] perSecond = table.ConversionToUnits(EPixelUnitType.pu_NormalizedCounts).Apply(counts);
            Assert.Equal(1000.0 / 4095 / 0.010, perSecond[0], 6);
            Assert.Equal(perSecond[0] / 4, perSecond[1], 6);
            Assert.Null(table.ConversionToUnits(EPixelUnitType.pu_Photons));
        }

        [Fact]
        public void UnitConversionTable_WithoutPositiveExposures_HasNoNormalizedCounts()
        {
            var camera = new CameraSettings(1, 0, 12, ReadoutSpeed.Normal, 1, new Rectangle(0, 0, 4, 4), 1);
            var table = camera.MakeUnitConversionTable(new[] { 10f, 0f }, 0, null);

            Assert.True(table.ContainsKey(EPixelUnitType.pu_DarkMeanSubtract));
            Assert.False(table.ContainsKey(EPixelUnitType.pu_NormalizedCounts));
        }

        private static ROIAnnotation Roi(double x, double y)
        {
            var ring = new List<PointD> { new PointD(x, y), new PointD(x + 100, y), new PointD(x + 100, y + 80), new PointD(x, y + 80), new PointD(x, y) };
            var field = new RectangleAnnotation(new RectangleD(x + 10, y + 10, 20, 20), 0.5, "tester");
            return new ROIAnnotation(ring, new List<RectangleAnnotation> { field }, 0.5, "tester");
        }

        [Fact]
        public void AnnotationList_SavedAndReopened_KeepsItsRois()
        {
            var id = Guid.NewGuid();
            var list = new AnnotationList(id);
            list.Add(Roi(0, 0));
            list.Add(Roi(500, 200));
            string path = Path.Combine(_dir, "slide.annotations");

            list.SerializeToFile(path);
            var back = AnnotationList.DeserializeFromFile(path, id);

            Assert.Equal(2, back.Annotations.Count);
            Assert.Equal(list.Visit().Count(), back.Visit().Count());
            Assert.Equal(((ROIAnnotation)list.Annotations[1]).Perimeter, ((ROIAnnotation)back.Annotations[1]).Perimeter);
            Assert.True(list.ValueEquals(back));
            Assert.Throws<InvalidOperationException>(() => AnnotationList.DeserializeFromFile(path, Guid.NewGuid()));
        }

        [Fact]
        public void AnnotationList_WithEditedFile_FailsValidation()
        {
            var id = Guid.NewGuid();
            var list = new AnnotationList(id);
            list.Add(Roi(0, 0));
            string path = Path.Combine(_dir, "slide.annotations");
            list.SerializeToFile(path);

            File.WriteAllText(path, File.ReadAllText(path).Replace(">tester<", ">someone<"));

            Assert.Throws<HashValidationError>(() => AnnotationList.DeserializeFromFile(path, id));
        }

        [Fact]
        public void GeoJSONWriter_WritesEachRoiAsAClosedPolygon()
        {
            var annotations = new List<AnnotationBase> { Roi(0, 0), Roi(500, 200) };
            string path = Path.Combine(_dir, "slide.json");

            GeoJSONWriter.WriteAnnotations(annotations, path);

            var features = (JArray)JObject.Parse(File.ReadAllText(path))["features"];
            Assert.Equal(2, features.Count);
            foreach (var feature in features)
            {
                Assert.Equal("Polygon", (string)feature["geometry"]["type"]);
                var ring = (JArray)feature["geometry"]["coordinates"][0];
                Assert.Equal(5, ring.Count);
                Assert.Equal(ring.First.ToString(), ring.Last.ToString());
                Assert.Equal("ROI", (string)feature["properties"]["type"]);
            }
            Assert.Equal(500.0, (double)features[1]["geometry"]["coordinates"][0][0][0]);
        }

        // A one-band 16-bit whole-slide file of 2100 x 40 pixels.
        private string WriteSlide()
        {
            var info = new PelbeTorInfo
            {
                Width = 2100, Length = 40, BitsPerSample = 16, SamplesPerPixel = 1,
                SampleFormat = SampleFormatType.UINT, Photometric = PhotometricType.MINISBLACK,
                PlanarConfig = PlanarConfigType.CONTIG, Compression = CompressionType.Uncompressed, IsTiled = true,
                Software = "GalleVan test", ResolutionUnit = 3, Resolution = 20000, DateTime = new DateTime(2020, 1, 2),
                Identifier = Guid.NewGuid(), Name = "DAPI", Color = Color.Blue, ScanProfile = "<Name>test</Name>",
                IsUnmixedComponent = true,
            };
            var rows = new List<FieldRow>();
            for (int y = 0; y < 40; y += 20)
            {
                var extent = new Rectangle(0, y, 2100, 20);
                rows.Add(new FieldRow(new List<PelbeTor.Field> { new PelbeTor.Field(new byte[2100 * 20 * 2], extent, extent, 1, 2, TypeCode.UInt16) }));
            }
            string path = Path.Combine(_dir, "slide.tif");
            using (var assembler = new PelbeTorDirectToFileAssembler())
            {
                assembler.Initialize(new List<IPelbeTorBuilder> { new PelbeTorBuilder(info, rows) }, (byte[])null, null, null, null, path);
                assembler.Start();
                assembler.Finish()?.Wait();
            }
            return path;
        }

        // The result of classifying a slide, as the external analysis program would leave it.
        private sealed class ClassifiedSlide : IInformSlideClassifier
        {
            public ClassifiedSlide(MonoImageWithExtent<byte> map, ClassInfoList classes) { ClassmapWithExtent = map; ClassInfo = classes; }
            public ClassInfoList ClassInfo { get; }
            public bool HasData => true;
            public byte[,] Classmap => ClassmapWithExtent.Image;
            public MonoImageWithExtent<byte> ClassmapWithExtent { get; }
            public bool PreflightAlgorithm(string algorithmFileName, string slideFileName) => true;
            public bool Classify(string algorithmFileName, string slideFileName) => true;
            public void Reset() { }
            public void Dispose() { }
            public event Action<string> NewsEvent { add { } remove { } }
            public event Action<string> StatusDetailsEvent { add { } remove { } }
            public event Action<object, ProgressEventArgs> ProgressEvent { add { } remove { } }
        }

        [Fact]
        public void SlideClassifier_CreateAnnotations_PicksTheFieldsMeetingTheClassCoverage()
        {
            string slide = WriteSlide();
            RectangleD extent;
            using (var reader = new PelbeTorReader(slide)) extent = reader.SlideInfo.ImageExtent;
            var map = new byte[40, 2100];
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 1050; x++)
                    map[y, x] = 1;   // left half is class 1
            var classes = new ClassInfoList();
            classes.Add(new ClassInfo("Other", Color.Blue));
            classes.Add(new ClassInfo("Tumor", Color.Red));
            var classified = new ClassifiedSlide(new MonoImageWithExtent<byte> { Image = map, Extent = extent }, classes);
            var classifier = new SlideClassifier(slide, "algorithm.inform", classified, new SizeD(extent.Width / 10.5, extent.Height / 2));
            var strategy = new SelectionStrategy("Tumor", SelectionStrategy.SelectionType.AllFieldsMeetingThreshold, 0, 50, SelectionStrategy.GridSize.NotUsed);

            var annotation = classifier.CreateAnnotations(1.0, AnnotationEvent.EventType.FlaggedForAcquisition, strategy, "tester");

            var picked = annotation.Fields.Where(f => f.History.All(e => e.Type != AnnotationEvent.EventType.Ignored)).ToList();
            Assert.Equal(20, annotation.Fields.Count);
            Assert.Equal(10, picked.Count);
            Assert.All(picked, f => Assert.True(f.Bounds.Right <= extent.Left + extent.Width / 2 + 1e-6));
        }
    }
}
