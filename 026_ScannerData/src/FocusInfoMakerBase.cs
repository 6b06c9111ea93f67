using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using cs = Scanner.Data.ConfigHelperBase;

using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;

using static Scanner.Data.AutoFocusBase;

namespace Scanner.Data
{
    using Diag = FenteRia.Log;

    public abstract class FocusInfoMakerBase : InstrumentTaskWithProgress
    {
        protected AutoFocuser m_autoFocuser;
        protected string m_folder;
        protected readonly MonoImageWithExtent<byte> m_mask;
        protected readonly double m_maxGridLengthMicrons;
        protected readonly double m_maxPredictorErrorMicrons;
        protected readonly bool m_useCurvature;
        protected readonly EImagingMode m_mode;
        protected readonly int m_checkOutlierIndex;
        protected readonly double m_outlierDistanceMicrons;

        protected abstract MonoImageWithExtent<Int16> GetFocusMap();

        protected FocusInfoMakerBase
           (
              MonoImageWithExtent<byte> mask,
              double maxGridLengthMicrons,
              double maxPredictorErrorMicrons,
              bool useCurvature,
              int maxMeasurements,
              ITabulateSharpnesses sharpnessTaker,
              FocusInfo focusInfo,
              EImagingMode mode,
              int checkOutlierIndex,
              double outlierDistanceMicrons,
              int binToSize,
              bool promoteIslands,
              string name, string description
           )
           : base(InstrumentTaskType.DEFAULT_INSTRUMENTTASK, name, description)
        {
            m_autoFocuser = new AutoFocuser(sharpnessTaker, focusInfo);
            m_mask = mask;
            m_maxGridLengthMicrons = maxGridLengthMicrons;
            m_maxPredictorErrorMicrons = maxPredictorErrorMicrons;
            m_maxMeasurementCount = maxMeasurements;
            m_useCurvature = useCurvature;
            m_mode = mode;
            m_checkOutlierIndex = checkOutlierIndex;
            m_outlierDistanceMicrons = outlierDistanceMicrons;
            m_regionHelper = new FocusMakerRegionHelper(mask, maxGridLengthMicrons, binToSize, promoteIslands);
        }

        protected FocusMakerRegionHelper m_regionHelper;
        public MonoImageWithExtent<Int16> FocusMap { get; private set; }

        internal FocusMakerRegionHelper RegionHelper() { return m_regionHelper; }

        protected int m_maxMeasurementCount;

        /// <summary>
        /// The focus map is recomputed on every run, and the previous map is replaced.
        /// </summary>
        protected override void ProcessImpl()
        {
            FocusMap = GetFocusMap();
        }

        /// <summary>
        /// return the average speed of the focus position, in the specified number of readings
        /// taken near the specified position
        /// </summary>
        /// <param name="readings">the readings are in time order, each the result of the autofocus
        /// for a point in the focus grid. Not all points in the grid have data; we might
        /// move a bit between data points, etc.</param>
        /// <param name="count">the number of readings to use for computing the speed</param>
        internal double VelocityEstimate(IEnumerable<FocusReading> readings, int count)
        {
            // Needs at least one reading: Last() and First() throw on an empty sequence. The span
            // is measured from the first to the last reading, and readings are in time order, so
            // it covers the whole list rather than only the first 'count'.
            var lastReading = readings.Last();
            double timeSpan = (lastReading.TimeStamp - readings.First().TimeStamp).TotalSeconds;

            // if we don't have at least 30 seconds worth of readings, skip this. It's likely that waiting
            // for a potentially noisy estimate isn't the best; better to just move to the next point
            if (timeSpan >= 30)
            {
                Diag.TraceDebug("Applying z axis speed estimation");
                var estimates = new List<double>();
                // Only the first 'count' readings, the oldest ones, are refocused. Each refocus
                // moves the stage and takes time.
                foreach (var reading in readings.Take(count))
                {
                    m_autoFocuser.SetupForProcessing(reading, m_mode);

                    m_autoFocuser.Process(m_cancelToken, ProgressUnits.DEFAULT_PROGRESS);

                    var afReading = m_autoFocuser.Reading;

                    if (afReading.SharpnessIsValid)
                    {
                        double zSpan = afReading.Z - reading.Z;
                        double timeDiff = (afReading.TimeStamp - reading.TimeStamp).TotalSeconds;

                        // Speed is the Z change between the original reading and its refocus,
                        // divided by the seconds between them. For example, a 3 micron rise over
                        // 60 s gives 0.05 microns per second. A zero time difference would give an
                        // infinite or NaN entry.
                        estimates.Add(zSpan / timeDiff);
                        Diag.TraceDebug("AF includes estimates based on reading pair with A and B {0}, {1}", zSpan, timeDiff);
                    }
                    else
                    {
                        Diag.TraceDebug("refocus left sharpness invalid at {0}, {1}", reading.X, reading.Y);
                        // One failed refocus discards every estimate gathered so far and reports
                        // zero speed, so drift correction is skipped entirely rather than using a
                        // partial set.
                        return 0;
                    }
                }
                // Takes the middle value of the sorted list, which is the upper middle when the
                // count is even. For example, sorted { -0.01, 0.02, 0.04, 0.30 } gives 0.04, so
                // one wild pair cannot drag the result the way a mean would.
                estimates.Sort();
                double velocityEstimate = estimates.Count > 0 ? estimates[estimates.Count / 2] : 0;
                Diag.TraceDebug("Z axis speed estimation produced velocity (sticky..) estimate of {0}", velocityEstimate);

                return velocityEstimate;
            }

            return 0;
        }

