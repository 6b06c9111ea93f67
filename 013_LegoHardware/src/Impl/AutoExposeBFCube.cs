/*
 * Finds a brightfield exposure by auto-exposing at each LCTF palette state and keeping the
 * shortest result, whose state counts as the brightest. The constructor builds the palette, bounds
 * the maximum exposure by the sensor range and creates the auto-expose helper.
 * GetExposureAndBrightestStateIndex sets up the scope, searches every state and leaves the winning
 * state selected. FindExposure returns just the time.
 */
using System;
using System.Drawing;
using FenteRia;
using Lego.Data;
using Lego.Hardware;
using Mango.Data;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware.Impl;
using Dralaren.Acquisition;

namespace Lego.Hardware.Impl
{
    /// <summary>
    /// Takes brightfield images for each wavelength in a spectral image cube
    /// This class determines the exposure time that gives greatest dynamic range
    /// in the LCTF pallet
    /// </summary>
    internal class AutoExposeBFCube : TakeBFCubes
    {
        protected AutoExposeHelper m_exposeHelper;
        /// <summary>
        /// Upper bound for every per-state search, never above the sensor maximum.
        /// </summary>
        protected readonly float m_maxExposureMs;
        internal AutoExposeBFCube(LegoSlideScanner scanner, IlluminationManager illum, ITriggeredImagingSensor sensor, TriggerManager trigger,
             SpectralSegmentRules rules, VectorizedTunableFilter tunableFilter, AcqResolution resolution, Rectangle sensorRoi, float? maxExpMs, double populationMember, double fracFullScale)
            : base(scanner, illum, trigger, sensor, resolution, tunableFilter, SpectralHelpers.ApplyExposureTime(rules, 0), false, false, sensorRoi)
        {
            // With no palette states the constructor returns early, leaving m_exposeHelper null
            // and m_maxExposureMs at 0; GetExposureAndBrightestStateIndex then throws
            // AcquisitionAborted before either is used.
            if (this.m_msiHelper.StateCount == 0)
                return;
            this.m_msiHelper.PrepareLctfPalette();
            if (maxExpMs.HasValue)
            {
                // A requested maximum below the sensor minimum throws; one above the sensor
                // maximum is clamped, e.g. 500 ms requested with a 0.1–200 ms range gives 200 ms.
                if (maxExpMs.Value < this.m_sensor.ExposureTimeRange.Min)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Maximum duration for an exposure ({0} ms) is less than min possible exposure ({1} ms).", maxExpMs.Value, this.m_sensor.ExposureTimeRange.Min));
                }
                this.m_maxExposureMs = Math.Min(maxExpMs.Value, this.m_sensor.ExposureTimeRange.Max);
            }
            else
            {
                this.m_maxExposureMs = this.m_sensor.ExposureTimeRange.Max;
            }
            this.m_exposeHelper = new AutoExposeHelper(this.m_scanner, this.m_illumination, this.m_trigger, this.m_sensor, IlluminationManager.LightSource.BrightFieldLamp, populationMember, fracFullScale, this.CameraSettings, 1, true);
        }

        /// <summary>
        /// Finds exposure time with largest dynamic range
        /// </summary>
        /// <returns>Exposure time in milli seconds</returns>
        internal float FindExposure()
        {
            return this.GetExposureAndBrightestStateIndex().First;
        }

        public Pair<float, int> GetExposureAndBrightestStateIndex()
        {
            if (this.m_msiHelper.StateCount == 0)
                throw new InstrumentException(Instrument.ErrorCode.AcquisitionAborted, this);
            // Scope setup runs once before the loop: filter exercise, objective and brightfield
            // filter with the truck at the LCTF position, lamp on, brightfield mode and post-pulse
            // delay.
            this.m_scanner.ExerciseFilterIfNeeded();
            this.m_scanner.SetObjectiveFilterAndLctfTruck(this.m_sensorResolution.ObjectiveName, this.m_scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.LCTFPosition);
            this.m_scanner.SetTransLampState(LampState.On);
            this.m_scanner.SetupForImagingMode(EImagingMode.im_Brightfield);
            this.m_illumination.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs;
            float maxExposureMs = this.m_maxExposureMs;
            // Stays null until some state needs less than the maximum exposure.
            int? brightestIndex = null;
            for (int index = 0; index < this.m_msiHelper.StateCount; ++index)
            {
                this.m_msiHelper.SelectPaletteEntry(index);
                try
                {
                    // Each state searches the full range, but the result is capped at the best so
                    // far, so a state wins only when strictly shorter. With a 200 ms max: state 0
                    // gives 80 and wins, state 1 gives 120, capped to 80, and loses, state 2 gives
                    // 50 and wins, so the result is (50, 2). A state that needs the full maximum
                    // never wins.
                    float exposureMs = Math.Min(maxExposureMs, this.m_exposeHelper.FindBestExposure(new Range<float>(ConfigHelper.BrightfieldMinimumExposure, this.m_maxExposureMs), true));
                    if (exposureMs < maxExposureMs)
                    {
                        brightestIndex = index;
                        maxExposureMs = exposureMs;
                    }
                }
                catch (InstrumentException ex)
                {
                    // A state that fails to auto-expose is skipped; any other instrument error
                    // ends the whole search.
                    if (ex.ErrorCode != Instrument.ErrorCode.FailedToAutoExpose)
                        throw;
                }
            }
            // If no state came in under the maximum, the search fails with FailedToAutoExpose.
            if (!brightestIndex.HasValue)
                throw new InstrumentException(Instrument.ErrorCode.FailedToAutoExpose, this.m_scanner);
            // The loop leaves the last state active, so the winning entry is selected again before
            // returning.
            this.m_msiHelper.SelectPaletteEntry(brightestIndex.Value);
            return new Pair<float, int>(maxExposureMs, brightestIndex.Value);
        }
    }
}
