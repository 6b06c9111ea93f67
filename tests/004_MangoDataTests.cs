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

        private static Cube MakeCube(Type elementType = null, SpectralSegmentBasis[] segments = null)
        {
            elementType = elementType ?? typeof(ushort);
            segments = segments ?? Segments();
            var camera = new CameraSettings(2, 0, 12, ReadoutSpeed.Normal, 1, new Rectangle(0, 0, 4, 3), 1);
            var instrument = new InstrumentConfiguration(new Objective("20x"), 500f, FluorescenceLampType.SolaLed,
                TunableFilterType.NotPresent, InstrumentType.Vectra, SensorType.IMX265);
            var table = camera.MakeUnitConversionTable(segments.Select(s => s.Exposure[0]).ToArray(), 100, instrument);
            var data = Array.CreateInstance(elementType, 3, 4, 2);   // [row, column, layer]
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                    for (int l = 0; l < 2; l++)
                        data.SetValue(Convert.ChangeType((100 * l + 10 * y + x) * (elementType == typeof(byte) ? 1 : 10), elementType), y, x, l);
            var info = new CubeInfo(new Size(4, 3), 2, ResampleSettings.Unity, "field.im3", "field", false, false,
                EImageFormat.cft_Cube, EImagingMode.im_Fluorescence, elementType, EPixelUnitType.pu_Raw, table, segments,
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

        [Theory]
        [InlineData(typeof(byte))]
        [InlineData(typeof(float))]
        public void Cube_SavedAsIm3_KeepsByteAndFloatPixels(Type elementType)
        {
            var cube = MakeCube(elementType);
            string path = Path.Combine(_dir, "field.im3");

            cube.SaveAsIm3(path);
            var back = Cube.FromIm3(path);

            Assert.Equal(elementType, back.Info.ElementType);
            Assert.Equal(cube.Data, back.Data);
            Assert.Equal(cube.GetSignalsAt(new Point(3, 2)), back.GetSignalsAt(new Point(3, 2)));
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
        public void Cube_DeepCopy_GivesAnEqualCubeThroughTheSerializer()
        {
            var cube = MakeCube();

            var copy = cube.DeepCopy();

            Assert.NotSame(cube.Data, copy.Data);
            Assert.Equal((ushort[,,])cube.Data, (ushort[,,])copy.Data);
            Assert.Equal(cube.Info.ImageID, copy.Info.ImageID);
        }

        [Fact]
        public void MultiBandCubeInfo_DeepCopy_KeepsTheUnmixedScanProperties()
        {
            var i = MakeCube().Info;
            var info = new MultiBandCubeInfo(i.ImageSize, 2, ResampleSettings.Unity, "field.im3", "field", false, false,
                EImageFormat.cft_Cube, EImagingMode.im_Fluorescence, typeof(ushort), EPixelUnitType.pu_Raw, i.ScalingInfoTable,
                i.SpectralSegments, i.CameraSettings, i.InstrumentConfiguration, i.AcquiredTime, i.ImageID, i.SampleLocation,
                new Dictionary<string, Color> { { "a", Color.Red }, { "b", Color.Lime } }, new[] { "a", "b" }, null, null, null, null,
                new UnmixedScanProperties(new[] { 2.0, 3.0 }));

            var copy = (MultiBandCubeInfo)info.DeepCopy();

            Assert.Equal(new[] { 2.0, 3.0 }, copy.UnmixedScanProperties.NormalizedUnitFactors);
        }

        [Fact]
        public void SnapshotVanList_OfAnIm3Field_SurvivesSaveAndLoad()
        {
            var cube = MakeCube();
            string field = Path.Combine(_dir, "field.im3"), batch = Path.Combine(_dir, "batch.xml");
            cube.SaveAsIm3(field);
            var list = new SnapshotVanList();
            list.Add(new CubeSourceFromFile(field, new ImageLoadSettings()));

            Serializer.SerializeToFile(batch, list, "batch");
            var back = Serializer.DeserializeFromFile<SnapshotVanList>(batch, "batch");

            Assert.Equal(1, back.Count);
            Assert.Equal((ushort[,,])cube.Data, (ushort[,,])((SnapshotVan)back[0].Data).GetCube().Data);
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

        [Fact]
        public void GeoJSONWriter_UnderACommaDecimalCulture_StillWritesValidNumbers()
        {
            var annotations = new List<AnnotationBase> { Roi(0.5, 0), new RectangleAnnotation(new RectangleD(10.5, 20.25, 30, 40), 0.5, "tester") };
            string path = Path.Combine(_dir, "slide.json");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { GeoJSONWriter.WriteAnnotations(annotations, path); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

            var features = (JArray)JObject.Parse(File.ReadAllText(path))["features"];
            Assert.Equal(0.5, (double)features[0]["geometry"]["coordinates"][0][0][0]);
            Assert.Equal(new[] { 10.5, 20.25 }, features[1]["geometry"]["coordinates"][0][0].Select(v => (double)v));
        }

        // A one-band 16-bit whole-slide file of 2100 x 40 pixels, every pixel set to fill.
        private string WriteSlide(Action<PelbeTorInfo> adjust = null, ushort fill = 0)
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
            adjust?.Invoke(info);
            var pixels = Enumerable.Range(0, 2100 * 20 * 2).Select(i => (byte)(i % 2 == 0 ? fill & 0xFF : fill >> 8)).ToArray();
            var rows = new List<FieldRow>();
            for (int y = 0; y < 40; y += 20)
            {
                var extent = new Rectangle(0, y, 2100, 20);
                rows.Add(new FieldRow(new List<PelbeTor.Field> { new PelbeTor.Field((byte[])pixels.Clone(), extent, extent, 1, 2, TypeCode.UInt16) }));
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
            public static IEnumerable<object[]> LegacyPairs() => new[]
        {
            new object[] { FilterFileMakerHelper.SemrockCALI0359AsDAPI, FilterFileMakerHelper.SemrockCALI0359 },
            new object[] { FilterFileMakerHelper.SemrockCALI0360AsCy5, FilterFileMakerHelper.SemrockCALI0360 },
            new object[] { FilterFileMakerHelper.SemrockCALI0361AsOpal570, FilterFileMakerHelper.SemrockCALI0361 },
            new object[] { FilterFileMakerHelper.SemrockCALI0362AsOpal620, FilterFileMakerHelper.SemrockCALI0362 },
            new object[] { FilterFileMakerHelper.Chroma49012ETFITCEGFP, FilterFileMakerHelper.Chroma49012ETFITCEGFP },
        };

        [Theory, MemberData(nameof(LegacyPairs))]
        public void ExcitedFilterPair_FromLegacyFilterPair_ExcitesTheBandTheLegacyCubeNamed(FilterPair legacy, FilterPair replacement)
        {
            var excited = ExcitedFilterPair.FromLegacyFilterPair(legacy);

            Assert.Equal(replacement.IDString, excited.FilterPair.IDString);
            Assert.Equal(legacy.ExcitationFilter.BandNames[0], excited.ExcitedBand);
        }

        [Theory]
        [InlineData("dapi", 0, 430f)]
        [InlineData("OPAL 570", 1, 570f)]
        [InlineData("Opal 690", 2, 690f)]
        public void ExcitedFilterPair_ByBandName_FindsTheBandAndTheEmissionBandAboveIt(string name, int index, float emissionMin)
        {
            var pair = FilterFileMakerHelper.SemrockCALI0361;
            var excited = new ExcitedFilterPair(pair, name);

            Assert.Equal(index, excited.ExcitedBandIndex);
            Assert.Equal(emissionMin, excited.ExcitedEmissionBand.Min);
            Assert.Equal(ExcitedFilterPair.AllExcitedBandIDStrings(pair)[index], excited.IDString);
            Assert.Equal(pair.ExcitedFilterIDs()[index], excited.IDString);
        }

        [Fact]
        public void EmissionFilter_GetBandIndex_ReusesEqualBandsAndRenamesMillisecondBands()
        {
            var filter = FilterFileMakerHelper.SemrockCALI0361.EmissionFilter;
            Band MakeBand(string name) => new Band(500, new WavelengthGroup(TunableFilterBandwidth.Unknown, new[] { 500f }), AutoExposeType.Enabled, name, false);

            Assert.Equal(3, filter.GetBandIndex(MakeBand("Extra")));
            Assert.Equal(3, filter.GetBandIndex(MakeBand("Extra")));
            Assert.Equal(4, filter.GetBandIndex(MakeBand("500ms")));
            Assert.Equal("500e", filter.Bands[4].Name);
            Assert.Equal(4, filter.GetBandIndex(MakeBand("500e")));
            Assert.Equal(5, filter.Bands.Count);
            Assert.Equal(5, filter.GetBandIndex(new Band(510, MakeBand("Extra").WavelengthGroup, AutoExposeType.Enabled, "Extra", false)));
        }

        private static void AssertInverse<TM, TT>(Func<TM, TT> toTiff, Func<TT, TM> toMango) where TM : struct, Enum where TT : struct, Enum
        {
            bool Known(Enum value) => value.ToString() != "Unknown";
            foreach (TM m in Enum.GetValues(typeof(TM)))
                if (Known(toTiff(m)))
                    Assert.Equal(m, toMango(toTiff(m)));
            foreach (TT t in Enum.GetValues(typeof(TT)))
                if (Known(toMango(t)))
                    Assert.Equal(t, toTiff(toMango(t)));
        }

        [Fact]
        public void InstrumentEnums_SurviveTheRoundTripThroughTiffMetadata()
        {
            AssertInverse<InstrumentType, PelbeTorInfo.ImagingInstrument>(InstrumentTypeHelpers.ToTiffEunum, InstrumentTypeHelpers.ToMangoEnum);
            AssertInverse<FluorescenceLampType, PelbeTorInfo.LampType>(InstrumentTypeHelpers.ToTiffEnum, InstrumentTypeHelpers.ToMangoEnum);
            AssertInverse<SensorType, PelbeTorInfo.SensorType>(InstrumentTypeHelpers.ToTiffEnum, InstrumentTypeHelpers.ToMangoEnum);
        }

        // A fluorescence reference store with no file behind it, and the image information of one 8 x 8 reference.
        private FluorescenceReferenceStore EmptyStore() =>
            new FluorescenceReferenceStore(Path.Combine(_dir, "fl.references"), null) { DisableSaveForTesting = true };

        private static CameraSettings Camera(Rectangle roi) => new CameraSettings(2, 0, 12, ReadoutSpeed.Normal, 1, roi, 1);

        private static FilteredImageInfo<ExcitedFilterPair> ReferenceInfo(ExcitedFilterPair filter) =>
            new FilteredImageInfo<ExcitedFilterPair>(filter, 100f, new Size(8, 8), 1, ResampleSettings.Unity, "ref", "ref", false,
                EImagingMode.im_Fluorescence, typeof(ushort), Camera(new Rectangle(0, 0, 8, 8)), EPixelUnitType.pu_Raw, null,
                new InstrumentConfiguration(new Objective("20x"), 500f, FluorescenceLampType.SolaLed, TunableFilterType.NotPresent,
                    InstrumentType.Vectra, SensorType.IMX265), DateTime.Now, Guid.NewGuid(), null);

        private static ushort[,] Ramp(int scale)
        {
            var image = new ushort[8, 8];
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    image[y, x] = (ushort)(scale * (8 * y + x));
            return image;
        }

        [Fact]
        public void FluorescenceReferenceStore_KeepsOneReferencePerObjectiveBandAndTunableState()
        {
            var store = EmptyStore();
            var band0 = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, 0);
            var band1 = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, 1);
            var objective = new Objective("20x");

            store.AddSimpleReference(Ramp(32), ReferenceInfo(band0));
            store.AddSimpleReference(Ramp(64), ReferenceInfo(band0));
            store.AddSimpleReference(Ramp(64), ReferenceInfo(band1));

            Assert.True(store.ContainsReferenceFor(objective, band0, false));
            Assert.False(store.ContainsReferenceFor(objective, band0, true));
            Assert.False(store.ContainsReferenceFor(new Objective("40x"), band0, false));
            var extract = store.GetExtract(objective, band0, Camera(new Rectangle(0, 0, 8, 8)), Rectangle.Empty, 1, false);
            Assert.InRange(extract.Array[7, 7], 63 * 64 * 255 / 4095 - 1, 63 * 64 * 255 / 4095 + 1);   // the later image replaced the first

            Assert.Throws<ArgumentException>(() => store.ClearReference(objective, band1, true));
            store.ClearReference(objective, band1, false);
            Assert.False(store.ContainsReferenceFor(objective, band1, false));
            Assert.True(store.ContainsReferenceFor(objective, band0, false));
        }

        [Fact]
        public void FluorescenceReferenceStore_GetExtract_TakesTheRoiWithinTheCameraRoiAndRejectsOthers()
        {
            var store = EmptyStore();
            var band0 = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, 0);
            var objective = new Objective("20x");
            store.AddSimpleReference(Ramp(64), ReferenceInfo(band0));

            var extract = store.GetExtract(objective, band0, Camera(new Rectangle(2, 2, 4, 4)), new Rectangle(1, 1, 2, 2), 1, false);

            Assert.Equal(2, extract.Array.GetLength(0));
            Assert.Equal(2, extract.Array.GetLength(1));
            Assert.InRange(extract.Array[0, 0], (8 * 3 + 3) * 64 * 255 / 4095 - 1, (8 * 3 + 3) * 64 * 255 / 4095 + 1);
            Assert.InRange(extract.Array[1, 0], (8 * 4 + 3) * 64 * 255 / 4095 - 1, (8 * 4 + 3) * 64 * 255 / 4095 + 1);
            Assert.Throws<ArgumentException>(() => store.GetExtract(objective, band0, Camera(new Rectangle(2, 2, 4, 4)), new Rectangle(3, 3, 2, 2), 1, false));
            Assert.Throws<ArgumentOutOfRangeException>(() => store.GetExtract(objective, band0, Camera(new Rectangle(4, 4, 8, 8)), Rectangle.Empty, 1, false));
        }

        [Fact]
        public void FluorescenceReferenceStore_Saved_IsReadBackByANewStoreOnTheSameFile()
        {
            string path = Path.Combine(_dir, "fl.references");
            var band0 = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, 0);
            var objective = new Objective("20x");
            var store = new FluorescenceReferenceStore(path, null);
            store.AddSimpleReference(Ramp(64), ReferenceInfo(band0));
            store.Save();

            var back = new FluorescenceReferenceStore(path, null);

            Assert.True(back.ContainsReferenceFor(objective, band0, false));
            var camera = Camera(new Rectangle(0, 0, 8, 8));
            Assert.Equal(store.GetExtract(objective, band0, camera, Rectangle.Empty, 1, false).Array,
                         back.GetExtract(objective, band0, camera, Rectangle.Empty, 1, false).Array);
        }

        // An objective store with a one-position turret that saves nowhere.
        private sealed class OnePositionObjectiveStore : ObjectiveStore
        {
            public OnePositionObjectiveStore() { ValidTurretSizes = new[] { 1 }; DisableSaveForTesting = true; }
        }

        [Fact]
        public void FluorescenceReferenceStore_OverAFileOfAnUnknownVersion_StillDropsReferencesWhenTheTurretChanges()
        {
            string path = Path.Combine(_dir, "fl.references");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><FluorescenceReferenceStore><Version>9</Version></FluorescenceReferenceStore>");
            var band0 = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, 0);
            var objective = new Objective("20x");
            var objectives = new OnePositionObjectiveStore();
            objectives.AddItem(objective);
            var store = new FluorescenceReferenceStore(path, objectives) { DisableSaveForTesting = true };
            store.AddSimpleReference(Ramp(64), ReferenceInfo(band0));

            objectives.MountedByPosition = new[] { objective };

            Assert.False(store.ContainsReferenceFor(objective, band0, false));
        }

        [Fact]
        public void CameraSettings_StoredAsVersion1_LoadWithoutFlipsAndWithOneFrame()
        {
            string v3 = Serializer.CreateMemento(new CameraSettings(2, 5, 12, ReadoutSpeed.Normal, 2, new Rectangle(1, 2, 30, 40), 4));
            // Version 1 had no rotate, mirror or frame-average keys.
            string v1 = v3.Replace("<Version>3</Version>", "<Version>1</Version>")
                .Replace("<RI>false</RI>", "").Replace("<MI>false</MI>", "").Replace("<FAC>4</FAC>", "");

            var loaded = new CameraSettings();
            Serializer.RestoreMemento(loaded, v1);

            Assert.True(loaded.ValueEquals(new CameraSettings(2, 5, 12, ReadoutSpeed.Normal, 2, new Rectangle(1, 2, 30, 40))));
        }

            [Theory]
        [InlineData(PelbeTorInfo.SensorType.IMX265, false, 3.0)]
        [InlineData(PelbeTorInfo.SensorType.IMX421, false, 4.0)]
        [InlineData(PelbeTorInfo.SensorType.IMX265, true, null)]
        public void LegacyCountsSignalInterrogator_ScalesTwelveBitCountsToEightBitsPerSensorUnlessAutofluorescenceWasSubtracted(
            PelbeTorInfo.SensorType sensor, bool afSubtracted, double? wellsPerFullScale)
        {
            string slide = WriteSlide(info =>
            {
                info.CameraType = sensor;
                info.CameraSettings = new PelbeTorInfo.CameraSettingsInfo { Gain = 1, Binning = 1, BitDepth = 12 };
                info.AutofluorescenceSubtracted = afSubtracted;
            }, 1000);

            using (var reader = new PelbeTorReader(slide))
            {
                var extent = reader.SlideInfo.ImageExtent;
                var signal = new LegacyCountsSignalInterrogator(reader).GetScaledPixelSignals(
                    new PointD(extent.Left + extent.Width / 2, extent.Top + extent.Height / 2), out _);

                Assert.Equal(wellsPerFullScale.HasValue ? 1000 * 255 / (4095 / wellsPerFullScale.Value) : 1000, signal[0], 6);
            }
        }

        [Fact]
        public void LegacyCountsSignalInterrogator_RejectsAScanFromAnUnsupportedSensor()
        {
            string slide = WriteSlide(info =>
            {
                info.CameraType = PelbeTorInfo.SensorType.SonyICX285AL;
                info.CameraSettings = new PelbeTorInfo.CameraSettingsInfo { Gain = 1, Binning = 1, BitDepth = 12 };
            });

            using (var reader = new PelbeTorReader(slide))
                Assert.Throws<ArgumentException>(() => new LegacyCountsSignalInterrogator(reader));
        }

        [Fact]
        public void WholeSlideUnmixRules_DefaultUnmixingParameters_GiveNoneForASlideItCannotUnmix()
        {
            using (var reader = new PelbeTorReader(WriteSlide()))
                Assert.Null(WholeSlideUnmixRules.DefaultUnmixingParameters(reader));
        }

        [Theory]
        [InlineData(0, 450f)]   // 430-470: half the span
        [InlineData(1, 585f)]   // 570-600: half the span
        [InlineData(2, 710f)]   // 690-740: capped 20 nm above the band's start
        public void SpectralSegmentRules_WithTheTunableFilterOut_TakeOneWavelengthFromTheExcitedEmissionBand(int band, float wavelength)
        {
            var rules = new SpectralSegmentRules(new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, band), band, false);

            Assert.Equal(new[] { wavelength }, rules.Wavelengths);
            Assert.Equal(wavelength, rules.HomeWavelength);
            Assert.Throws<InvalidOperationException>(() => rules.TuningInfo);
        }

        // Rules tuned through one emission band of five wavelengths with its home at 490.
        private static SpectralSegmentRules TunedRules(int excitedBand = 0)
        {
            var pair = FilterFileMakerHelper.SemrockCALI0361;
            var band = new Band(490f, new WavelengthGroup(TunableFilterBandwidth.Unknown, new[] { 480f, 488f, 495f, 500f, 510f }), AutoExposeType.Enabled, "Wide", false);
            var tuned = new FilterPair(pair.ExcitationFilter, new EmissionFilter(pair.EmissionFilter.FixedFilter, new[] { band }), false);
            return new SpectralSegmentRules(new ExcitedFilterPair(tuned, excitedBand), 0, true);
        }

        [Fact]
        public void BandUtilities_SubRangeAndHomeState_NarrowTheTunedBand()
        {
            var rules = TunedRules();
            var basis = new SpectralSegmentBasis(rules, new[] { 1f, 2f, 3f, 4f, 5f });

            var tail = rules.SubRange(2);
            var home = basis.HomeStateOnly();

            Assert.Equal(new[] { 495f, 500f, 510f }, tail.Wavelengths);
            Assert.Equal("Wide_SUBRANGE_COUNT_3", tail.TuningInfo.Band.Name);
            Assert.Equal(new[] { 490f }, home.Wavelengths);
            Assert.Equal(new[] { 2f }, home.Exposure);   // 488 is the state nearest the home
            Assert.True(rules.SpansRules(tail));
            Assert.False(tail.SpansRules(rules));
            Assert.False(TunedRules(1).SpansRules(tail));   // another excited band
        }

        [Theory]
        [InlineData(-1, 1)]
        [InlineData(3, 3)]
        [InlineData(0, -1)]
        public void BandUtilities_SubRange_RejectsRangesOutsideTheBand(int index, int count)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => TunedRules().SubRange(index, count));
        }

        [Fact]
        public void BandUtilities_AdjustExposureForCameraSettings_ScalesByGainTimesBinningSquared()
        {
            var segments = new[] { new SpectralSegmentBasis(TunedRules(), new[] { 1f, 2f, 3f, 4f, 5f }), Segments()[1] };
            var from = new CameraSettings(2, 0, 12, ReadoutSpeed.Normal, 2, new Rectangle(0, 0, 4, 4));
            var to = new CameraSettings(1, 0, 12, ReadoutSpeed.Normal, 1, new Rectangle(0, 0, 4, 4));

            var adjusted = segments.AdjustExposureForCameraSettings(to, from);

            Assert.Equal(new[] { 8f, 16f, 24f, 32f, 40f }, adjusted[0].Exposure);
            Assert.Equal(new[] { 4f }, adjusted[1].Exposure);
            Assert.Equal(segments.Wavelengths(), adjusted.Wavelengths());
            Assert.Throws<ArgumentException>(() => segments.StripExposureTimes().ApplyExposureTimes(new[] { 1f, 2f }));
        }

        [Fact]
        public void CubeUtilities_ConcatenateCubes_StacksLayersScaleFactorsAndSegmentsInOrder()
        {
            var first = MakeCube();
            var second = MakeCube();
            var secondData = (ushort[,,])second.Data;
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                    secondData[y, x, 0] += 5000;

            var joined = CubeUtilities.ConcatenateCubes(new ICube[] { first, second });

            var data = (ushort[,,])joined.Data;
            Assert.Equal(4, data.GetLength(2));
            Assert.Equal(4u, joined.Info.NumChannels);
            Assert.Equal(new ushort[] { 230, 1230, 5230, 1230 }, Enumerable.Range(0, 4).Select(l => data[2, 3, l]));
            var scales = first.Info.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts].ScaleFactors;
            Assert.Equal(scales.Concat(scales), joined.Info.ScalingInfoTable[EPixelUnitType.pu_NormalizedCounts].ScaleFactors);
            Assert.Equal(4, joined.Info.SpectralSegments.Count());
            Assert.Equal(2, CubeUtilities.FindPeakSignalIndex(joined));
            Assert.Same(first, CubeUtilities.ConcatenateCubes(new ICube[] { first }));
        }

        [Theory]
        [InlineData(EPixelUnitType.pu_NormalizedCountsPeak, EPixelUnitType.pu_NormalizedCounts, EPixelUnitType.pu_Peak)]
        [InlineData(EPixelUnitType.pu_DarkMeanSubtractTotal, EPixelUnitType.pu_DarkMeanSubtract, EPixelUnitType.pu_Total)]
        [InlineData(EPixelUnitType.pu_OpticalDensity, EPixelUnitType.pu_OpticalDensity, EPixelUnitType.pu_Raw)]
        public void PixelUnitHelpers_SplitAUnitIntoItsBaseAndWeight(EPixelUnitType unit, EPixelUnitType baseUnit, EPixelUnitType weight)
        {
            Assert.Equal(baseUnit, unit.BaseUnitType());
            Assert.Equal(weight, unit.WeightType());
            Assert.Equal(weight == EPixelUnitType.pu_Raw, unit.IsMeanWeight());
            if (weight == EPixelUnitType.pu_Raw) unit.ValidateMeanWeight();
            else Assert.Throws<InvalidOperationException>(() => unit.ValidateMeanWeight());
        }

        private static Mango.Data.Region Square(int size, int x, int y)
        {
            var mask = new byte[size, size];
            for (int r = 0; r < size; r++)
                for (int c = 0; c < size; c++)
                    mask[r, c] = 255;
            return new Mango.Data.Region(mask, new Point(x, y));
        }

        [Fact]
        public void Region_IntersectedWithARectangleOrRegionItMisses_BecomesEmpty()
        {
            var drawnOffImage = Square(20, 100, 100);
            var other = Square(20, 0, 0);
            var measured = Square(20, 0, 0);
            Assert.Equal(400, measured.Area);

            drawnOffImage.IntersectWithRectangle(new Rectangle(0, 0, 50, 50));
            other.IntersectWithRegion(Square(8, 60, 60));
            measured.IntersectWithRegion(new Mango.Data.Region(new byte[0, 0], Point.Empty));

            Assert.Equal(0, drawnOffImage.Area);
            Assert.Equal(0, other.Area);
            Assert.Equal(0, measured.Area);
        }

        [Fact]
        public void Region_MovedOrClonedAsADrawnPolygon_KeepsItsOutlineWhereItIs()
        {
            var moved = Square(4, 0, 0);
            moved.Moveable = true;
            Assert.Contains(new Point(0, 0), moved.Perimeter[0]);
            var drawn = new Mango.Data.Region(new List<Point> { new Point(0, 0), new Point(5, 0), new Point(5, 5) });

            moved.MoveTo(new Point(10, 20));
            var copy = (Mango.Data.Region)drawn.Clone();

            Assert.All(moved.Perimeter.SelectMany(p => p), p => Assert.True(p.X >= 10 && p.Y >= 20));
            Assert.Equal(drawn.Perimeter[0], copy.Perimeter[0]);
        }

        [Fact]
        public void RegionCollection_ExcludeRegion_CutsOnlyTheRegionsItOverlaps()
        {
            var regions = new ProcessRegionCollection();
            regions.AddRegion(new ProcessRegion(Square(20, 0, 0)));
            regions.AddRegion(new ProcessRegion(Square(20, 100, 0)));

            regions.ExcludeRegion(new ProcessRegion(Square(4, 10, 10)));

            Assert.Equal(400 - 16, regions[0].Region.Area);
            Assert.Equal(400, regions[1].Region.Area);
        }

        [Theory]
        [InlineData("4", 4.0)]
        [InlineData("0.25", 0.25)]
        public void SpectralRegionCollection_SavedInVersion2_KeepsItsStoredResampleScale(string stored, double shrinkFactor)
        {
            string v3 = Serializer.CreateMemento(new SpectralRegionCollection());
            int start = v3.IndexOf("<ResampleSettings"), end = v3.IndexOf("</ResampleSettings>") + "</ResampleSettings>".Length;
            // Version 2 stored the scale as one number under ResampleTo.
            string v2 = v3.Substring(0, start).Replace("<Version>3</Version>", "<Version>2</Version>")
                + "<ResampleTo>" + stored + "</ResampleTo>" + v3.Substring(end);
            var loaded = new SpectralRegionCollection();

            Serializer.RestoreMemento(loaded, v2);

            Assert.Equal(shrinkFactor, loaded.ResampleSettings.ShrinkFactor, 6);
        }

        [Fact]
        public void TMASector_DeepCopy_KeepsItsOwnBoundingBoxAndReportsItsChanges()
        {
            var bounds = new RectangleD(new PointD(1, 2), new SizeD(30, 40));
            var sector = new TMASector();
            sector.BoundingBox.Bounds = bounds;
            var copy = sector.DeepCopy();
            var changes = new List<TMASector.SectorChangeType>();
            copy.SectorChangedEvent += changes.Add;

            sector.Reset();
            Assert.Equal(bounds, copy.BoundingBox.Bounds);
            copy.BoundingBox.Reset();

            Assert.Equal(TMASector.SectorChangeType.BoundingBoxChanged, Assert.Single(changes));
        }

        // A one-strip TIFF of the given samples per pixel, written through libtiff.
        private string WriteTiff(Array pixels, int width, int height, int samples)
        {
            string path = Path.Combine(_dir, "image" + samples + ".tif");
            int bits = pixels is ushort[] ? 16 : 8;
            var bytes = new byte[Buffer.ByteLength(pixels)];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            var tif = LibTiff.Open(path, "w");
            LibTiff.SetField(tif, TiffTag.IMAGEWIDTH, (uint)width);
            LibTiff.SetField(tif, TiffTag.IMAGELENGTH, (uint)height);
            LibTiff.SetField(tif, TiffTag.BITSPERSAMPLE, (ushort)bits);
            LibTiff.SetField(tif, TiffTag.SAMPLESPERPIXEL, (ushort)samples);
            LibTiff.SetField(tif, TiffTag.ROWSPERSTRIP, (uint)height);
            LibTiff.SetField(tif, TiffTag.PLANARCONFIG, (ushort)1);
            LibTiff.SetField(tif, TiffTag.PHOTOMETRIC, (ushort)(samples == 3 ? TiffTag.PHOTOMETRIC_RGB : TiffTag.PHOTOMETRIC_MINISBLACK));
            LibTiff.WriteEncodedStrip(tif, 0, bytes, bytes.Length);
            LibTiff.Close(tif);
            return path;
        }

        [Fact]
        public void CubeReader_ReadsASixteenBitTiff()
        {
            var pixels = Enumerable.Range(0, 8 * 3).Select(i => (ushort)(1000 * i)).ToArray();

            var cube = CubeReader.Read(WriteTiff(pixels, 8, 3, 1));

            var data = (ushort[,,])cube.Data;
            Assert.Equal(new[] { 3, 8, 1 }, new[] { data.GetLength(0), data.GetLength(1), data.GetLength(2) });
            Assert.Equal(10000, data[1, 2, 0]);
        }

        [Fact]
        public void CubeReader_ReadsAnIm3FileWhoseExtensionIsUpperCase()
        {
            var cube = MakeCube();
            string path = Path.Combine(_dir, "FIELD.IM3");
            cube.SaveAsIm3(path);

            Assert.Equal((ushort[,,])cube.Data, (ushort[,,])CubeReader.Read(path).Data);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void CubeReader_ReadsAnEightBitTiffAsOneLayerPerSample(int samples)
        {
            // Sample s of pixel i holds 10 * s + i; an RGB file comes back blue first.
            var pixels = Enumerable.Range(0, 8 * 4 * samples).Select(k => (byte)(10 * (k % samples) + k / samples)).ToArray();

            var cube = CubeReader.Read(WriteTiff(pixels, 8, 4, samples));

            var data = (byte[,,])cube.Data;
            Assert.Equal(samples, data.GetLength(2));
            Assert.Equal((uint)samples, cube.Info.NumChannels);
            Assert.Equal(10 * (samples - 1) + 10, data[1, 2, 0]);
        }

        [Theory]
        [InlineData("bmp")]
        [InlineData("gif")]
        public void CubeReader_ReadsBitmapAndPaletteFilesBlueFirst(string extension)
        {
            string path = Path.Combine(_dir, "image." + extension);
            using (var bitmap = new Bitmap(8, 4))
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.Red);
                bitmap.Save(path, extension == "bmp" ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Gif);
            }

            var data = (byte[,,])CubeReader.Read(path).Data;

            Assert.Equal(0, data[1, 2, 0]);
            Assert.InRange(data[1, 2, 2], 240, 255);   // the palette may round the red
        }

        [Fact]
        public void Cube_SavedWithSingleBandLegacyFilters_ReadsBackTheBandsItWasTakenIn()
        {
            var legacy = new[] { FilterFileMakerHelper.SemrockCALI0361AsOpal570, FilterFileMakerHelper.SemrockCALI0362AsOpal620 }
                .Select(pair => new SpectralSegmentBasis(new SpectralSegmentRules(new ExcitedFilterPair(pair, 0), 0, true), new[] { 0.5f })).ToArray();
            string path = Path.Combine(_dir, "legacy.im3");
            MakeCube(null, legacy).SaveAsIm3(path);

            var back = Cube.FromIm3(path);

            Assert.Equal(new[] { "Opal 570", "Opal 620" }, back.Info.SpectralSegments.Select(s => s.TuningInfo.Band.Name));
        }

        [Fact]
        public void ImageFileStats_ReadsAnOrdinaryBmpGivenWithCropData_AndAJpegOpeningWithXmp()
        {
            string bmp = Path.Combine(_dir, "image.bmp"), jpg = Path.Combine(_dir, "xmp.jpg");
            using (var bitmap = new Bitmap(5, 3)) bitmap.Save(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
            // Start of image, an APP1 segment that holds XMP rather than Exif, end of image.
            var xmp = System.Text.Encoding.ASCII.GetBytes("http://ns.adobe.com/xap/1.0/\0_");
            File.WriteAllBytes(jpg, new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0, (byte)(xmp.Length + 2) }.Concat(xmp).Concat(new byte[] { 0xFF, 0xD9 }).ToArray());

            Assert.Equal(15, ImageFileStats.GetImageSize(bmp + "|0,0,2,2"));
            Assert.True(System.Threading.Tasks.Task.Run(() => new ImageFileInfo(jpg)).Wait(10000));
        }

        [Fact]
        public void FieldVan_RollbackToLastCube_WithNoCubeLeavesTheVanAsItIs()
        {
            var van = new FieldVan();
            var newest = new DataCart(new byte[2, 2]);
            van.AddCart(new DataCart(new byte[2, 2]));
            van.AddCart(newest);

            van.RollbackToLastCube();

            Assert.Same(newest, van.Tail);
        }
    }
}