        /// <summary>
        /// reaturn a list of readings, modified by updating the initial z value by
        /// including the actual time elapsed and the given velocity estimate
        /// </summary>
        /// <param name="readings">readings made at the entries in a focus grid requestd by the afmaker</param>
        /// <param name="velocity">an estimate of the speed, in microns per second, at which the stage
        /// was moving while it was waiting to execute the autofocus process for each location. This represents
        /// (roughly) the passage of time, which causes the focus to change as the stage moves</param>
        /// <param name="time">the time stamp of the first reading in the list, representing the time
        /// we want to assume each readings scanner Z value as measured at this time</param>
        internal IEnumerable<FocusReading> ZValueEstimatesFor(FocusReading[] readings, double velocity, DateTime time)
        {
            // Builds a new list and leaves the input array unchanged.
            var r = new List<FocusReading>();
            foreach (var reading in readings)
            {
                // how much has the stage moved downward, in microns, since the measurement happened,
                // given a constant speed of 'velocity'
                double Z = reading.Z + velocity * (time - reading.TimeStamp).TotalSeconds;
                // The original time stamp is kept, so only Z reflects the correction.
                // WriteFocusTable still orders by measurement time.
                r.Add(new FocusReading(reading, Z, reading.Sharpness, reading.TimeStamp));
            }
            return r;
        }

        /// <summary>
        /// Only 10x, 20x and 40x are accepted; any other magnification throws. The scanner argument
        /// is not used.
        /// </summary>
        static protected double GridSpacingMicrons(ISlideScanner s, Protocol p)
        {
            switch (p.ScanResolution.Magnification)
            {
                case 10: return cs.FocusGridSpacing10x;
                case 20: return cs.FocusGridSpacing20x;
                case 40: return cs.FocusGridSpacing40x;
                default:
                    throw new ArgumentException($"ScanResolution.Magnification {p.ScanResolution.Magnification} is not supported");
            }
        }
        /// <summary>
        /// These cases must stay in step with GridSpacingMicrons, so that every magnification with
        /// a spacing also has a tolerance.
        /// </summary>
        static protected double MaxErrorMicrons(ISlideScanner s, Protocol p)
        {
            switch (p.ScanResolution.Magnification)
            {
                case 10: return cs.FocusGridZTolerance10x;
                case 20: return cs.FocusGridZTolerance20x;
                case 40: return cs.FocusGridZTolerance40x;
                default:
                    throw new ArgumentException($"ScanResolution.Magnification {p.ScanResolution.Magnification} is not supported");
            }
        }

        /// <summary>
        /// Both settings come from global configuration; the protocol argument does not affect the
        /// result.
        /// </summary>
        static protected bool HeightMapUsesCurvature(Protocol p) { return cs.FocusGridUseCurvature; }
        static protected int MaxReadingCount(Protocol p) { return cs.FocusGridMaxAttemptedReadings; }

        protected void WriteFocusTable(string toFolder, IEnumerable<KeyValuePair<PointD_3D, FocusReading>> focusPoints)
        {
            // Writes a fixed file name and overwrites any earlier table in the folder.
            using (StreamWriter writer = new StreamWriter(Path.Combine(toFolder, "fi.txt")))
            {
                writer.WriteLine("x,y,z,sharpness");

                // Rows are in the order the readings were taken, not grid order. Values use the
                // invariant culture's decimal point, so they never clash with the
                // comma-delimited columns.
                foreach (var t in from ent in focusPoints orderby ent.Value.TimeStamp select ent)
                {
                    writer.WriteLine(string.Format("{0},{1},{2},{3}",
                       t.Key.X.ToString("0.000", CultureInfo.InvariantCulture),
                       t.Key.Y.ToString("0.000", CultureInfo.InvariantCulture),
                       t.Value.Z.ToString("0.000", CultureInfo.InvariantCulture),
                       t.Value.Sharpness.NormalizedVariance.ToString("0.000", CultureInfo.InvariantCulture)));

                }

                writer.Flush();
            }
        }
    }
}
