using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;
using Xunit;

namespace Tests
{
    public class ViewsTests
    {
        private static SnapshotVan MonoVan(int size, Func<int, int, byte> value)
        {
            var data = new byte[size, size, 1];
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    data[i, j, 0] = value(i, j);
            var info = new CubeInfo(new Size(size, size), 1, ResampleSettings.Unity, "", "mono", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(byte), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            return new SnapshotVan(new DataCart(new Cube(data, info)));
        }

        private static CubeInfo RgbCubeInfo(int size)
        {
            return new CubeInfo(new Size(size, size), 3, ResampleSettings.Unity, "", "rgb", false, false,
                EImageFormat.cft_RGB, EImagingMode.im_Brightfield, typeof(byte), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
        }

        private static ViewSettings SegmentationTableSettings()
        {
            var settings = new ViewSettings();
            settings.TableViewSettings.CurrentType = StatisticsTableType.stt_segmentation;
            settings.TableViewSettings.InitializeCoordinateSpaces(new[] { CoordinateSpace.Pixels }, 0);
            settings.CurrentType = ViewSettings.ViewType.EView_Table;
            return settings;
        }

        private static Form Show(Control control)
        {
            var form = new Form { ClientSize = new Size(200, 200) };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ImageViewPaintsAMonoVanIntoItsPictureBox()
        {
            // Bright top-left quarter on a dark field, in a square image.
            var van = MonoVan(40, (i, j) => (byte)(i < 20 && j < 20 ? 200 : 10));
            var view = new ImageView();
            view.Settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.Draw();
                Application.DoEvents();

                var image = (Bitmap)view.PictureBox.Image;
                Assert.NotNull(image);
                Color bright = image.GetPixel(image.Width / 4, image.Height / 4);
                Color dark = image.GetPixel(3 * image.Width / 4, 3 * image.Height / 4);
                Assert.True(bright.R > 200 && bright.R == bright.G && bright.G == bright.B, bright.ToString());
                Assert.True(dark.R < 40, dark.ToString());
            }
        }

        [Fact]
        public void TableViewShowsTheValuesOfTwoCells()
        {
            var van = MonoVan(30, (i, j) => 50);
            var cells = new CellCompartmentCollection();
            cells.AddRegion(new CellCompartment(new Mango.Data.Region(Mask(4), new Point(2, 2)), 0, CellCompartment.CompartmentType.Nucleus, true));
            cells.AddRegion(new CellCompartment(new Mango.Data.Region(Mask(6), new Point(15, 15)), 1, CellCompartment.CompartmentType.Nucleus, true));
            van.AddCart(new DataCart(cells));

            var view = new TableView(SegmentationTableSettings());
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                Application.DoEvents();

                DataGridView grid = Descendants(view).OfType<DataGridView>().Single();
                int idColumn = Column(grid, "Id"), areaColumn = Column(grid, "NucleusArea");
                var rows = grid.Rows.Cast<DataGridViewRow>()
                    .Select(r => new { Id = r.Cells[idColumn].FormattedValue as string, Area = r.Cells[areaColumn].FormattedValue as string })
                    .Where(r => int.TryParse(r.Id, out _)).ToList();
                Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Id));
                Assert.Equal(new[] { 16.0, 36.0 }, rows.Select(r => double.Parse(r.Area, CultureInfo.CurrentCulture)));
            }
        }

        [Fact]
        public void QuantTableWidgetTakesAVanBeforeItsTablesAreRead()
        {
            var widget = new QuantTableWidget();
            widget.Van = MonoVan(10, (i, j) => 50);
            Assert.Single(widget.Tables);
        }

        // A table view built without settings has no table type selected; drawing it shows nothing.
        [Fact]
        public void TableViewWithoutSettingsDrawsNothing()
        {
            var view = new TableView();
            view.Draw();
            Assert.Empty(Descendants(view).OfType<DataGridView>());
        }

