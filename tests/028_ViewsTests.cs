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

            var settings = new ViewSettings();
            settings.TableViewSettings.CurrentType = StatisticsTableType.stt_segmentation;
            settings.TableViewSettings.InitializeCoordinateSpaces(new[] { CoordinateSpace.Pixels }, 0);
            settings.CurrentType = ViewSettings.ViewType.EView_Table;
            var view = new TableView(settings);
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
    }
}
