/*
 * Runs as a robotic instrument task that moves to the centre of one slide region and takes HSO
 * readings at seven sites along a line. From those readings it derives a coverslip height and
 * decides whether the slide is loaded safely. Progress from the shared HsoHelper is rescaled into
 * this task's allotted progress while the measurement runs. Results are read through the
 * properties after ProcessImpl. Until then CoverslipHeight is null, SlideLoadedSafely is false and
 * HsoReadings is null.
 */
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Lego.Data;

namespace Lego.Acquisition
{
    public class HsoStripTaker : InstrumentTaskWithProgress
    {
        public HsoStripTaker(ILegoSlideScanner scanner, int slideRegionIndex)
            : base(InstrumentTaskType.Robotic, StringTable.aw(-24844036), StringTable.aw(-24844160))
        {
            m_scanner = scanner;
            SetOperationName(StringTable.aw(-24844123));
            m_slideRegionIndex = slideRegionIndex;
            m_hsoHelper = new Lego.Data.HsoHelper(scanner);
        }

        public double? CoverslipHeight => m_coverslipHeight;

        public bool SlideLoadedSafely => m_slideLoadedSafely;

        public string OperationName => m_operationName;

        private void SetOperationName(string value)
        {
            m_operationName = value;
        }

        public IEnumerable<HsoReading> HsoReadings => m_hsoReadings;

        protected override void ProcessImpl()
        {
            FireStatusDetailsEvent(StringTable.aw(-24843954));
            m_scanner.MoveToRegionCenter(m_slideRegionIndex);

            // Seven sites share X 13500 and step Y by 8000, from 19000 up to 67000.
            List<PointD> sitList = Enumerable.Range(0, 7).Select(o => new PointD(13500, 19000 + o * 8000)).ToList();
            CancelIfRequested();
            // The handler is attached only around MeasureAtSites, so helper progress is forwarded
            // just for this measurement.
            m_hsoHelper.ProgressEvent += Handle_ProgressEvent;
            m_hsoReadings = m_hsoHelper.MeasureAtSites(sitList, m_cancelToken);
            m_hsoHelper.ProgressEvent -= Handle_ProgressEvent;
            CancelIfRequested();
            // Invalid readings are dropped and the rest sorted by ascending Z, so sorted[0] is the
            // lowest surface.
            var sorted = m_hsoReadings.Where(o => o.Valid).OrderBy(o => o.Z).ToList();
            // These are reset on every run, so a rerun with no valid readings reports null and
            // false rather than earlier values.
            m_coverslipHeight = null;
            m_slideLoadedSafely = false;
            if (CollectionUtilities.HasItems(sorted))
            {
                double minZ = sorted[0].Z;
                // Averages only readings within 50 of the lowest. For example, Z values of 100,
                // 120 and 180 give minZ 100, keep 100 and 120, and average to 110.
                m_coverslipHeight = sorted.Where(o => o.Z - minZ < 50).Average(o => o.Z);
                // Readings are checked lowest-Z first, and the loop stops at the first site where
                // a second surface is found. If none is found, SlideLoadedSafely stays false.
                foreach (HsoReading reading in sorted)
                {
                    if (m_hsoHelper.SecondSurfacePresent(
                        new PointD(reading.X, reading.Y), m_coverslipHeight.Value, m_cancelToken))
                    {
                        m_slideLoadedSafely = true;
                        return;
                    }
                }
            }
        }

        private void Handle_ProgressEvent(object o, ProgressEventArgs e)
        {
            // Maps the helper's state fraction into this task's share. For example,
            // AllottedProgress 100 with state 3 of 4 gives 100*3/4 = 75.
            ProgressEventArgs args = new ProgressEventArgs(
                AllottedProgress * e.StateIndex / e.TotalStates, AllottedProgress, e.TaskComplete);
            FireProgressEvent(this, args);
        }

        private readonly int m_slideRegionIndex;
        private readonly Lego.Data.HsoHelper m_hsoHelper;
        private List<HsoReading> m_hsoReadings;
        private double? m_coverslipHeight;
        private bool m_slideLoadedSafely;
        private readonly ILegoSlideScanner m_scanner;
        private string m_operationName;
    }
}
