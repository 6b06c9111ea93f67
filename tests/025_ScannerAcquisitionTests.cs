using System.Collections.Generic;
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
    }
}
