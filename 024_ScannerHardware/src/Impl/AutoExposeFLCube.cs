/*
 * Extends the fluorescence exposure search across every state of an LCTF palette built from the
 * spectral segment rules, and keeps the state that needs the shortest exposure. Each state is
 * searched with its upper limit set to the best exposure found so far. A state that fails with
 * FocusFailed is skipped, and at the end the palette is left on the winning state.
 */
using System;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using AcqRes = Scanner.Data.AcqResolution;

namespace Scanner.Hardware.Impl
{
    internal class AutoExposeFLCube : AutoExposeFL
    {
        MsiHelper m_msiHelper;
        internal AutoExposeFLCube(VectorizedSlideScanner scanner, IlluminationManager illum, ITriggeredImagingSensor sensor, TriggerManager trigger, SpectralSegmentRules rules, VectorizedTunableFilter tunableFilter, AcqResolution resolution, System.Drawing.Rectangle sensorRoi, float? maxExpMs, double popMember,double fracFullScale) 
            : base(scanner, illum, sensor, trigger, rules.ExcitedFilterPair, resolution, sensorRoi, maxExpMs, popMember, fracFullScale, FLCameraGain.FromCameraSettings)
        {
            // The palette is prepared only when there are states. With none,
            // GetExposureAndBrightestStateIndex throws ExposureFailed before it moves any
            // hardware.
            m_msiHelper = new MsiHelper(tunableFilter, rules, EImagingMode.im_Fluorescence);
            if (m_msiHelper.StateCount == 0) return;
            m_msiHelper.PrepareLctfPalette();
        }

        internal override float FindExposure()
        {
            return GetExposureAndBrightestStateIndex().First;
        }

        public Pair<float, int> GetExposureAndBrightestStateIndex()
        {
            if (m_msiHelper.StateCount == 0) throw new InstrumentException(Instrument.ErrorCode.ExposureFailed, this);
            m_scanner.ExerciseFilterIfNeeded();
            // Unlike the base search, the truck is set to Lctf so that each palette entry filters
            // the image.
            m_scanner.SetObjectiveFilterAndLctfTruck(m_sensorResolution.ObjectiveName, InitialFilterPair.FilterPair, TunableFilterPosition.Lctf);
            SelectLEDBands(InitialFilterPair);

            m_illumination.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;

            // The first state is searched up to the maximum exposure, and every later state must
            // beat the current best.
            float bestExposure = m_maxExposureMs;
            int state;
	        float exposure;
	        int? bestState = null;
            for (state = 0; state < m_msiHelper.StateCount; state++)
            {
                m_msiHelper.SelectPaletteEntry(state);
                try
                {
                    Range<float> limits = new Range<float>(ConfigHelperBase.FluorescenceMinimumExposure, bestExposure);
                    // Only a strictly shorter exposure replaces the best, so on a tie the earlier
                    // state wins. Example: state 0 gives 40 ms, state 1 needs more than 40 ms and
                    // fails, and state 2 gives 25 ms, so state 2 wins.
                    exposure = Math.Min(bestExposure, m_exposeHelper.FindBestExposure(limits));
                    if (exposure < bestExposure)
                    {
                        bestState = state;
                        bestExposure = exposure;
                    }
                }
                catch (InstrumentException ex)
                {
                    // FocusFailed is raised when a state cannot reach the target within its limit,
                    // so it only excludes that state. Other errors, including saturation, abort
                    // the whole search.
                    if (ex.ErrorCode != Instrument.ErrorCode.FocusFailed) throw;
                }
            }

            // None of the states produced an exposure within its limit.
            if (bestState == null)
                throw new InstrumentException(Instrument.ErrorCode.FocusFailed, m_scanner);

            // The loop leaves the last palette entry selected, so the winning entry is selected
            // again before returning.
            m_msiHelper.SelectPaletteEntry(bestState.Value);

            return new Pair<float, int>(bestExposure, bestState.Value);
        }
    }
}
