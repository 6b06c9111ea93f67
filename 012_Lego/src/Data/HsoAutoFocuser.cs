using System;
using System.Collections.Generic;
using System.Linq;


using FenteRia;
using Mango.Data;

using Scanner.Data;

namespace Lego.Data
{
    public partial class HsoAutoFocuser : AutoFocusBase
    {
        #region Fields

        protected HsoHelper.SearchPars m_scanPars;
        protected PointD m_xyPoint;
        protected HsoHelper.SweepDirection m_direction;
        private double m_peakSeparationSteps;
        private FocusReading m_reading;
        #endregion Fields

        #region Constructors

        public HsoAutoFocuser(Lego.Acquisition.ILegoSlideScanner scanner, string objectiveName, double peakSep) :
            base(new HsoSharpnessTaker(scanner, objectiveName), ImagingDirectory, ImagingBasename)
        {
            m_peakSeparationSteps = peakSep;
        }



        protected HsoAutoFocuser(double peakSep, ITabulateSharpnesses sharpnessTaker) :
            base(sharpnessTaker, ImagingDirectory, ImagingBasename)
        {
            m_peakSeparationSteps = peakSep;
        }

        #endregion

        #region Properties

        public FocusReading Reading
        {
            get
            {
                return m_reading;
            }
        }
        private void SetReading(FocusReading p)
        {

            m_reading = p;
        }
        #endregion
        /// <summary>
        /// Must be called before processing; ProcessImpl reads these fields.
        /// </summary>
        internal void SetupForProcessing(PointD xyPoint, HsoHelper.SearchPars scanPars, HsoHelper.SweepDirection direction)
        {
            m_xyPoint = xyPoint;
            m_scanPars = scanPars;
            m_direction = direction;
        }

        protected override void ProcessImpl()
        {
            List<SharpnessReading> sharpnessReadings;

            double beginZ;
            double stepZ;
            if (m_direction == HsoHelper.SweepDirection.TowardHigherZ)
            {
                beginZ = m_scanPars.StartZ;
                stepZ = m_scanPars.StepZ;
            }
            else
            {
                beginZ = m_scanPars.SearchRange.Max;
                stepZ = -m_scanPars.StepZ;
            }

            sharpnessReadings =
                m_sharpnessTaker.GetSharpnessReadings(m_xyPoint,
                                                        beginZ,
                                                        stepZ,
                                                        m_scanPars.ImageCount).ToList();
            // A downward sweep is reversed so readings run in ascending Z from StartZ. The index
            // arithmetic in AddPeakVarianceAtFarEdgeOfRangeIfSignificant depends on that order.
            if (stepZ < 0)
            {
                sharpnessReadings.Reverse();
            }

            if (Log.IsDebug)
            {
                LogSharpnessReadings(sharpnessReadings, m_scanPars.StartZ, m_scanPars.StepZ);
            }
            // Finds the peak of variance to get a first estimate of where focus should be.
            SetReading(GetFocusReading(sharpnessReadings,
                                        EImagingMode.SinglePlane,
                                        m_xyPoint,
                                        m_scanPars.SearchRange,
                                        m_scanPars.StepZ));

            AddPeakVarianceAtFarEdgeOfRangeIfSignificant(sharpnessReadings);

            if (Reading.SharpnessIsValid)
            {
                Log.TraceInformation("  Found focus plane. XY: {0} Variance: {1:0.0}  ", Reading.Point, Reading.Sharpness.NormalizedVariance);
            }
            else
            {
                PointD point = m_xyPoint - DataUtilities.ObjectiveOffsetFromNominal(m_sharpnessTaker.ObjectiveName).SizeD;
                Log.TraceInformation("  Did not find focus plane. XY: {0}.", point);
            }
        }
        /// <summary>
        /// Look for a second peak of higher variance at far end of search range.  
        /// It's possible that the first peak that we hit while going down was a thin slice of cells that was detected by the search band.    
        /// This second higher variance peak could be the plane of focus if the code above did not look for variance far down enough 
        /// </summary>
        private void AddPeakVarianceAtFarEdgeOfRangeIfSignificant(List<SharpnessReading> sharpnessReadings)
        {
            // Searches again over the range up to half a peak separation past the point one
            // separation below the first peak. Example: Z = 10, separation 4, StartZ 0, StepZ 1
            // gives an offset of 6, then 8 steps, then the first 9 readings.
            double offsetAtPeakVariance = Reading.Z - m_peakSeparationSteps;
            // if there are things very far away , then the code won't find the initial peak since it starts from nominal
            if (m_scanPars.SearchRange.Contains(offsetAtPeakVariance))
            {
                int stepsFromSectionToRangeMax = (int)Math.Round(((offsetAtPeakVariance + m_peakSeparationSteps / 2.0) - m_scanPars.StartZ) / m_scanPars.StepZ);
                //Note: Since we know the location of the minimum peak we only need to evaluate a few more images - fewer to make this code run faster.
                Range<double> reducedSearchRange = new Range<double>(m_scanPars.StartZ, m_scanPars.StartZ + stepsFromSectionToRangeMax * m_scanPars.StepZ);
                FocusReading secondReadingEvaluate =
                    GetFocusReading(    // we already have readings for this list, so compute with these, and only to an earlier set of  steps
                    sharpnessReadings.Take(stepsFromSectionToRangeMax + 1).ToList(),  
                                                                                      // has a starting point at location of second peak so must include the 'step at end'
                                    EImagingMode.SinglePlane,
                                    m_xyPoint,
                                    reducedSearchRange,
                                    m_scanPars.StepZ);

                //Only look for higher variance if a good amount of signal was found.
                if (secondReadingEvaluate.SharpnessIsValid &&
                    HigherVarianceAndSignal(secondReadingEvaluate, minTrustedVarianceRatio: .5, minTrustedSignalRatio: .5))
                {
                    Log.TraceInformation("  Second search peak with higher variance found.  ");
                    Log.TraceInformation("  old Z: {0} old Variance: {1:0.0}  ", Reading.Z, Reading.Sharpness);
                    SetReading(secondReadingEvaluate);
                }
            }
        }

        private bool HigherVarianceAndSignal(FocusReading newFocusReading, double minTrustedSignalRatio, double minTrustedVarianceRatio)
        {

            var oldSR = Reading.Sharpness;
            var newSR = newFocusReading.Sharpness;

            // The new reading passes only if both its 99.8th-percentile signal and its normalized
            // variance reach the given fraction of the current reading's values.
            bool higherSignal = newSR.Signal99p8thPercentile >= oldSR.Signal99p8thPercentile * minTrustedSignalRatio;
            bool higherVariance = newSR.NormalizedVariance >= oldSR.NormalizedVariance * minTrustedVarianceRatio;

            return higherVariance && higherSignal;
        }
    }
}