        // New settings attached to a table view that shows a van keep the van's rows in the table.
        [Fact]
        public void TableViewKeepsItsRowsWhenNewSettingsAreAttached()
        {
            var van = MonoVan(30, (i, j) => 50);
            var cells = new CellCompartmentCollection();
            cells.AddRegion(new CellCompartment(new Mango.Data.Region(Mask(4), new Point(2, 2)), 0, CellCompartment.CompartmentType.Nucleus, true));
            van.AddCart(new DataCart(cells));
            var view = new TableView(SegmentationTableSettings());
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.AttachSettings(SegmentationTableSettings());
                Application.DoEvents();

                DataGridView grid = Descendants(view).OfType<DataGridView>().Single();
                int idColumn = Column(grid, "Id");
                Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => r.Cells[idColumn].FormattedValue as string == "1");
            }
        }

        private static byte[,] Mask(int size)
        {
            var mask = new byte[size, size];
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    mask[i, j] = 255;
            return mask;
        }

        private static int Column(DataGridView grid, string property)
        {
            return grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == property).Index;
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        [Fact]
        public void ViewSettingsSavedWithTheSerializerLoadBackEqual()
        {
            var settings = new ViewSettings();
            settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            var mono = (MonoImageViewSettings)settings.ImageViewSettings.CurrentSettings;
            mono.SetBrightnessContrastAllLayers(0.25f, -0.5f);
            mono.SetGammaAllLayers(1.8f);
            mono.ScalingType = ScalingType.est_MinMax;
            settings.TableViewSettings.CurrentType = StatisticsTableType.stt_segmentation;
            settings.TableViewSettings.CellTableViewSettings.SelectedCompartments = new[] { "Nucleus", "Membrane" };
            settings.CurrentType = ViewSettings.ViewType.EView_Table;

            string path = Path.GetTempFileName();
            try
            {
                Serializer.SerializeToFile(path, settings, "settings");
                var back = Serializer.DeserializeFromFile<ViewSettings>(path, "settings");

                Assert.Equal(ViewSettings.ViewType.EView_Table, back.CurrentType);
                Assert.Equal(ImageViewType.EImageView_Mono, back.ImageViewSettings.CurrentType);
                var backMono = (MonoImageViewSettings)back.ImageViewSettings.CurrentSettings;
                Assert.Equal(mono.Brightness, backMono.Brightness);
                Assert.Equal(mono.Contrast, backMono.Contrast);
                Assert.Equal(mono.Gamma, backMono.Gamma);
                Assert.Equal(ScalingType.est_MinMax, backMono.ScalingType);
                Assert.Equal(StatisticsTableType.stt_segmentation, back.TableViewSettings.CurrentType);
                Assert.Equal(new[] { "Nucleus", "Membrane" }, back.TableViewSettings.CellTableViewSettings.SelectedCompartments);
                Assert.Same(back.SharedSettings, back.ImageViewSettings.CurrentSettings.SharedSettings);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A fresh view passes on the changes of the shared settings it made itself.
        [Fact]
        public void FreshViewSettingsPassOnOverlayAndThresholdChanges()
        {
            var settings = new MonoImageViewSettings();
            int changes = 0;
            settings.ViewSettingsChangedEvent += (o, info) => changes++;
            settings.ShowLegend = false;
            settings.ShowScoreThresholds = true;
            Assert.Equal(3, changes);
        }

        // Loaded settings pass each overlay change on once, and none after Dispose.
        [Fact]
        public void LoadedViewSettingsPassOnEachOverlayChangeOnce()
        {
            string path = Path.GetTempFileName();
            try
            {
                Serializer.SerializeToFile(path, new MonoImageViewSettings(), "mono");
                var back = Serializer.DeserializeFromFile<MonoImageViewSettings>(path, "mono");
                var legend = (LegendRenderer)back.FindOverlay(typeof(LegendRenderer));
                int changes = 0;
                back.ViewSettingsChangedEvent += (o, info) => changes++;
                back.ShowLegend = false;
                Assert.Equal(1, changes);
                back.Dispose();
                legend.Visible = true;
                Assert.Equal(1, changes);
            }
            finally
            {
                File.Delete(path);
            }
        }
    

        private static Bitmap DrawMono(MonoImageViewSettings settings, byte[,,] data)
        {
            var info = new CubeInfo(new Size(data.GetLength(1), data.GetLength(0)), 1, ResampleSettings.Unity, "", "mono", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(byte), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            var image = new Bitmap(data.GetLength(1), data.GetLength(0));
            new Cube(data, info).RenderToImage(image, settings);
            return image;
        }

        // Left half 10, right half 200: the scaling type (or the raw/custom limits it uses) decides the range
        // that is stretched onto 0..255, so it decides how bright the dim half is shown.
        [Theory]
        [InlineData(ScalingType.est_ClipStretch, null, null, 0)]
        [InlineData(ScalingType.est_ZeroMax, null, null, 13)]
        [InlineData(ScalingType.est_Raw, 100, null, 26)]
        [InlineData(ScalingType.est_ClipStretch, null, 100, 26)]
        public void MonoViewStretchesTheRangeItsScalingChooses(ScalingType scaling, int? rawMax, int? customMax, int dimGray)
        {
            var data = new byte[20, 20, 1];
            for (int i = 0; i < 20; i++)
                for (int j = 0; j < 20; j++)
                    data[i, j, 0] = (byte)(j < 10 ? 10 : 200);
            var settings = new MonoImageViewSettings();
            settings.ScalingType = scaling;
            if (rawMax.HasValue)
                settings.RawScaleLimits = new[] { new SerializableRange<decimal>(0, rawMax.Value) };
            if (customMax.HasValue)
                settings.CustomScaleLimits = new[] { new SerializableRange<decimal>(0, customMax.Value) };

            using (Bitmap image = DrawMono(settings, data))
            {
                Assert.InRange(image.GetPixel(5, 10).R, dimGray - 2, dimGray + 2);
                Assert.InRange(image.GetPixel(15, 10).R, 253, 255);
            }
        }
    

        // Pixels at the camera maximum show the saturation colour only while the displayed range
        // reaches that maximum, unless saturated display is forced.
        [Theory]
        [InlineData(null, false, "Black", "Red")]
        [InlineData(50, false, "White", "White")]
        [InlineData(50, true, "Red", "Red")]
        public void MonoViewShowsTheSaturationColourOnlyWhenTheRangeReachesTheMaximum(int? customMax, bool force, string left, string right)
        {
            var data = new byte[20, 20, 1];
            for (int i = 0; i < 20; i++)
                for (int j = 0; j < 20; j++)
                    data[i, j, 0] = (byte)(j < 10 ? 100 : 255);
            var settings = new MonoImageViewSettings { SaturationColor = Color.Red, ForceSaturatedDisplay = force };
            settings.ScalingType = ScalingType.est_MinMax;
            if (customMax.HasValue)
                settings.CustomScaleLimits = new[] { new SerializableRange<decimal>(0, customMax.Value) };

            using (Bitmap image = DrawMono(settings, data))
            {
                foreach (var (x, name) in new[] { (5, left), (15, right) })
                {
                    Color expected = Color.FromName(name), actual = image.GetPixel(x, 10);
                    Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) <= 6, name + " " + actual);
                }
            }
        }

        [Fact]
        public void DisplaySpaceMapsTheViewOntoTheDisplayAndBack()
        {
            var world = new Rectangle(0, 0, 1000, 1000);
            var space = new DisplaySpace(world, new Rectangle(100, 50, 200, 100), new Rectangle(0, 0, 400, 300));
            Assert.Equal(new Point(0, 0), space.WorldToDisplay(new Point(100, 50)));
            Assert.Equal(new Point(200, 150), space.WorldToDisplay(new Point(200, 100)));
            Assert.Equal(new Point(200, 100), space.DisplayToWorld(new Point(200, 150)));
            Assert.Equal(new Rectangle(0, 0, 100, 30), space.WorldToDisplay(new Rectangle(100, 50, 50, 10)));

            // An empty view leaves the transforms as they were (identity here) rather than dividing by zero.
            var empty = new DisplaySpace(world, new Rectangle(10, 10, 0, 0), new Rectangle(0, 0, 400, 300));
            Assert.Equal(new Point(7, 9), empty.WorldToDisplay(new Point(7, 9)));
            Assert.Equal(new Point(7, 9), empty.DisplayToWorld(new Point(7, 9)));
        }

        [Theory]
        [InlineData(PseudocolorScheme.ps_GrayWithSaturation, 254, 254, 254, 254)]
        [InlineData(PseudocolorScheme.ps_GrayWithSaturation, 255, 255, 0, 0)]
        [InlineData(PseudocolorScheme.ps_Jet, 0, 0, 0, 255)]
        [InlineData(PseudocolorScheme.ps_Jet, 128, 3, 255, 0)]
        [InlineData(PseudocolorScheme.ps_Jet, 255, 255, 0, 0)]
        [InlineData(PseudocolorScheme.ps_Spectrum, 0, 255, 0, 0)]
        [InlineData(PseudocolorScheme.ps_PassFailHiLow, 63, 33, 102, 172)]
        [InlineData(PseudocolorScheme.ps_PassFailHiLow, 192, 0, 255, 0)]
        [InlineData(PseudocolorScheme.ps_PassFailHiLow, 193, 239, 138, 98)]
        [InlineData(PseudocolorScheme.ps_Divergent7Steps, 255, 178, 24, 43)]
        public void PseudocolorSchemesMapEachLevelToTheirBand(PseudocolorScheme scheme, int level, int r, int g, int b)
        {
            Color[] lut = scheme.MakeLut();
            Assert.Equal(256, lut.Length);
            Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), lut[level].ToArgb());
        }

        // Brightness/contrast/gamma table: neutral settings keep each level; gamma 2 is a square root;
        // full contrast turns the ramp into a step at mid-level; positive brightness lifts the mid-level.
        [Theory]
        [InlineData(0f, 0f, 1f, 128, 128)]
        [InlineData(0f, 0f, 2f, 64, 127)]
        [InlineData(0f, 1f, 1f, 120, 4)]
        [InlineData(0f, 1f, 1f, 135, 251)]
        [InlineData(0.5f, 0f, 1f, 128, 233)]
        public void BcgTableFollowsBrightnessContrastAndGamma(float brightness, float contrast, float gamma, int level, int expected)
        {
            byte[] lut = PaletteHelper.MakeBcgLut(brightness, contrast, gamma);
            Assert.Equal(256, lut.Length);
            Assert.InRange(lut[level], expected - 3, expected + 3);
        }

        [Fact]
        public void ZoomRectangleIsMovedInsideTheImageWithoutResizing()
        {
            var image = new Rectangle(0, 0, 100, 100);
            Assert.Equal(new Rectangle(10, 10, 30, 30), new Rectangle(10, 10, 30, 30).KeepRectangleWithin(image));
            Assert.Equal(new Rectangle(0, 5, 30, 30), new Rectangle(-10, 5, 30, 30).KeepRectangleWithin(image));
            Assert.Equal(new Rectangle(70, 70, 30, 30), new Rectangle(90, 80, 30, 30).KeepRectangleWithin(image));
            Assert.Throws<InvalidOperationException>(() => new Rectangle(0, 0, 120, 30).KeepRectangleWithin(image));
        }

        [Fact]
        public void ProcessRegionOverlayIsMovedToDrawLast()
        {
            var process = new ProcessRegionRenderer();
            var overlays = new System.Collections.Generic.List<IOverlayRenderer<FieldVan>> { new PreviewRegionRenderer(), process, new PreviewRegionRenderer() };
            overlays.MakeProcessRendererLastToDraw();
            Assert.Same(process, overlays[2]);
            Assert.Equal(3, overlays.Count);
        }

        // Five nuclei scored on "CD8" (and "Ki67"), one nucleus without a value and one invalid nucleus.
        private static SharedRowData ScoredCells()
        {
            var cells = new CellCompartmentCollection();
            for (int id = 0; id < 7; id++)
                cells.AddRegion(new CellCompartment(new Mango.Data.Region(Mask(2), new Point(3 * id, 0)), id, CellCompartment.CompartmentType.Nucleus, id != 6));
            var cd8 = new System.Collections.Generic.Dictionary<int, float[]> { { 0, new[] { 0.5f } }, { 1, new[] { 1.5f } }, { 2, new[] { 2.5f } }, { 3, new[] { 3.5f } }, { 4, new[] { 2f } }, { 6, new[] { 0.1f } } };
            var ki67 = new System.Collections.Generic.Dictionary<int, float[]> { { 0, new[] { 3f } }, { 1, new[] { 0f } }, { 2, new[] { 0f } }, { 3, new[] { 5f } }, { 4, new[] { 1f } }, { 6, new[] { 9f } } };
            var values = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<CellCompartment.CompartmentType, System.Collections.Generic.Dictionary<int, float[]>>>
            {
                { "CD8", new System.Collections.Generic.Dictionary<CellCompartment.CompartmentType, System.Collections.Generic.Dictionary<int, float[]>> { { CellCompartment.CompartmentType.Nucleus, cd8 } } },
                { "Ki67", new System.Collections.Generic.Dictionary<CellCompartment.CompartmentType, System.Collections.Generic.Dictionary<int, float[]>> { { CellCompartment.CompartmentType.Nucleus, ki67 } } },
            };
            var van = MonoVan(30, (i, j) => 50);
            van.AddCart(new DataCart(cells, new System.Collections.Generic.Dictionary<int, byte>(), values));
            return new SharedRowData(van);
        }

        private static ScoreViewSettings ScoreSettings(ScoreViewSettings.Histograms type, params float[] thresholds)
        {
            var settings = new ScoreViewSettings { ScoreWithinSelectedClass = false, ComponentName = "CD8", CompartmentType = CellCompartment.CompartmentType.Nucleus, FullScale = 10 };
            settings.ScoreType = type;
            settings.ThresholdsOrBinSizes = thresholds;
            return settings;
        }

        // A value goes to the bin of the first threshold it is below (equal counts upward), cells with no
        // value or that are invalid count nowhere, and the H-score weights bins 1..3 by 100..300.
        [Fact]
        public void HistogramScoresBinTheCellValuesByThreshold()
        {
            var fourBin = new SingleHistogramCalculationStrategy(ScoreSettings(ScoreViewSettings.Histograms.FourBin, 1, 2, 3), ScoredCells());
            Assert.Equal(new[] { 0.2f, 0.2f, 0.4f, 0.2f }, fourBin.Scores);
            Assert.Equal(160, fourBin.GetHScore());
            Assert.Equal(6, fourBin.NumberOfCells);

            // Ten bins of width 1 (thresholds 1..9), summed three at a time: the tenth bin is left out.
            var tenBin = new SingleHistogramCalculationStrategy(ScoreSettings(ScoreViewSettings.Histograms.TenBin, 1), ScoredCells());
            Assert.Equal(new[] { 1f, 2, 3, 4, 5, 6, 7, 8, 9 }, tenBin.Thresholds);
            Assert.Equal(new[] { 0.8f, 0.2f, 0f }, tenBin.GroupedScores(3).Select(v => (float)Math.Round(v, 4)));

            // Invalid settings (no full scale) give no scores and no H-score.
            var invalid = ScoreSettings(ScoreViewSettings.Histograms.FourBin, 1, 2, 3);
            invalid.FullScale = 0;
            var none = new SingleHistogramCalculationStrategy(invalid, ScoredCells());
            Assert.Empty(none.Scores);
            Assert.Equal(-1, none.GetHScore());
        }

        // Turning on scoring within the class rebuilds the cell mask: only the two "Tumor" cells
        // (0.5 and 3.5) are then scored.
        [Fact]
        public void HistogramScoresFollowTheScoreWithinClassChoice()
        {
            var settings = ScoreSettings(ScoreViewSettings.Histograms.FourBin, 1, 2, 3);
            settings.ClassName = "Tumor";
            var data = ScoredCells();
            var classes = new Cyvirel.ClassifierData.ClassInfoList();
            classes.Add(new Cyvirel.ClassifierData.ClassInfo("Other", Color.Blue));
            classes.Add(new Cyvirel.ClassifierData.ClassInfo("Tumor", Color.Red));
            var result = new Cyvirel.ClassifierData.ClassifyResult(new byte[30, 30], classes);
            data.SnapshotVan.AddCart(new DataCart(result, null));
            data.SnapshotVan.GetCellClasses()[0] = data.SnapshotVan.GetCellClasses()[3] = (byte)result.GetClassIndex("Tumor");
            var strategy = new SingleHistogramCalculationStrategy(settings, data);
            Assert.Equal(new[] { 0.2f, 0.2f, 0.4f, 0.2f }, strategy.Scores);

            settings.ScoreWithinSelectedClass = true;
            strategy.RecalculateData();
            Assert.Equal(new[] { 0.5f, 0f, 0f, 0.5f }, strategy.Scores);
        }

        // The object table heads its shape columns with the shape group name and its component
        // columns with the component's name, not with the position group heading.
        [Fact]
        public void ObjectTableHeadsShapeAndComponentColumnsByTheirOwnGroup()
        {
            var van = ScoredCells().SnapshotVan;
            var stain = new Stain("A", DateTime.Now, EImagingMode.im_Fluorescence, new SpectralSegment[0], new UnitConversionTable(), EPixelUnitType.pu_Raw, "", Color.Red);
            van.AddCart(new DataCart(new System.Collections.Generic.List<IComponentImage> { new ComponentImage(new float[30, 30], new SpectralLibraryElement(true, stain, false), EPixelUnitType.pu_Raw, new UnitConversionTable()) }));
            var table = new ObjectTableWidget(new ObjectCountingTableViewSettings());
            using (Show(table))
            {
                table.Van = van;
                Application.DoEvents();
                DataGridView grid = Descendants(table).OfType<DataGridView>().Single();
                Assert.Equal("Shape " + TableContentIDFactory.ShapeStatsType.sst_compactness.HeadingName(CoordinateSpace.Pixels),
                    grid.Columns[Column(grid, "Compactness")].HeaderText);
                Assert.StartsWith("A ", grid.Columns[Column(grid, "Mean0")].HeaderText);
            }
        }

        // The ten- and fifty-bin score tables bind a column to each bin: the first bin shows the
        // share of the cells below the first cut (one of five cells, 0.5 below 1: 20 %).
        [Theory]
        [InlineData(ScoreViewSettings.Histograms.TenBin)]
        [InlineData(ScoreViewSettings.Histograms.FiftyBin)]
        public void BinScoreTableShowsEachBinInItsColumn(ScoreViewSettings.Histograms type)
        {
            var table = new ScoreTableWidget(ScoreSettings(type, 1));
            using (Show(table))
            {
                table.Van = ScoredCells().SnapshotVan;
                Application.DoEvents();
                DataGridView grid = Descendants(table).OfType<DataGridView>().Single();
                Assert.StartsWith("20", (string)grid.Rows[0].Cells[Column(grid, "Bin0")].FormattedValue);
            }
        }

        // Double positivity sorts each cell by both cut-offs (n, pn, np, p) and regroups them as pn, p, n, np.
        [Fact]
        public void DoublePositivitySortsCellsByBothCutoffs()
        {
            var settings = ScoreSettings(ScoreViewSettings.Histograms.DoublePositivity, 2, 2);
            settings.ComponentName2 = "Ki67";
            settings.CompartmentType2 = CellCompartment.CompartmentType.Nucleus;
            settings.FullScale2 = 10;
            var strategy = new DoubleHistogramCalculationStrategy(settings, ScoredCells());
            Assert.Equal(new[] { 0.2f, 0.4f, 0.2f, 0.2f }, strategy.Scores);
            Assert.Equal(new[] { 0.4f, 0.2f, 0.2f, 0.2f }, strategy.GroupedScores(4));
            Assert.Throws<ArgumentOutOfRangeException>(() => strategy.GroupedScores(2));

            settings.FullScale2 = 0;
            Assert.Empty(new DoubleHistogramCalculationStrategy(settings, ScoredCells()).Scores);
        }

        [Fact]
        public void ScoreSettingsSavedWithTheSerializerLoadBackEqual()
        {
            var settings = ScoreSettings(ScoreViewSettings.Histograms.FourBin, 1, 2, 3);
            settings.CompartmentType = CellCompartment.CompartmentType.Membrane;
            settings.ComponentName2 = "Ki67";
            settings.CompartmentType2 = CellCompartment.CompartmentType.Cytoplasm;
            settings.FullScale2 = 7;
            settings.SetThresholdsOrBinSizesForType(ScoreViewSettings.Histograms.TenBin, new[] { 4f });
            settings.SetColors(new[] { Color.Red, Color.Blue });
            settings.ScoreType = ScoreViewSettings.Histograms.DoublePositivity;

            string path = Path.GetTempFileName();
            try
            {
                Serializer.SerializeToFile(path, settings, "score");
                var back = Serializer.DeserializeFromFile<ScoreViewSettings>(path, "score");
                Assert.False(back.ScoreWithinSelectedClass);
                Assert.Equal(CellCompartment.CompartmentType.Membrane, back.CompartmentType);
                Assert.Equal(CellCompartment.CompartmentType.Cytoplasm, back.CompartmentType2);
                Assert.Equal("Ki67", back.ComponentName2);
                Assert.Equal(7f, back.FullScale2);
                Assert.Equal(ScoreViewSettings.Histograms.DoublePositivity, back.ScoreType);
                Assert.Equal(new[] { 1f, 2, 3 }, back.GetThresholdsOrBinSizesForType(ScoreViewSettings.Histograms.FourBin));
                Assert.Equal(new[] { 4f }, back.GetThresholdsOrBinSizesForType(ScoreViewSettings.Histograms.TenBin));
                Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, back.Colors[ScoreViewSettings.Histograms.FourBin].Select(c => c.ToArgb()));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Blue, green and red layers peak at 100, 200 and 50: scaled per layer each peaks at 255; scaled
        // across layers all share 0..200, so blue and red keep their ratio to green.
        [Theory]
        [InlineData(false, 255, 255, 255)]
        [InlineData(true, 127, 255, 63)]
        public void RgbViewScalesEachLayerOrAllLayersTogether(bool acrossLayers, int blue, int green, int red)
        {
            var data = new byte[10, 10, 3];
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    if (j >= 5)
                    {
                        data[i, j, 0] = 100;
                        data[i, j, 1] = 200;
                        data[i, j, 2] = 50;
                    }
            var info = RgbCubeInfo(10);
            var settings = new RgbImageViewSettings { ScalingType = ScalingType.est_MinMax, ScaleAcrossLayers = acrossLayers };

            byte[,,] bgr = new Cube(data, info).RenderToBgrArray(settings);
            Assert.Equal(new[] { 0, 0, 0 }, new int[] { bgr[3, 2, 0], bgr[3, 2, 1], bgr[3, 2, 2] });
            Assert.InRange(bgr[3, 7, 0], blue - 2, blue + 2);
            Assert.InRange(bgr[3, 7, 1], green - 2, green + 2);
            Assert.InRange(bgr[3, 7, 2], red - 2, red + 2);

            // Only an RGB view can give BGR data.
            Assert.Throws<InvalidOperationException>(() => new Cube(data, info).RenderToBgrArray(new MonoImageViewSettings()));
        }

        // Raw scaling chosen before any raw limits are set draws nothing instead of failing; once the
        // limits are set the picture is drawn with them.
        [Fact]
        public void RgbViewInRawScalingDrawsOnceItHasRawLimits()
        {
            var data = new byte[10, 10, 3];
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    for (int k = 0; k < 3; k++)
                        data[i, j, k] = 200;
            var info = RgbCubeInfo(10);
            var settings = new RgbImageViewSettings { ScalingType = ScalingType.est_Raw };
            using (var image = new Bitmap(10, 10))
            {
                new Cube(data, info).RenderToImage(image, settings);
                Assert.Equal(0, image.GetPixel(5, 5).A);
                settings.RawScaleLimits = Enumerable.Repeat(new SerializableRange<decimal>(0, 200), 3).ToArray();
                new Cube(data, info).RenderToImage(image, settings);
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(5, 5).ToArgb());
            }
        }

        // When the composite's layers change, each new layer keeps the brightness, contrast and gamma of
        // the old layer with its name; a new name starts at the defaults. Out-of-range values are ignored.
        [Fact]
        public void CompositeLayersKeepTheirBcgByNameWhenTheLayerListChanges()
        {
            var settings = new CompositeImageViewSettings();
            settings.SetComponentInfo(new[] { new ComponentLayerInfo(Color.Red, 0, "A", true), new ComponentLayerInfo(Color.Green, 1, "B", true) });
            var bcg = (IBcgAdjustable)settings.PictureRenderer;
            bcg.SetBcg(new[] { 0.1f, 0.2f }, new[] { 0.3f, 0.4f }, new[] { 1.5f, 2f });
            bcg.SetBcg(new[] { 2f, 0.2f }, new[] { 0.3f, 0.4f }, new[] { 1.5f, 2f });

            settings.SetComponentInfo(new[] { new ComponentLayerInfo(Color.Blue, 2, "C", true), new ComponentLayerInfo(Color.Green, 1, "B", true), new ComponentLayerInfo(Color.Red, 0, "A", true) });
            Assert.Equal(new[] { 0f, 0.2f, 0.1f }, settings.Brightness);
            Assert.Equal(new[] { 0f, 0.4f, 0.3f }, settings.Contrast);
            Assert.Equal(new[] { 1f, 2f, 1.5f }, settings.Gamma);
        }

        // A click with the delete tool removes the last-added training region under the point; only when
        // none is there does it remove a process region; a click on nothing removes nothing.
        [Fact]
        public void DeleteToolRemovesTrainingRegionsBeforeProcessRegions()
        {
            var van = MonoVan(40, (i, j) => 100);
            var info = new Cyvirel.ClassifierData.ClassInfo("Tumor", Color.Red);
            var first = new TrainingRegion(new Mango.Data.Region(Mask(10), new Point(5, 5)), info);
            var second = new TrainingRegion(new Mango.Data.Region(Mask(10), new Point(8, 8)), info);
            van.TrainingRegions.AddRegion(first);
            van.TrainingRegions.AddRegion(second);
            van.ProcessRegions.AddRegion(new ProcessRegion(new Mango.Data.Region(Mask(20), new Point(0, 0))));
            var view = new ImageView();
            view.Settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.Draw();
                Application.DoEvents();
                var tool = new DeleteRegionController();
                view.Controller = tool;
                Action<int, int> click = (x, y) =>
                {
                    Point p = view.Space.WorldToDisplay(new Point(x, y));
                    var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                    tool.OnMouseDown(view.PictureBox, e);
                    tool.OnMouseUp(view.PictureBox, e);
                };

                click(10, 10);
                Assert.Same(first, van.TrainingRegions[0]);
                Assert.Equal(1, van.TrainingRegions.Count);
                Assert.Equal(1, van.ProcessRegions.Count);
                click(2, 2);
                Assert.Equal(0, van.ProcessRegions.Count);
                Assert.Equal(1, van.TrainingRegions.Count);
                click(35, 35);
                Assert.Equal(1, van.TrainingRegions.Count);
            }
        }

        // The wheel zooms about the pixel under the pointer (which stays put) and never past the whole
        // image; a drag pans the zoomed view, clamped to the image; the wheel is ignored during a drag.
        [Fact]
        public void PanToolZoomsAboutThePointerAndPansWithinTheImage()
        {
            var van = MonoVan(40, (i, j) => (byte)(i + j));
            var view = new ImageView();
            view.Settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.Draw();
                Application.DoEvents();
                var tool = new PanController();
                view.Controller = tool;
                Rectangle world = view.Space.WorldRectangle;
                Func<int, int, MouseEventArgs> at = (x, y) =>
                {
                    Point p = view.Space.WorldToDisplay(new Point(x, y));
                    return new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 120);
                };
                Action<int, int, int, int> drag = (x0, y0, x1, y1) =>
                {
                    tool.OnMouseDown(view.PictureBox, at(x0, y0));
                    var move = at(x1, y1);
                    tool.OnMouseMove(view.PictureBox, move);
                    tool.OnMouseUp(view.PictureBox, move);
                };

                Assert.Equal(world, view.Space.ViewRectangle);
                var wheel = at(20, 20);
                tool.OnMouseWheel(view.PictureBox, wheel);
                Rectangle zoomed = view.Space.ViewRectangle;
                Assert.Equal(33, zoomed.Width);
                Point under = view.Space.DisplayToWorld(wheel.Location);
                Assert.InRange(under.X, 19, 21);
                Assert.InRange(under.Y, 19, 21);

                drag(10, 10, 30, 30);
                Assert.Equal(new Rectangle(Point.Empty, zoomed.Size), view.Space.ViewRectangle);
                drag(25, 25, 2, 2);
                Assert.Equal(new Rectangle(new Point(world.Right - zoomed.Width, world.Bottom - zoomed.Height), zoomed.Size), view.Space.ViewRectangle);

                tool.OnMouseDown(view.PictureBox, at(20, 20));
                tool.OnMouseWheel(view.PictureBox, new MouseEventArgs(MouseButtons.None, 0, 100, 100, -120));
                Assert.Equal(zoomed.Size, view.Space.ViewRectangle.Size);
                tool.OnMouseUp(view.PictureBox, at(20, 20));

                for (int i = 0; i < 5; i++)
                    tool.OnMouseWheel(view.PictureBox, new MouseEventArgs(MouseButtons.None, 0, 100, 100, -120));
                Assert.Equal(world, view.Space.ViewRectangle);
            }
        }
    

        // A 16x16 ramp (one value per pixel, rising along each row) drawn with histogram equalisation.
        private static Bitmap DrawEqualised<T>(ImageViewTypeSettings settings, Func<int, T> value)
        {
            var data = new T[16, 16, 1];
            for (int i = 0; i < 16; i++)
                for (int j = 0; j < 16; j++)
                    data[i, j, 0] = value(16 * i + j);
            var info = new CubeInfo(new Size(16, 16), 1, ResampleSettings.Unity, "", "mono", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(T), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            settings.ScalingType = ScalingType.est_HistoEq;
            var image = new Bitmap(16, 16);
            new Cube(data, info).RenderToImage(image, settings);
            return image;
        }

        // Equalising across layers (the mono view's default) sums the layer histograms; 8-bit data
        // whose maximum is below 255 and any 16-bit data must draw, darkest black and brightest white.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EqualisedMonoViewAcrossLayersSpreadsTheRamp(bool sixteenBit)
        {
            var settings = new MonoImageViewSettings { ScaleAcrossLayers = true };
            using (Bitmap image = sixteenBit ? DrawEqualised(settings, k => (ushort)(1000 + 4 * k)) : DrawEqualised(settings, k => (byte)(10 + k / 2)))
            {
                Assert.InRange(image.GetPixel(0, 0).R, 0, 10);
                Assert.InRange(image.GetPixel(0, 8).R, 100, 155);
                Assert.InRange(image.GetPixel(14, 15).R, 245, 255);
            }
        }

        // Per layer, the brightest 16-bit pixels fall in the last bin and must show white, not black.
        [Fact]
        public void EqualisedSixteenBitViewShowsTheBrightestPixelsWhite()
        {
            var settings = new MonoImageViewSettings { ScaleAcrossLayers = false };
            using (Bitmap image = DrawEqualised(settings, k => (ushort)(1000 + 4 * k)))
            {
                Assert.InRange(image.GetPixel(14, 15).R, 245, 255);
                Assert.InRange(image.GetPixel(15, 15).R, 245, 255);
            }
        }

        // 16-bit data far above zero (here 5000..6020) is binned from its lowest value; the offset
        // values must keep their order rather than saturating a few hundred levels above the base.
        [Fact]
        public void EqualisedSixteenBitDataAboveZeroKeepsItsOrder()
        {
            var settings = new PseudocolorImageViewSettings { PseudocolorScheme = PseudocolorScheme.ps_Gray };
            using (Bitmap image = DrawEqualised(settings, k => (ushort)(5000 + 4 * k)))
            {
                Assert.InRange(image.GetPixel(0, 0).R, 0, 10);
                Assert.InRange(image.GetPixel(0, 8).R, 100, 155);
                Assert.InRange(image.GetPixel(14, 15).R, 245, 255);
            }
        }
    

        // 16-bit data spanning the whole 0..65535 range: the bins must still reach the top value.
        [Fact]
        public void EqualisedSixteenBitDataOverTheFullRangeKeepsItsOrder()
        {
            var settings = new PseudocolorImageViewSettings { PseudocolorScheme = PseudocolorScheme.ps_Gray };
            using (Bitmap image = DrawEqualised(settings, k => (ushort)(257 * k)))
            {
                Assert.InRange(image.GetPixel(0, 0).R, 0, 10);
                Assert.InRange(image.GetPixel(0, 8).R, 100, 155);
                Assert.InRange(image.GetPixel(15, 15).R, 245, 255);
            }
        }

        // One float component, 0 on the left, 50 in the middle and 100 on the right, over a blank cube.
        private static FieldVan CompositeVan()
        {
            var component = new float[10, 15];
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 15; j++)
                    component[i, j] = 50 * (j / 5);
            var stain = new Stain("A", DateTime.Now, EImagingMode.im_Fluorescence, new SpectralSegment[0], new UnitConversionTable(), EPixelUnitType.pu_Raw, "", Color.Red);
            var components = new System.Collections.Generic.List<IComponentImage> { new ComponentImage(component, new SpectralLibraryElement(true, stain, false), EPixelUnitType.pu_Raw, new UnitConversionTable()) };
            var info = new CubeInfo(new Size(15, 10), 1, ResampleSettings.Unity, "", "mono", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(byte), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            var van = new FieldVan();
            van.AddCart(new DataCart(new Cube(new byte[10, 15, 1], info), components));
            return van;
        }

        private static Bitmap DrawComposite(CompositeImageViewSettings settings, FieldVan van)
        {
            var image = new Bitmap(15, 10);
            using (Graphics g = Graphics.FromImage(image))
                settings.DrawTo(g, new Rectangle(0, 0, 15, 10), new Rectangle(0, 0, 15, 10), van);
            return image;
        }

        private static CompositeImageViewSettings CompositeOf(Color color, DisplayMode mode)
        {
            var settings = new CompositeImageViewSettings();
            settings.SetComponentInfo(new[] { new ComponentLayerInfo(color, 0, "A", true) });
            ((IDisplayModeSelectable)settings.PictureRenderer).DisplayMode = mode;
            return settings;
        }

        // A layer shows in its own colour at full signal (as the legend names it), over black when
        // radiant and over white when absorptive.
        [Theory]
        [InlineData(DisplayMode.edm_Radiant, "Red", "Black")]
        [InlineData(DisplayMode.edm_Radiant, "RoyalBlue", "Black")]
        [InlineData(DisplayMode.edm_Absorptive, "RoyalBlue", "White")]
        [InlineData(DisplayMode.edm_Absorptive, "Red", "White")]
        public void CompositeShowsTheLayerInItsColour(DisplayMode mode, string layer, string background)
        {
            using (Bitmap image = DrawComposite(CompositeOf(Color.FromName(layer), mode), CompositeVan()))
            {
                foreach (var (x, name) in new[] { (2, background), (12, layer) })
                {
                    Color expected = Color.FromName(name), actual = image.GetPixel(x, 5);
                    Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) <= 6, name + " " + actual);
                }
            }
        }

        // After a first draw, new brightness or new scale limits show in the next draw, as they do
        // in settings that had them from the start.
        [Fact]
        public void CompositeRedrawsWithNewBrightnessAndScaling()
        {
            FieldVan van = CompositeVan();
            var settings = CompositeOf(Color.White, DisplayMode.edm_Radiant);
            var fresh = CompositeOf(Color.White, DisplayMode.edm_Radiant);
            DrawComposite(settings, van).Dispose();
            foreach (var s in new[] { settings, fresh })
                ((IBcgAdjustable)s.PictureRenderer).SetBcg(new[] { 0.5f }, new[] { 0f }, new[] { 1f });
            using (Bitmap image = DrawComposite(settings, van), expected = DrawComposite(fresh, van))
                Assert.Equal(expected.GetPixel(7, 5), image.GetPixel(7, 5));

            foreach (var s in new[] { settings, fresh })
                s.CustomScaleLimits = new[] { new SerializableRange<decimal>(0, 400) };
            using (Bitmap image = DrawComposite(settings, van), expected = DrawComposite(fresh, CompositeVan()))
                Assert.Equal(expected.GetPixel(12, 5), image.GetPixel(12, 5));
        }
    

        // The thumbnail of a saved cube is drawn with fresh cube view settings whose brightness,
        // contrast and gamma are set before anything is drawn; every channel takes them.
        [Fact]
        public void FreshCubeViewTakesBrightnessContrastAndGammaForAllChannels()
        {
            var settings = new CubeImageViewSettings { ColorWeighting = new HumanEyeRgbRules() };
            settings.SetBrightnessContrastAllLayers(0f, 0f);
            settings.SetGammaAllLayers(1.8f);
            Assert.Equal(new[] { 0f, 0f, 0f }, settings.Brightness);
            Assert.Equal(new[] { 0f, 0f, 0f }, settings.Contrast);
            Assert.Equal(new[] { 1.8f, 1.8f, 1.8f }, settings.Gamma);
        }
    

        // The cube view mixes the channels into colours, each channel taking its own calibration
        // factor: a two-band cube (band 0 bright on the left, band 1 on the right) draws without
        // error, and taking every colour from band 0 leaves the right half black.
        [Fact]
        public void CubeViewDrawsATwoBandCubeWithTheWeightsItIsGiven()
        {
            var data = new ushort[10, 20, 2];
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 20; j++)
                    data[i, j, j < 10 ? 0 : 1] = 1000;
            var segments = new[] { 0, 1 }.Select(band => new SpectralSegmentBasis(
                new SpectralSegmentRules(new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0361, band), band, true),
                new[] { 0.25f })).ToArray();
            var info = new CubeInfo(new Size(20, 10), 2, ResampleSettings.Unity, "", "cube", false, false,
                EImageFormat.cft_Cube, EImagingMode.im_Fluorescence, typeof(ushort), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), segments, null, null, DateTime.Now, Guid.NewGuid(), null);
            var van = new FieldVan();
            van.AddCart(new DataCart(new Cube(data, info)));
            var settings = new CubeImageViewSettings { ScalingType = ScalingType.est_MinMax };
            Func<Bitmap> draw = () =>
            {
                var image = new Bitmap(20, 10);
                using (Graphics g = Graphics.FromImage(image))
                    settings.DrawTo(g, new Rectangle(0, 0, 20, 10), new Rectangle(0, 0, 20, 10), van);
                return image;
            };
            using (Bitmap image = draw())
                Assert.True(image.GetPixel(15, 5).ToArgb() != Color.Black.ToArgb());

            ((ICubeMappingSelectable)settings.PictureRenderer).RawColorWeights = new double[,] { { 1, 0 }, { 1, 0 }, { 1, 0 } };
            using (Bitmap image = draw())
            {
                Assert.True(image.GetPixel(5, 5).G > 200, image.GetPixel(5, 5).ToString());
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(15, 5).ToArgb());
            }
        }

        // Like the mono view, the pseudocolour view draws the chosen part of the image stretched over
        // the destination: the right half of a 20x20 image (dark left, bright right) fills a 40x40 picture.
        [Fact]
        public void PseudocolorViewDrawsTheSourceRectangleOverTheDestination()
        {
            var data = new byte[20, 20, 1];
            for (int i = 0; i < 20; i++)
                for (int j = 0; j < 20; j++)
                    data[i, j, 0] = (byte)(j < 10 ? 10 : 200);
            var info = new CubeInfo(new Size(20, 20), 1, ResampleSettings.Unity, "", "mono", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(byte), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            var van = new FieldVan();
            van.AddCart(new DataCart(new Cube(data, info)));
            var settings = new PseudocolorImageViewSettings { PseudocolorScheme = PseudocolorScheme.ps_Gray, ScalingType = ScalingType.est_MinMax };
            using (var image = new Bitmap(40, 40))
            {
                using (Graphics g = Graphics.FromImage(image))
                    settings.DrawTo(g, new Rectangle(0, 0, 40, 40), new Rectangle(10, 0, 10, 20), van);
                Assert.InRange(image.GetPixel(5, 5).R, 250, 255);
                Assert.InRange(image.GetPixel(35, 35).R, 250, 255);
            }
        }

        // The live view writes each frame into the same cube and calls UpdateImage: the new frame
        // must show, not the first one kept in the renderer's cache.
        [Fact]
        public void StreamViewShowsEachNewFrameWrittenIntoTheSameCube()
        {
            var data = new ushort[30, 40, 1];
            Action<bool> frame = brightLeft =>
            {
                for (int i = 0; i < 30; i++)
                    for (int j = 0; j < 40; j++)
                        data[i, j, 0] = (ushort)((j < 20) == brightLeft ? 900 : 100);
            };
            frame(false);
            var info = new CubeInfo(new Size(40, 30), 1, ResampleSettings.Unity, "", "live", false, false,
                EImageFormat.cft_Monochrome, EImagingMode.im_Fluorescence, typeof(ushort), EPixelUnitType.pu_Raw,
                new UnitConversionTable(), null, null, null, DateTime.Now, Guid.NewGuid(), null);
            var van = new FieldVan();
            van.AddCart(new DataCart(new Cube(data, info)));
            var settings = new ViewSettings { CurrentType = ViewSettings.ViewType.EView_Image };
            settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            var view = new StreamView();
            view.AttachSettings(settings);
            var mono = (MonoImageViewSettings)settings.ImageViewSettings.CurrentSettings;
            mono.ScalingType = ScalingType.est_Raw;
            mono.RawScaleLimits = new[] { new SerializableRange<decimal>(0, 1024) };
            using (Show(view))
            {
                view.DataEntry = new Norvevik.Data.FieldVanListEntry(van);
                view.UpdateImage(van);
                Assert.True(((Bitmap)view.PictureBox.Image).GetPixel(5, 5).R < 50);

                frame(true);
                view.UpdateImage(van);
                Application.DoEvents();
                Assert.True(((Bitmap)view.PictureBox.Image).GetPixel(5, 5).R > 200);
                Assert.True(((Bitmap)view.PictureBox.Image).GetPixel(35, 5).R < 50);
            }
        }

        // The colour key draws the strip of the scheme it is made for, the gray scheme (the first
        // one) included: black at the minimum end, white at the maximum end.
        [Theory]
        [InlineData(PseudocolorScheme.ps_Gray, "Black", "White")]
        [InlineData(PseudocolorScheme.ps_Jet, "Blue", "Red")]
        public void PseudocolorKeyDrawsTheStripOfItsScheme(PseudocolorScheme scheme, string low, string high)
        {
            using (var key = new PseudocolorDisplayKey(scheme, new Pair<string, string>("0", "100"), true))
            {
                var strip = (Bitmap)Descendants(key).OfType<PictureBox>().Single().Image;
                Assert.Equal(Color.FromName(low).ToArgb(), strip.GetPixel(0, 20).ToArgb());
                Assert.Equal(Color.FromName(high).ToArgb(), strip.GetPixel(255, 20).ToArgb());
            }
        }

        // Live spectra clears its readout, without an error, while the pointer is left of or above
        // the image, as it does right of or below it.
        [Fact]
        public void LiveSpectraReportsNothingLeftOfOrAboveTheImage()
        {
            var van = MonoVan(40, (i, j) => 100);
            var view = new ImageView();
            view.Settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_Mono;
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.Draw();
                Application.DoEvents();
                var tool = new LiveSpectraController();
                view.Controller = tool;
                int raised = 0;
                tool.LiveSpectraChangedEvent += element => { Assert.Null(element); raised++; };
                foreach (var world in new[] { new Point(-3, 5), new Point(5, -3) })
                {
                    Point p = view.Space.WorldToDisplay(world);
                    tool.OnMouseMove(view.PictureBox, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
                }
                Assert.Equal(2, raised);
            }
        }

        private class SignalProbe : ComponentSignalDisplayController
        {
            public string At(ImageView view, Point world) { return GetComponentValues(view, world); }
        }

        // The colour probe reports the colour of the image pixel under the pointer, also when the
        // view is zoomed (here onto the 20x20 square at 20,20 of an image red left of x=30, blue right).
        [Fact]
        public void ColourProbeReadsThePixelUnderThePointerWhenZoomed()
        {
            var data = new byte[40, 40, 3];
            for (int i = 0; i < 40; i++)
                for (int j = 0; j < 40; j++)
                    data[i, j, j < 30 ? 2 : 0] = 200;
            var info = RgbCubeInfo(40);
            var van = new SnapshotVan(new DataCart(new Cube(data, info)));
            var view = new ImageView();
            view.Settings.ImageViewSettings.CurrentType = ImageViewType.EImageView_RGB;
            view.Settings.ImageViewSettings.CurrentSettings.ScalingType = ScalingType.est_MinMax;
            using (Show(view))
            {
                view.DataEntry = new SnapshotVanListEntry(van);
                view.Space.ViewRectangle = new Rectangle(20, 20, 20, 20);
                view.Draw();
                Application.DoEvents();
                Assert.StartsWith("C: [255,0,0]", new SignalProbe().At(view, new Point(25, 22)));
                Assert.StartsWith("C: [0,0,255]", new SignalProbe().At(view, new Point(35, 38)));
            }
        }

        // Compactness is 4π·area over the squared count of edge pixels; a region's mask reaches its
        // own border, and those outer pixels are its edge: 12 for a 4x4 square, 20 for a 6x6 one.
        [Theory]
        [InlineData(4, 12)]
        [InlineData(6, 20)]
        public void CompactnessCountsTheOuterPixelsOfTheMaskAsEdge(int size, int edge)
        {
            Assert.Equal(4 * Math.PI * size * size / (edge * edge), ShapeInfo.Compactness(Mask(size)), 6);
        }
    }
}
