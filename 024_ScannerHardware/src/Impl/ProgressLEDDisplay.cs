using System.Linq;
using System.Threading;
using FenteRia;
using Mango.Serialization;
using Scanner.Data;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Single column of LEDs in the front of the instrument.
    /// </summary>
    public class ProgressLEDDisplay : DisplayLEDController<DspController>, IProgressLEDDisplay, IMangoSerializable
    {
        #region constants

        private const int NumLEDsPerSlideBar = 40;
        private const int NumSlideBars = 4;

        #endregion

        #region fields

        private readonly object m_syncObj = new object();
        /// <summary>
        /// Holds the last drive level of every LED across all four bars, 160 entries, so a flash
        /// can restore it.
        /// </summary>
        private ushort[] m_lastPattern = new ushort[NumLEDsPerSlideBar * NumSlideBars];

        protected ushort m_activeBrightnessLevel = 4095;
        protected ushort m_idleBrightnessLevel = 200;

        #endregion

        #region ctor

        public ProgressLEDDisplay()
        {
            // FYI configuration should not be scaled, but will likely get written to the system that way, so do it here.

            var scale = new Range<float>(0.75f, 1.0f).Bound(ConfigHelperBase.LEDBrightness);

            // note: there can be additional scaling in each current state
            OutputCurrentmA = 15f * scale;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sets the progress LEDs to reflect the barcode read on the specified bar.
        /// The LEDs split into two bars, with the left bar reading barcode 1 and the right reading barcode 2.
        /// </summary>
        /// <param name="bar">The bar to set</param>
        /// <param name="progress">The amount of progress to show.  Will be capped at the value of <paramref name="total"/>.</param>
        /// <param name="total">The total value of progress.</param>
        public void SetSlideProgress(int bar, int progress, int total = NumLEDsPerSlideBar)
        {
            lock (m_syncObj)
            {
                // cap progress at the total and figure out how many LEDs should be part of the progress bar
                progress = System.Math.Min(progress, total);
                // Rounds up so any progress lights at least one LED; for example 1 of 100 gives
                // ceil(0.4) = 1 LED, and 100 of 100 gives all 40. A total of zero makes the
                // division invalid.
                int numLEDsToSet = (int)System.Math.Ceiling((double)progress / total * NumLEDsPerSlideBar);

                // set the LEDs
                for (int ledIndex = 0; ledIndex < NumLEDsPerSlideBar; ++ledIndex)
                {
                    ushort amount = ledIndex < numLEDsToSet ? m_activeBrightnessLevel : m_idleBrightnessLevel;
                    // Bar 2 covers LEDs 80 to 119. The byte cast limits LED numbers to 255.
                    byte ledNumber = (byte)(ledIndex + bar * NumLEDsPerSlideBar);
                    // Drive levels are staged without being shown; the single
                    // UpdateProgressLEDPattern after the loop makes the whole bar change at once.
                    m_dspController.SetProgressLEDDriveLevel(ledNumber, amount, false);
                    m_lastPattern[ledNumber] = amount;
                }
                m_dspController.UpdateProgressLEDPattern();
            }
        }

        /// <summary>
        /// Causes the LEDs to quickly flash a certain number of times.  Then returns the display to the previous pattern.
        /// </summary>
        /// <param name="numFlashes">The number of flashes to do.</param>
        public void FlashLEDs(int numFlashes)
        {
            lock (m_syncObj)
            {
                // Copied before flashing, because Clear and SetAllToFullBrightness overwrite
                // m_lastPattern.
                var oldPattern = (ushort[])m_lastPattern.Clone();
                try
                {
                    Clear();
                    // Each flash takes 350 ms while holding the lock, so progress updates from
                    // other threads wait until the flashing ends.
                    for (int flashIndex = 0; flashIndex < numFlashes; ++flashIndex)
                    {
                        SetAllToFullBrightness();
                        Thread.Sleep(175);
                        Clear();
                        Thread.Sleep(175);
                    }
                }
                finally
                {
                    // restore to the old pattern
                    for (byte ledIndex = 0; ledIndex < oldPattern.Length; ++ledIndex)
                        m_dspController.SetProgressLEDDriveLevel(ledIndex, oldPattern[ledIndex], false);
                    // The finally block restores the pattern even if a flash step throws.
                    m_lastPattern = oldPattern;
                    m_dspController.UpdateProgressLEDPattern();
                }
            }
        }

        #endregion

        #region protected/private methods

        public override void Clear() => SetAllToBrightness(m_idleBrightnessLevel);
        private void SetAllToFullBrightness() => SetAllToBrightness(m_activeBrightnessLevel);
        private void SetAllToBrightness(ushort brightness)
        {
            // The byte loop index is enough only while the pattern has fewer than 256 LEDs.
            for (byte ledIndex = 0; ledIndex < m_lastPattern.Length; ++ledIndex)
            {
                m_dspController.SetProgressLEDDriveLevel(ledIndex, brightness, false);
                m_lastPattern[ledIndex] = brightness;
            }
            m_dspController.UpdateProgressLEDPattern();
        }

        public override void Configure()
        {
            m_dspController.ProgressLEDCircuitConfiguration = ProgressDisplayUtils.SetCurrentGain(m_configuration, m_currentGain);
            // Leaves every LED at idle brightness after the circuit is configured.
            Clear();
        }

        public override void Shutdown()
        {
            // Zero drive level turns the LEDs off, unlike Clear, which leaves them at idle
            // brightness.
            SetAllToBrightness(0);
        }

        #endregion

        #region IMangoSerializable Members

        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, StringTable.Get(-524034389));
            ser.Serialize(m_idleBrightnessLevel, StringTable.Get(-524042043));
            ser.Serialize(m_activeBrightnessLevel, StringTable.Get(-524042032));
        }

        public virtual void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<int>(StringTable.Get(-524034389));
            // Only version 1 is read; any other version throws rather than leaving the brightness
            // levels partly loaded.
            if (version == 1)
            {
                m_idleBrightnessLevel = ser.Deserialize<ushort>(StringTable.Get(-524042043));
                m_activeBrightnessLevel = ser.Deserialize<ushort>(StringTable.Get(-524042032));
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, version, StringTable.Get(-524042183));
        }

        #endregion
    }
}
