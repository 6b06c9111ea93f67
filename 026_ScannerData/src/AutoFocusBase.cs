/*
 * Finds the Z position of best focus from a stack of sharpness readings taken at evenly spaced
 * heights. A derived task fetches the readings through ITabulateSharpnesses. GetFocusReading then
 * narrows the stack to a valid index window, picks the sharpest sample, and checks that it does
 * not sit on either end. It then tests that sharpness falls away on both sides, moves the peak
 * when a stronger peak shows up further up the stack, and refines it to a fractional index with a
 * three-point fit. Any failed check throws SharpnessSearchException, which GetFocusReading turns
 * into FocusReading.BadReading. m_sharpnessThreshold is shared state that the derived class sets
 * before the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FenteRia;
using Acapella;
using Mango.Data;

namespace Scanner.Data
{
    public abstract partial class AutoFocusBase : InstrumentTaskWithProgress
    {
        /// <summary>
        /// Supplies the image stack: imageCount readings starting at zStart and spaced zStep apart.
        /// ObjectiveName selects the step size in GetFocusStepSize.
        /// </summary>
        public interface ITabulateSharpnesses
        {
            IEnumerable<SharpnessReading> GetSharpnessReadings(PointD xySite,
                                                     double zStart,
                                                     double zStep,
                                                     int imageCount);
            string ObjectiveName { get; }
        }

        protected ITabulateSharpnesses m_sharpnessTaker;
        /// <summary>
        /// Minimum sharpness drop for VerifyPositiveSlope; a value of zero or less turns the slope
        /// checks off. It is set by the derived class before each focus run.
        /// </summary>
        protected double m_sharpnessThreshold;

        protected AutoFocusBase(ITabulateSharpnesses sharpnessTaker,
                                       string name,
                                        string description)
            : base(InstrumentTaskType.Onetime, name, description)
        {
            m_sharpnessTaker = sharpnessTaker;
        }

        public partial struct FocusReading : IHaveXYZ<double>, IEquatable<FocusReading>
        {
            private PointD_3D m_point;
            private SharpnessReading m_sharpness;
            private DateTime m_timeStamp;

            /// <summary>
            /// Stamps the reading with local time; GetFocusReading passes UTC explicitly instead.
            /// </summary>
            public FocusReading(IHaveXY<double> p, double z, SharpnessReading sharpness) : this(p, z, sharpness, DateTime.Now) { }

            public FocusReading(IHaveXY<double> p, double z, SharpnessReading sharpness, DateTime timeStamp)
            {
                m_point = new PointD_3D(p.X, p.Y, z);
                m_sharpness = sharpness;
                m_timeStamp = timeStamp;
            }

            public DateTime TimeStamp
            {
                get { return m_timeStamp; }
            }

            public double X
            {
                get { return Point.X; }
            }

            public double Y
            {
                get { return Point.Y; }
            }

            public double Z
            {
                get { return Point.Z; }
            }

            /// <summary>
            /// BadReading sets NormalizedVariance to -1, so it always reports false here.
            /// </summary>
            public bool SharpnessIsValid
            {
                get { return Sharpness.NormalizedVariance > 0.0; }
            }

            public PointD_3D Point
            {
                get { return m_point; }
            }

            public SharpnessReading Sharpness
            {
                get { return m_sharpness; }
            }

            public static FocusReading BadReading(IHaveXY<double> site)
            {
                var reading = new SharpnessReading() { NormalizedVariance = -1.0 };
                return new FocusReading(site, 0.0, reading);
            }

            public override string ToString()
            {
                var s = string.Format("@({0},{1},{2}) sv = {3}",
                                                X,
                                                Y,
                                                Z,
                                                Sharpness.NormalizedVariance);
                return s;
            }

            /// <summary>
            /// Nests X, Y, Z (two decimals) and Sharpness (four decimals) all inside a Position
            /// element under FocusReading.
            /// </summary>
            public string ToXML()
            {
                var sb = new StringBuilder();
                using (var w = AcapellaContainer.MakeAcapellaXmlWriter(sb))
                {
                    w.WriteStartElement("FocusReading");
                    w.WriteStartElement("Position");
                    w.WriteElementString("X", Point.X.ToString("F2"));
                    w.WriteElementString("Y", Point.Y.ToString("F2"));
                    w.WriteElementString("Z", Point.Z.ToString("F2"));
                    w.WriteElementString("Sharpness", Sharpness.NormalizedVariance.ToString("F4"));
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                return sb.ToString();
            }

            public static bool operator ==(FocusReading a, FocusReading b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(FocusReading a, FocusReading b)
            {
                return !a.Equals(b);
            }

            public override bool Equals(object o)
            {
                if (o is FocusReading)
                    return Equals((FocusReading)o);
                else
                    return false;
            }

            /// <summary>
            /// Equality compares position and sharpness only; the timestamp is ignored, so two
            /// readings taken at different times can be equal.
            /// </summary>
            public bool Equals(FocusReading reading)
            {
                if (Point == reading.Point && Sharpness == reading.Sharpness)
                    return true;
                else
                    return false;
            }

            public override int GetHashCode()
            {
                // Uses the same two fields as Equals, so equal readings hash alike.
                return Point.GetHashCode() ^ Sharpness.GetHashCode();
            }
        }

        public struct SharpnessReading : IEquatable<SharpnessReading>
        {
            public double NormalizedVariance;
            public double Signal99p8thPercentile;
            public static bool operator ==(SharpnessReading a, SharpnessReading b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(SharpnessReading a, SharpnessReading b)
            {
                return !a.Equals(b);
            }

            public override int GetHashCode()
            {
                return NormalizedVariance.GetHashCode() ^ Signal99p8thPercentile.GetHashCode();
            }

            public override bool Equals(object o)
            {
                if (o is SharpnessReading)
                    return Equals((SharpnessReading)o);
                else
                    return false;
            }

            /// <summary>
            /// Exact floating-point comparison of both fields, with no tolerance.
            /// </summary>
            public bool Equals(SharpnessReading reading)
            {
                if (reading.NormalizedVariance == NormalizedVariance && reading.Signal99p8thPercentile == Signal99p8thPercentile)
                    return true;
                else
                    return false;
            }
        }

        protected double GetFocusStepSize()
        {
            switch (m_sharpnessTaker.ObjectiveName)
            {
                case "20x":
                   return ConfigHelperBase.FocusStep20x;
                case "40x":
                   return ConfigHelperBase.FocusStep20x;
                case "10x":
                   return ConfigHelperBase.FocusStep10x;
                case "4x":
                   return ConfigHelperBase.FocusStep4x;
            }
            throw new FocusMeasurementException("Unsupported objective for auto-focus.");
        }

        /// <summary>
        /// Gives the number of images needed to span the search range, including both ends. For
        /// example, a range of 100..121 with step 2 gives ceil(10.5) + 1 = 12 images.
        /// </summary>
        internal int GetPositiveOffsetCount(Range<double> searchRange, double step)
        {
            var offsetRange = searchRange.Max - searchRange.Min;
            return (int)Math.Ceiling(offsetRange / step) + 1;
        }

        /// <summary>
        /// Turns a fractional peak index into a Z value using the same start and step the readings
        /// were assumed to use. For example, Min 100, index 7.33 and step 2 give Z = 114.67. Any
        /// search failure is logged and returned as a bad reading rather than thrown.
        /// </summary>
        protected FocusReading GetFocusReading(List<SharpnessReading> sharpnessReadings,
                                                      EImagingMode mode,
                                                      PointD p,
                                                      Range<double> searchRange,
                                                      double step)
        {
            FocusReading reading;
            try
            {
                Range<int> validRange = ValidSearchRange(sharpnessReadings, mode);
                List<double> variances = sharpnessReadings.Select(a => a.NormalizedVariance).ToList();
                double maxIndex = GetSharpestIndex(variances, validRange, step, mode);

                var sharp = TrimmedRead(sharpnessReadings, maxIndex);
                double bestZ = searchRange.Min + maxIndex * step;
                reading = new FocusReading(p, bestZ, sharp, DateTime.UtcNow);
                return reading;
            }
            catch (SharpnessSearchException ssx)
            {
                Log.TraceInformation("Sharpness search: {0}", ssx.Message);
                reading = FocusReading.BadReading(p);
                return reading;
            }
        }

        protected Range<int> ValidSearchRange(List<SharpnessReading> readings, EImagingMode mode)
        {
            // In fluorescence mode the window is trimmed to where the 99.8th-percentile signal
            // changes; other modes search the whole stack. An empty or single-reading list in
            // other modes throws here, because end <= begin.
            int beginIndex = (mode == EImagingMode.im_Fluorescence) ? FirstValidIndex(readings) : 0;
            int endIndex = (mode == EImagingMode.im_Fluorescence) ? LastValidIndex(readings) : readings.Count - 1;

            if (endIndex <= beginIndex)
                throw new SharpnessSearchException("Invalid search range for best focus.");

            return new Range<int>(beginIndex, endIndex);
        }

        protected void LogSharpnessReadings(List<SharpnessReading> readings, double searchRangeStart, double stepSize)
        {
            Log.TraceDebug("Z ... SV ... SN:");
            for (int j = 0; j < readings.Count(); j++)
            {
                Log.TraceDebug("{0}, {1}, {2}",
                                        searchRangeStart + j * stepSize,
                                        readings[j].NormalizedVariance,
                                        readings[j].Signal99p8thPercentile);
            }
        }

        /// <summary>
        /// Returns the first j whose successor has a higher percentile signal. For example,
        /// [5,5,6,8,7,7] gives 1.
        /// </summary>
        int FirstValidIndex(List<SharpnessReading> l)
        {
            int count = l.Count();
            if (count < 3)
                throw new SharpnessSearchException("Range contains fewer than three points.");

            for (int j = 0; j < count - 1; j++)
            {
                if (l[j + 1].Signal99p8thPercentile > l[j].Signal99p8thPercentile) return j;
            }
            throw new SharpnessSearchException("No valid end point in search range.");
        }

        /// <summary>
        /// Returns the last j whose percentile signal is below its predecessor's. For [5,5,6,8,7,7]
        /// that is 4, so the window becomes 1..4.
        /// </summary>
        int LastValidIndex(List<SharpnessReading> l)
        {
            if (l.Count() < 3)
                throw new SharpnessSearchException("Range contains fewer than three points.");

            for (int j = l.Count() - 1; j > 0; j--)
            {
                if (l[j].Signal99p8thPercentile < l[j - 1].Signal99p8thPercentile) return j;
            }
            throw new SharpnessSearchException("No valid end point in search range.");
        }

        protected double GetSharpestIndex(List<double> variances,
                                                 Range<int> validIndexRange,
                                                 double zStep,
                                                 EImagingMode mode)
        {
            // Finds the peak inside the valid window and converts it back to an index in the full
            // list. The edge check guarantees that neighbours exist at maxIndex ± 1 for the
            // three-point fit.
            int count = validIndexRange.Max + 1 - validIndexRange.Min;
            var subrange = variances.Skip(validIndexRange.Min).Take(count);
            int maxIndex = subrange.ToArray<double>().MaxIndex() + validIndexRange.Min;
            VerifyIndex(maxIndex, variances.Count);
            // Receives the peak index relative to the subrange, because the slope checks index
            // into the subrange array.
            AdjustPositiveThreshold(subrange.ToArray(), maxIndex - validIndexRange.Min, mode);
            maxIndex = ExcludeDustPeaks(maxIndex, variances, validIndexRange, zStep);
            // Checked again because the dust check may have moved the peak.
            VerifyIndex(maxIndex, variances.Count());
            var threeVariance = variances.Skip(maxIndex - 1).Take(3).ToList();
            var fitIndex = GetFitIndex(threeVariance);
            return fitIndex + maxIndex;
        }

        /// <summary>
        /// Rejects a peak on the first or last reading of the whole stack, where the true maximum
        /// may lie outside the search range.
        /// </summary>
        void VerifyIndex(int index, int max)
        {
            if (index == 0)
                throw new SharpnessSearchException("Best focus point at low end of search range.");
            if (index == max - 1)
                throw new SharpnessSearchException("Best focus point at high end of search range.");
        }

        void AdjustPositiveThreshold(double[] range, int maxIndex, EImagingMode mode)
        {
            if (m_sharpnessThreshold > 0)
            {
                VerifyPositiveSlope(range, mode, maxIndex, 4);
                VerifyPositiveSlope(range, mode, maxIndex, -4);
            }
        }

        /// <summary>
        /// Requires the value at index to exceed the value offset samples away by at least the
        /// threshold. When that sample falls outside the subrange, the check is skipped.
        /// </summary>
        void VerifyPositiveSlope(double[] subRange, EImagingMode mode, int index, int offset)
        {
            if (index + offset >= 0 && index + offset < subRange.Length)
            {
                var v = subRange[index];
                var v1 = subRange[index + offset];
                var threshold = GetSlopeThreshold(subRange, mode);

                if (v - v1 < threshold)
                    throw new SharpnessSearchException("Insufficient sharpness dynamics");
            }
        }

        double GetSlopeThreshold(double[] subRange, EImagingMode mode)
        {
            switch (mode)
            {
                case EImagingMode.im_Fluorescence:
                    // Fluorescence uses at least 10% of the window's highest variance. For
                    // example, a maximum of 0.8 with a threshold of 0.05 gives 0.08.
                    return Math.Max(m_sharpnessThreshold, 0.1 * subRange.Max());
                default:
                    return m_sharpnessThreshold;
            }
        }

        /// <summary>
        /// Rounds the fractional index to the nearest reading and clamps it into the list.
        /// Math.Round rounds halves to even, so 2.5 picks index 2.
        /// </summary>
        SharpnessReading TrimmedRead(List<SharpnessReading> readings, double d)
        {
            Range<int> r = new Range<int>(0, readings.Count() - 1);
            int position = r.Bound((int)Math.Round(d));
            return readings[position];
        }

        /// <summary>
        /// Looks for a second, stronger peak between 120 and 200 Z units above the current peak,
        /// clamped to the valid window. With a step of 2 this is 60 to 100 samples above. The
        /// reference level is the signal 80 units above the peak. Only a value above the reference
        /// plus 20% of the peak's rise counts; for example, peak 1.0 and reference 0.2 give 0.36.
        /// </summary>
        protected int ExcludeDustPeaks(int maxIndex, List<double> signals, Range<int> validIndexRange, double step)
        {
            Range<int> dustIndices = new Range<int>(maxIndex + (int)(120.0 / step), maxIndex + (int)(200.0 / step));
            int dustSignalIndex;
            double oldSignal;

            if (dustIndices.Min >= validIndexRange.Max)
                return maxIndex;  //too close to high edge of range

            dustIndices = new Range<int>(validIndexRange.Bound(dustIndices));
            dustSignalIndex = maxIndex + (int)(80.0 / step);
            oldSignal = signals[dustSignalIndex];
            double threshold = oldSignal + (signals[maxIndex] - oldSignal) * 0.2;
            int index = -1;
            // Raising the threshold to each hit makes the loop keep the largest qualifying value,
            // and on ties the earliest one.
            for (int j = dustIndices.Min; j <= dustIndices.Max; j++)
            {
                if (signals[j] > threshold)
                {
                    index = j;
                    threshold = signals[j];
                }
            }

            if (index >= 0)
            {
                Log.TraceInformation("Dust at {0}, {1}, {2}", signals[maxIndex], oldSignal, signals[index]);
            }
            return (index <= 0 ? maxIndex : index);
        }

        /// <summary>
        /// Interpolates the peak position from the centre and its two neighbours. For [2,5,4]: d1 =
        /// 3, d2 = 1, offset = 0.5 × (4 − 2) / 3 ≈ 0.33. The result is clamped to ±0.5, so it never
        /// reaches past a neighbour, and equal drops give 0.
        /// </summary>
        internal double GetFitIndex(List<double> threeVariance)
        {
            double d1 = threeVariance[1] - threeVariance[0];
            double d2 = threeVariance[1] - threeVariance[2];
            double offset = (d1 == d2) ? 0.0 : 0.5 * (threeVariance[2] - threeVariance[0]) / Math.Max(d1, d2);

            return new Range<double>(-0.5, 0.5).Bound(offset);
        }
    }
}
