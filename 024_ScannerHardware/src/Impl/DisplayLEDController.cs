using System;

using Scanner.Hardware.Communication;

namespace Scanner.Hardware.Impl
{
    public abstract class DisplayLEDController<T> : IAcceptCommandProcessor, IInstrumentDisplay where T : DspController
    {
        protected DisplayLEDDriveSettings m_configuration = DisplayLEDDriveSettings.PWMUses12BitResolution; // Default: 12-bit PWM
        protected byte m_currentGain = 63; // Default: max gain
        protected T m_dspController;

        protected DisplayLEDController() { }

        /// <summary>
        /// Example at the low range with gain 63: base = 34.44/10000 = 0.003444, step = base/21 =
        /// 0.000164, so the result is 1000 * (0.003444 + 63 * 0.000164) = 13.776 mA.
        /// </summary>
        protected float OutputCurrentmA
        {
            get
            {
                // Bases are 98.4 or 34.44 divided by 10000, and each gain step is base/21, so gain
                // 21 doubles the base and gain 63 gives four times the base.
                float baseCurrentMilliAmp = ((m_configuration & DisplayLEDDriveSettings.HighCurrentGainRange) == DisplayLEDDriveSettings.HighCurrentGainRange ? 98.4f : 34.44f) / 10000;
                float gainResolution = baseCurrentMilliAmp / 21.0f;
                float currentmA = gainResolution * m_currentGain;
                return 1000.0f * (baseCurrentMilliAmp + currentmA);
            }
            // Note: relies on the DSP default being PWMUses12BitResolution
            set
            {
                // The Display board has a PWM driver that reduces the brightness of the LEDs when required (ease thermal load on the optics)
                // The intensity of the LEDs is set in two parts: Current limitting resistor values, and current PWM value within the LED driver chips
                // There are 64 intensity steps available in total when combining the PWM and Resistor values into one control loop.
                //   The 12-bit PWM range is from 0 to 2880 (12-bit DSP: 2880/4096 * 63 = 44) so the upper 20 steps are based on PWM value
                //   the PWM value is managed by the DSP within the steps required for the bit resolution, and is only of interest at zero gain
                // The current limiting resistor value (aka gain) lies in the lower 44 steps
                // The 64 gain steps range between a base level of 35mA or 96mA depending on the value of the gain resistor
                //   in either case the max operating current is 1.3A

                uint gain35mA = OutputCurrentToLedGainRaw(DisplayLEDDriveSettings.Drive1Point8V, value);
                // If the gain can be represented with the 35mA resistors set that up, and return.
                if (gain35mA <= 0x3F)
                {
                    m_currentGain = (byte)gain35mA;
                    m_configuration &= ~DisplayLEDDriveSettings.HighCurrentGainRange;
                    return;
                }

                // The raw gain is range checked before the cast to byte, so it cannot wrap
                // around and pass the 0x3F test.
                uint gain90mA = OutputCurrentToLedGainRaw(DisplayLEDDriveSettings.HighCurrentGainRange, value);
                if (gain90mA > 0x3F)
                    throw new ArgumentException("Display LED current is above maximum value");

                m_currentGain = (byte)gain90mA;
                m_configuration |= DisplayLEDDriveSettings.HighCurrentGainRange;
            }
        }

        private uint OutputCurrentToLedGainRaw(DisplayLEDDriveSettings end_setting, float output_current_mA)
        {
            // Calculate 35mA or 90mA from the range of gain values

            float baseCurrentMilliAmp = ((end_setting & DisplayLEDDriveSettings.HighCurrentGainRange) == DisplayLEDDriveSettings.HighCurrentGainRange ? 98.4f : 34.44f) / 10000;
            float gainResolution = baseCurrentMilliAmp / 21.0f;
            // Currents below the base give a negative quotient, which is clamped to zero
            // before the conversion to uint, since that conversion of a negative float is
            // not defined.
            return (uint)Math.Max(0.0f, ((output_current_mA / 1000.0f) - baseCurrentMilliAmp) / gainResolution);
        }
        
        public void AttachConnection(DspController dsp)
        {
            // This throws InvalidCastException if the controller is not a T.
            m_dspController = (T)dsp;
        }

        public abstract void Shutdown();
        public abstract void Clear();
        public abstract void Configure();
    }    
}
