using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Dralaren.Acquisition;
using InstrumentWidgets;
using Mango.Data;
using Xunit;

namespace Tests
{
    public class InstrumentWidgetsTests
    {
        // A fluorescence reference image's info: 100 ms, size x size pixels of bytes.
        static FilteredImageInfo<ExcitedFilterPair> ReferenceInfo(ExcitedFilterPair filter, Objective objective, CameraSettings camera, int size)
        {
            return new FilteredImageInfo<ExcitedFilterPair>(filter, 100f, new Size(size, size), 1, FenteRia.ResampleSettings.Unity, null, "ref",
                false, EImagingMode.im_Fluorescence, typeof(byte), camera, EPixelUnitType.pu_Raw, null,
                new InstrumentConfiguration(objective, null), DateTime.Now, Guid.NewGuid(), null);
        }

        [Fact]
        public void FluorescenceReferenceForTheSelectionIsShown()
        {
            var objective = new Objective("20x", 20f);
            var filter = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            // Gain 2, binning 1, an 8 x 8 camera region.
            var camera = new CameraSettings(2, 0, 8, ReadoutSpeed.Unknown, 1, new Rectangle(0, 0, 8, 8));
            var info = ReferenceInfo(filter, objective, camera, 8);
            var store = new FluorescenceReferenceStore(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), null)
                { DisableSaveForTesting = true };
            var image = new byte[8, 8];
            for (int i = 0; i < 64; i++)
                image[i / 8, i % 8] = (byte)(100 + i);
            // 51 counts in 100 ms at gain 2: a normalized response of 1.
            store.AddSimpleReference(image, info, 51f);

            using (var control = new FLReferencesProbe())
            {
                control.InitializeViewControl(store, camera, new[] { new FLObjectiveTunableFilterPair(objective, false) }, new[] { filter });

                Assert.Equal("Yes", control.Available);
                Assert.Equal("1.00", control.Responsivity);
                Assert.Equal(Color.FromArgb(163, 163, 163), control.Picture.GetPixel(7, 7));
                Assert.Equal(Color.FromArgb(110, 110, 110), control.Picture.GetPixel(2, 1));
            }
        }

        class FLReferencesProbe : ViewFLReferencesControl
        {
            public string Available => m_refAvailValue.Text;
            public string Responsivity => m_responsivityValue.Text;
            public Bitmap Picture => (Bitmap)m_pictureBox.Image;
            public void SelectFilter(int filterIndex) => m_filterComboBox.SelectedIndex = filterIndex;
            public void Export(string file) => SaveReferenceImage(file);
            public string LastMeasured => m_lastMeasuredValue.Text;
            public string[] FilterTexts => m_filterComboBox.Items.Cast<object>().Select(m_filterComboBox.GetItemText).ToArray();
        }

        [Fact]
        public void AFilterWithoutReferenceClearsTheViewAndRefusesExport()
        {
            var objective = new Objective("20x", 20f);
            var withRef = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            var withoutRef = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0360, 0);
            var camera = new CameraSettings(2, 0, 8, ReadoutSpeed.Unknown, 1, new Rectangle(0, 0, 8, 8));
            var info = ReferenceInfo(withRef, objective, camera, 8);
            var store = new FluorescenceReferenceStore(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), null)
                { DisableSaveForTesting = true };
            var image = new byte[8, 8];
            for (int i = 0; i < 64; i++)
                image[i / 8, i % 8] = 200;
            store.AddSimpleReference(image, info, 51f);

            using (var control = new FLReferencesProbe())
            {
                control.InitializeViewControl(store, camera, new[] { new FLObjectiveTunableFilterPair(objective, false) }, new[] { withRef, withoutRef });
                var export = control.Controls.Find("m_exportRefButton", true)[0];
                Assert.True(export.Enabled);

                control.SelectFilter(1);
                Assert.Equal("No", control.Available);
                Assert.Equal("", control.Responsivity);
                Assert.False(export.Enabled);
                Assert.Equal(Color.FromArgb(0, 0, 0), control.Picture.GetPixel(7, 7));
                Assert.Throws<InvalidOperationException>(() => control.Export(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
            }
        }

        [Fact]
        public void TheMeasuredTimeShowsTwoDigitMinutes()
        {
            var objective = new Objective("20x", 20f);
            var filter = new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0);
            var camera = new CameraSettings(2, 0, 8, ReadoutSpeed.Unknown, 1, new Rectangle(0, 0, 4, 4));
            var info = ReferenceInfo(filter, objective, camera, 4);
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var saved = new FluorescenceReferenceStore(file, null);
            saved.AddSimpleReference(new byte[4, 4], info, 51f);
            saved.Save();
            // The reference was measured at 9:05.
            File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file),
                "<Acquired_x0020_Time>[^<]*<", "<Acquired_x0020_Time>2024-03-05T09:05:00<"));
            var store = new FluorescenceReferenceStore(file, null);
            store.Load();

            using (var control = new FLReferencesProbe())
            {
                control.InitializeViewControl(store, camera, new[] { new FLObjectiveTunableFilterPair(objective, false) }, new[] { filter });
                Assert.EndsWith(" 9:05", control.LastMeasured);
            }
        }

        [Fact]
        public void EachFilterIsListedByItsName()
        {
            var objective = new Objective("20x", 20f);
            var filters = new[] { new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0359, 0), new ExcitedFilterPair(FilterFileMakerHelper.SemrockCALI0360, 0) };
            var camera = new CameraSettings(2, 0, 8, ReadoutSpeed.Unknown, 1, new Rectangle(0, 0, 8, 8));
            var store = new FluorescenceReferenceStore(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), null);

            using (var control = new FLReferencesProbe())
            {
                control.InitializeViewControl(store, camera, new[] { new FLObjectiveTunableFilterPair(objective, false) }, filters);
                Assert.Equal(filters.Select(f => f.IDString), control.FilterTexts);
            }
        }
    }
}
