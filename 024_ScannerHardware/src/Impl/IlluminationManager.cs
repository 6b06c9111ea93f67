/*
 * Controls instrument illumination through a DSP controller. It selects which light source is on,
 * chooses pulsed or continuous lighting, sets exposure and post-pulse timing, and sets the drive
 * level of each fluorescence LED band. Light selection is two separate writes: a sources bitmask
 * and an illumination mask. The last sources value sent is cached so that later changes keep the
 * bits they don't touch. AttachConnection must run before any member that reaches m_dspController.
 * The band list must come from ConfigureBands or Deserialize before Bands is read. The band list
 * and the per-band min and max drive values are persisted through the Mango serializer.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Mango.Serialization;
using Scanner.Hardware.Communication;
using FenteRia;
using Dralaren.Acquisition;

namespace Scanner.Hardware.Impl
{
    public class IlluminationManager : IAcceptCommandProcessor, IMangoSerializable, IDisposable
    {
        public enum LightingStyle
        {
            Unknown,
            Pulsed,
            Continuous
        }

        public enum LightSource
        {
            Unknown,            // 0
            BrightFieldLamp,    // 1
            FluorescenceLamp,   // 2
            HeightSensing,      // 3
            Label_Red,          // 4
            Label_Green,        // 5
            Label_Blue,         // 6
            CarrierBarcode,     // 7
            None,               // 8
            Red,
            Green,
            Blue,
            WhiteLed,
            BrightfieldLedRed,
            MercuryAndLampTransmission
        }

        private const int MangoSerialVersionNum = 2;
        private const string MangoSerialVersionTag = "Version";

        protected IDspController m_dspController;
        private List<LEDBand> m_bands;
        private LightingStyle m_style;
        private LightSource m_source;
        /// <summary>
        /// Despite its name, this caches the last post-pulse delay sent, in microseconds. It starts
        /// at -1, a value the setter can never compute, so the first assignment always reaches the
        /// DSP.
        /// </summary>
        private int m_preIlluminationOverTemperatureMillidegrees = -1;
        /// <summary>
        /// Mirrors the value most recently passed to SetSources. SwitchSource and SelectFlLampBands
        /// start from it, so bits they don't own are carried over.
        /// </summary>
        private IlluminationSource m_currentSources = IlluminationSource.AlwaysOn;
        /// <summary>
        /// Drive values for FLPowerSelection.Min, keyed by band. They are filled by
        /// ConfigureFLOperatingPower or by Deserialize, and emptied by ConfigureBands.
        /// </summary>
        private Dictionary<LEDBand, ushort> m_bandsToUseForMin = new Dictionary<LEDBand, ushort>();
        private Dictionary<LEDBand, ushort> m_bandsToUseForMax = new Dictionary<LEDBand, ushort>();
        private bool m_isFlLampEnabled = false;

        // Internal so that only ScannerInstrument and Serializer can create these instances.
        internal IlluminationManager()
        {
        }

        public IReadOnlyList<LEDBand> Bands
        {
            // Returns a fresh copy on every read, so callers can't change the internal list.
            // ThrowIfIllegalBand also checks against this copy.
            get { return m_bands.ToList(); }
        }

        public LightSource Source
        {
            get { return m_source; }
            set
            {
                // Assigning the current value sends nothing to the hardware.
                if (value == m_source)
                    return;
                if (value == LightSource.Unknown)
                    throw new ArgumentException("Can't set Source=Unknown");

                // The hardware is switched before m_source is stored. If SwitchSource throws, for
                // example for Red or WhiteLed, which it doesn't handle, the cached source stays
                // unchanged.
                SwitchSource(value);
                m_source = value;
            }
        }

        public LightingStyle Style
        {
            get { return m_style; }
            set
            {
                if (value == m_style)
                    return;
                if (value == LightingStyle.Unknown)
                    throw new ArgumentException("Can't set Style=Unknown");

                // Continuous maps to true and Pulsed to false in a single DSP call that applies to
                // all sources.
                SetLightTypeAll(value);
                m_style = value;
            }
        }

        public bool FlLampEnabled
        {
            get
            {
                return m_isFlLampEnabled;
            }
            set
            {
                if (value == m_isFlLampEnabled)
                    return;

                m_isFlLampEnabled = value;
                
                // The illumination mask for the fluorescence lamp depends on this flag. If that
                // lamp is the current source, it is reapplied so the new flag takes effect right
                // away.
                if (Source == LightSource.FluorescenceLamp)
                    SwitchSource(Source);
            }
        }

        public float ExposureMs
        {
            internal get
            {
                // The DSP holds the duration in microseconds, so 2500 µs reads back as 2.5 ms.
                return GetIlluminationDurationForTest() / 1000.0f;
            }
            set
            {
                Range<float> sanityRange = new Range<float>(0.021f, 5000.0f);	// legal = [1usec ... 5sec] + 1row[20usec]
                if (!sanityRange.Contains(value))
                    throw new ArgumentOutOfRangeException(String.Format("Exposure lies outside legal range: {0}", value));

                // The cast truncates. For example, 0.0215 ms becomes 21 µs, and 5000 ms becomes
                // 5000000 µs.
                int exposureInUs = (int)(1000 * value);  // Convert from milliseconds to microseconds

                SetIlluminationDuration(exposureInUs);
            }
        }

        public float PostPulseDelayMs
        {
            internal get
            {
                return GetPostIlluminationTriggerDelayForTest() / 1000.0f;
            }
            set
            {
                Range<float> sanityRange = new Range<float>(0, 0.5f);
                if (!sanityRange.Contains(value))
                    throw new ArgumentOutOfRangeException(String.Format("PostPulseDelayMs lies outside legal range: {0}", value));

                // For example, 0.25 ms becomes 250 µs. The range check keeps the result between 0
                // and 500.
                int postPulseDelayInUs = (int)(1000.0f * value);  // Convert from milliseconds to microseconds

                // A delay equal to the cached one is not sent again.
                if (postPulseDelayInUs == m_preIlluminationOverTemperatureMillidegrees) return;

                SetPostIlluminationTriggerDelay(postPulseDelayInUs);

                m_preIlluminationOverTemperatureMillidegrees = postPulseDelayInUs;
            }
        }

        public void Dispose()
        {
            // The flag is cleared first. If the fluorescence lamp is the source, this drops its
            // mask to None. Setting Source to None then turns off the rest, unless None is already
            // the source.
            this.FlLampEnabled = false;
            this.Source = LightSource.None;
        }

        public void AttachConnection(DspController dsp)
        {
            m_dspController = dsp;
        }

        private void SetBrightness(LEDBand band, ushort drive)
        {
            // First make sure we have a legal band value.
            ThrowIfIllegalBand(band);
            // DriveRange is defined per band, so the same drive value can be legal for one band
            // and rejected for another.
            if (!band.DriveRange.Contains(drive))
                throw new ArgumentOutOfRangeException(String.Format("Drive: {0} can't be used for LED Band: {1}", drive, band.Name));

            Log.TraceDebug("Setting Brightness, drive={0}, for band={1}", drive, band.Name);

            SetBrightness_Impl(band, drive);
        }

        public void SelectFLOperatingPower(FLPowerSelection powerSelection)
        {
            // Null entries kept by ConfigureBands are skipped. The bands are set one at a time, so
            // a throw partway through leaves the earlier bands already changed.
            foreach (var band in Bands.Where(b => b != null))
            {
                // Min and Max look the band up in their dictionaries. A band with no configured
                // value makes the indexer throw KeyNotFoundException.
                if(powerSelection == FLPowerSelection.Min)
                    SetBrightness(band, m_bandsToUseForMin[band]);
                else if(powerSelection == FLPowerSelection.Max)
                    SetBrightness(band, m_bandsToUseForMax[band]);
                else if(powerSelection == FLPowerSelection.Default)
                    SetBrightness(band, band.DriveRange.Min);
                else if(powerSelection == FLPowerSelection.UseAcquisitionData)
                    SetBrightness(band, band.DriveRange.Max);
                else
                    throw EnumUtils.UnrecognizedException(powerSelection, "FLPowerSelection");
            }
        }

        public void SelectFlLampBands(IEnumerable<LEDBand> bandsToActivate)
        {
            // First make sure we have legal band values.
            foreach (var band in bandsToActivate)
                ThrowIfIllegalBand(band);

            // Now turn on / off the bands as instructed.
            IlluminationSource whichToActivate = IlluminationSource.None;
            // Every band is validated before this point, so an illegal band makes no hardware
            // change. The result ORs together the masks of the requested bands. For example, bands
            // with masks 0x01 and 0x04 give 0x05.
            foreach (var band in this.Bands)
                if (bandsToActivate.Contains(band))
                    whichToActivate |= band.Mask;

            // Keeps only the current bits that fall within ExceptFlExcitation, then adds the
            // selected band bits. This replaces the set of active bands rather than adding to it.
            var newSources = (m_currentSources & IlluminationSource.ExceptFlExcitation) | whichToActivate;
            SetSources(newSources);
        }

        /// <summary>
        /// Only Min and Max have stored settings. Default and UseAcquisitionData take their values
        /// from DriveRange, so they are rejected here.
        /// </summary>
        internal void ConfigureFLOperatingPower(LEDBand band, FLPowerSelection operatingPower, ushort powerSetting)
        {
            switch(operatingPower)
            {
                case FLPowerSelection.Min:
                    m_bandsToUseForMin[band] = powerSetting;
                    break;
                case FLPowerSelection.Max:
                    m_bandsToUseForMax[band] = powerSetting;
                    break;
                default:
                    throw EnumUtils.UnrecognizedException(operatingPower, "FLPowerSelection");
            }
        }

        public static IlluminationManager LoadFromFile(string path)
        {
            IlluminationManager illuminationManager = new IlluminationManager();
            Serializer.DeserializeFromFile(path, illuminationManager, "DarkRoom");
            return illuminationManager;
        }
        public void SaveToFile(string path)
        {
            Serializer.SerializeToFile(path, this, "DarkRoom");            
        }

        internal void ConfigureBands(List<LEDBand> bands)
        {
            // Each non-null band is deep-copied, so later changes to the caller's list or bands
            // can't reach this object. Null entries are kept as null.
            m_bands = bands.Select(b => b != null ? b.DeepCopy() : null).ToList();
            // The old min and max values were keyed by the previous band objects, so they are
            // dropped.
            m_bandsToUseForMax.Clear();
            m_bandsToUseForMin.Clear();
        }

        internal void DisableAllFlBands()
        {
            // An empty request clears every fluorescence band bit while leaving the other source
            // bits as they are.
            SelectFlLampBands(Enumerable.Empty<LEDBand>());
        }

        // Throw new exception if band is null or not in our internally known list, check list on contains exactness
        private void ThrowIfIllegalBand(LEDBand band)
        {
            if (band == null)
                throw new ArgumentException("Can't set Band=null");

            // Membership is decided by LEDBand equality, compared against the configured list.
            if (!Bands.Contains(band))
                throw new ArgumentException(String.Format("This object doesn't know about the band: {0}", band.Name));
        }

        // Controls which of available light sources is on / off.
        // Only exception is FlLampEnabled: one FL source may be on, but not taken into account unless FlLampEnabled is set.
        private void SwitchSource(LightSource newSource)
        {
            IlluminationMask newMask = IlluminationMask.None;
            // Starts from the cached sources. Only the label cases change them, and each swaps the
            // label bits for one colour. Every other case resends the current sources and changes
            // only the mask.
            IlluminationSource newSources = m_currentSources;

            switch (newSource)
            {
                case LightSource.BrightFieldLamp:
                    newMask = IlluminationMask.BF;
                    break;

                case LightSource.FluorescenceLamp:
                    // With the flag off, selecting the fluorescence lamp leaves its mask cleared.
                    newMask = FlLampEnabled ? IlluminationMask.FL : IlluminationMask.None;
                    break;

                case LightSource.HeightSensing:
                    newMask = IlluminationMask.HSO;
                    break;

                case LightSource.CarrierBarcode:
                    newMask = IlluminationMask.CARRIER;
                    break;

                case LightSource.Label_Blue:
                    newMask = IlluminationMask.LABEL;
                    newSources = (newSources & IlluminationSource.ExceptLabel) | IlluminationSource.LabelBlue;
                    break;

                case LightSource.Label_Green:
                    newMask = IlluminationMask.LABEL;
                    newSources = (newSources & IlluminationSource.ExceptLabel) | IlluminationSource.LabelGreen;
                    break;

                case LightSource.Label_Red:
                    newMask = IlluminationMask.LABEL;
                    newSources = (newSources & IlluminationSource.ExceptLabel) | IlluminationSource.LabelRed;
                    break;

                case LightSource.None:
                    // Turn off everything.
                    newMask = IlluminationMask.None;
                    break;

                default:
                    // Unknown is stopped by the Source setter. Values after None, such as Red or
                    // WhiteLed, end up here.
                    throw EnumUtils.UnrecognizedException(newSource, "LightSource");
            }

            // Sources are sent before the mask.
            SetSources(newSources);
            SetMask(newMask);
        }

        // Used by the test infrastructure to verify hardware interactions
        internal IlluminationSource GetIlluminationSourceForTest()
        {
            return m_dspController.GetSelectedIlluminationSources();
        }

        // Used by the test infrastructure to verify hardware interactions
        internal IlluminationMask GetIlluminationMaskForTest()
        {
            return m_dspController.GetIlluminationMask();
        }

        internal Int32 GetIlluminationDurationForTest()
        {
            return m_dspController.GetIlluminationDuration();
        }

        internal Int32 GetPostIlluminationTriggerDelayForTest()
        {
            return m_dspController.GetPostIlluminationTriggerDelay();
        }

        internal Boolean GetIlluminationIsContinuousForTest()
        {
            return m_dspController.GetIlluminationIsContinuous();
        }

        // Used by the test infrastructure to break hardware interactions into logical steps


        internal void SetIlluminationMaskForTest(IlluminationMask sources)
        {
            m_dspController.SetIlluminationMask(sources);
        }

        internal void SetIlluminationIsContinuousForTest(Boolean enabled)
        {
            m_dspController.SetIlluminationIsContinuous(enabled);
        }

        internal void SetIlluminationSourceForTest(IlluminationSource sources)
        {
            m_dspController.SelectIlluminationSources(sources);
        }

        // Also Tells Driver what to do: turn on band or not.
        private void SetMask(IlluminationMask mask)
        {
            Log.TraceDebug("Setting IlluminationMask to {0}.", mask);

            m_dspController.SetIlluminationMask(mask);
        }

        private void SetLightTypeAll(LightingStyle style)
        {
            Log.TraceDebug("Setting LightingStyle for all to {0}.", style);

            bool isContinuous = style == LightingStyle.Continuous;
            m_dspController.SetIlluminationIsContinuous(isContinuous);
        }

        // Tells the Driver (us) what to turn on:
        private void SetSources(IlluminationSource sources)
        {
            Log.TraceDebug("Selecting IlluminationSources to {0}.", (int)sources);

            m_dspController.SelectIlluminationSources(sources);
            // The cache is updated only after the DSP call returns. If that call throws, the cache
            // keeps the previous value.
            m_currentSources = sources;
        }

        // Translate the known band and passed-in intensity into legal drive value that the Driver can use.
        private void SetBrightness_Impl(LEDBand band, ushort drive)
        {
            // Keeps only the low six bits of the band mask. For example, 0x41 becomes 0x01.
            byte axisMask = (byte)((int)band.Mask & 0x3F);

            m_dspController.SetFluorescentLEDIntensity(axisMask, drive);
        }

        private void SetIlluminationDuration(int microseconds)
        {
            Log.TraceDebug("Setting IlluminationDuration to {0}us", microseconds);

            m_dspController.SetIlluminationDuration(microseconds);
        }

        private void SetPostIlluminationTriggerDelay(int microseconds)
        {
            Log.TraceDebug("Setting PostIlluminationTriggerDelay to {0}us", microseconds);

            m_dspController.SetPostIlluminationTriggerDelay(microseconds);
        }
        
        #region IMango  implementation

        public void Serialize(Serializer ser)
        {
            // The version is written first because Deserialize reads it first to choose which keys
            // follow.
            ser.Serialize(MangoSerialVersionNum,     MangoSerialVersionTag);  // Serial ID
            ser.Serialize(m_bands,                   "Bands");
            ser.Serialize(m_bandsToUseForMin,        "BandsMin");
            ser.Serialize(m_bandsToUseForMax,        "BandsMax");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(MangoSerialVersionTag);

            if(version >= 1 && version <= 2)
            {
                // Unlike ConfigureBands, the deserialized bands are stored as they are, with no
                // deep copy.
                m_bands = ser.Deserialize<List<LEDBand>>("Bands");

                if (version > 1)
                {
                    // Only version 2 files carry the min and max dictionaries.
                    m_bandsToUseForMin = ser.Deserialize<Dictionary<LEDBand, UInt16>>("BandsMin");
                    m_bandsToUseForMax = ser.Deserialize<Dictionary<LEDBand, UInt16>>("BandsMax");
                }
                else
                {
                    // Version 1 files have no per-band values, so the dictionaries are filled from
                    // each band's DriveRange.
                    foreach(var band in this.Bands)
                    {
                        m_bandsToUseForMin[band] = band.DriveRange.Max;
                        m_bandsToUseForMax[band] = band.DriveRange.Min;
                    }
                }
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, version, "DarkRoom");
        }

        #endregion IMangoSerializable
    }
}
