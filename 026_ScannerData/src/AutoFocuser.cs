/*
 * Runs one auto-focus measurement as an instrument task. SetupForProcessing must be called first:
 * it stores the XY site and imaging mode and picks the sharpness threshold that the base-class
 * checks use. ProcessImpl then calls Focus. Focus takes the search range from FocusInfo, applies
 * the objective's XY offset and any coordinate transform, and requests a Z stack shifted by the
 * objective's Z offset. It hands the readings to the base-class search and stores the result in
 * Reading. Valid results are written back to FocusInfo unless recording is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
    public class AutoFocuser : AutoFocusBase
    {
        /// <summary>
        /// Supplies the estimated Z search range for a site and receives valid focus readings.
        /// </summary>
        protected FocusInfo m_focusInfo;
        protected PointD m_point;
        EImagingMode m_mode;
        CoordinateTransform m_ct = null;
        /// <summary>
        /// Only settable from outside; when true, valid results are still returned but not stored
        /// in m_focusInfo.
        /// </summary>
        bool m_disableFocusPointRecording = false;
        FocusReading m_reading;

        public AutoFocuser(ITabulateSharpnesses sharpnessTaker, FocusInfo focusInfo)
            : base(sharpnessTaker, "Auto-Focus", "Determine the focus Z value.")
        {
            m_focusInfo = focusInfo;
        }

        public CoordinateTransform CoordinateTransform
        {
            get { return m_ct; }
            set { m_ct = value; }
        }

        public bool DisableFocusPointRecording
        {
            set { m_disableFocusPointRecording = value; }
        }

        private bool GetDisableFocusPointRecording()
        {
            return this.m_disableFocusPointRecording;
        }

        public FocusReading Reading
        {
            get { return m_reading; }
            protected set { m_reading = value; }
        }

        public void SetupForProcessing(IHaveXY<double> p, EImagingMode mode)
        {
            m_point = new PointD(p);
            m_mode = mode;
            // Any mode other than brightfield uses the fluorescence threshold.
            m_sharpnessThreshold = (mode == EImagingMode.im_Brightfield) ? ConfigHelperBase.FocusVarianceThresholdBF : ConfigHelperBase.FocusVarianceThresholdFL;
        }

        protected override void ProcessImpl()
        {
            Reading = Focus(m_point, m_mode);
        }

        FocusReading Focus(PointD p, EImagingMode mode)
        {
            // Without a sharpness source, the task still reports half progress and pauses for 500
            // ms before returning a bad reading.
            if (m_sharpnessTaker == null)
            {
                FireNewsEvent("no sharpness taker");
                FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.5), AllottedProgress, false));
                Thread.Sleep(500);
                return FocusReading.BadReading(p);
            }

            FocusInfo.FocusEstimate estimate = m_focusInfo.GetFocusEstimate(p);
            double focusStepSize = GetFocusStepSize();
            int positiveOffsetCount = GetPositiveOffsetCount(estimate.SearchRange, focusStepSize);
            List<SharpnessReading> readings;
            FocusReading result;

            FireNewsEvent(string.Format("Auto-Focusing objective"));
            FireProgressEvent(this, new ProgressEventArgs((int)(AllottedProgress * 0.5), AllottedProgress, false));

            SizeD_3D offset = DataUtilitiesBase.ObjectiveOffsetFromNominal(m_sharpnessTaker.ObjectiveName);
            // A missing objective offset is only logged; focusing continues with no offset.
            if (offset == SizeD_3D.Empty)
            {
                Log.TraceWarning("Zero-sized offset for objective '{0}'", m_sharpnessTaker.ObjectiveName);
                Log.TraceWarning("Check offsets branch, file ObjectiveOffsets.cd");
            }
            PointD stagePos = (CoordinateTransform != null) ? CoordinateTransform.GetStagePosition(p) : p;
            PointD p_offset = stagePos + offset.SizeD; // Offset of objective from nominal

            // Only the acquisition start includes offset.ZExtent. The search below measures Z from
            // estimate.SearchRange.Min, so the resulting Z leaves the objective's offset out.
            readings = m_sharpnessTaker.GetSharpnessReadings(p_offset,
                                                    estimate.SearchRange.Min + offset.ZExtent, // This is offset in Z from nominal objective
                                                    focusStepSize,
                                                    positiveOffsetCount).ToList();
            if (Log.IsDebug)
                LogSharpnessReadings(readings, estimate.SearchRange.Min, focusStepSize);

            // Search for maximum sharpness within estimated search range
            result = GetFocusReading(readings,
                                       mode,
                                       p,
                                       estimate.SearchRange,
                                       focusStepSize);

            // Bad readings are only logged and are never recorded in m_focusInfo. The recorded
            // reading carries the untransformed site p rather than the stage position.
            if (result.SharpnessIsValid)
            {
                if (!GetDisableFocusPointRecording())
                {
                    m_focusInfo.SetFocusReading(result);
                }

                Log.TraceInformation("FOCUS X = {0}, Sharpness = {1}", result.Point, result.Sharpness.NormalizedVariance);
                string notes = string.Format("Focus Z = {0}, Sharpness = {1}", result.Point.Z, result.Sharpness.NormalizedVariance);
                FireNewsEvent(notes);
            }
            else
            {
                Log.TraceInformation("FOCUS BAD FOCUS: {0}, no valid focus reading", p);
            }
            return result;
        }
    }
}
