using Scanner.Data;
using Lego.Data;

namespace Lego.Core
{
    /// <summary>
    /// This is an abstract base class for Post Processing Tasks that make use of saturation protection (reference intensity scaling).
    /// </summary>
    public abstract class PostProcessingTaskWithScaling : PostProcessingTaskBase
    {
        protected PostProcessingTaskWithScaling(string execPath, string taskName, string taskDescription, string details)
            : base(execPath, taskName, taskDescription, details)
        {
        }

        /// <summary>
        /// Ensures proper inclusion or exclusion of saturation protection arguments in processing task command line.
        /// </summary>
        /// <param name="scaleValue">Integer scaling value.</param>
        /// <param name="satProtectType">Saturation protection type.</param>
        protected void HandleSaturationProtection(int scaleValue, SaturationProtectionType satProtectType)
        {
            // Fixed-exposure live scaling bypasses the percentile and scale-value arguments
            // entirely; only the unsafe-maximum flag is emitted, so scaleValue is ignored for this
            // type.
            if (satProtectType == SaturationProtectionType.LiveReferenceScalingFixedExposure)
            {
                AddSaturationValueUnsafeMaximum();
            }
            else
            {
                AddSaturationProtection(scaleValue, satProtectType);
            }
        }

        private void AddSaturationProtection(int scaleValue, SaturationProtectionType satProtectType)
        {
            if (ProtocolHelpers.UseSaturationProtection(satProtectType))
            {
                // Plain live scaling passes a marker percentile of 0.00; relative scaling takes
                // the configured marker quantile.
                double markerPercentile = ((satProtectType == SaturationProtectionType.LiveReferenceScaling) ? 0.0:
                    ConfigHelper.PostProcessingMarkerQuantile);
                
                double nucPercentile   = ConfigHelper.PostProcessingNuclearQuantile;
                byte   scaleToValue    = ConfigHelper.PostProcessingMapTarget;

                // The flag order leaves "-p" last so the scale value appended after the if/else
                // becomes its operand; for "-e" the same value follows instead. Example: 0.00,
                // 0.99, 255, 40 gives "-m 0.00 -n 0.99 -s 255 -p 40".
                m_args.Add("-m");
                // The "0.00" format rounds to two decimals, so a quantile of 0.995 is passed as
                // "1.00" and finer values are lost.
                m_args.Add(markerPercentile.ToString("0.00"));
                m_args.Add("-n");
                m_args.Add(nucPercentile.ToString("0.00"));
                m_args.Add("-s");
                m_args.Add(scaleToValue.ToString());
                m_args.Add("-p");
            }
            else
            {
                m_args.Add("-e");
            }
            m_args.Add(scaleValue.ToString());
        }

        private void AddSaturationValueUnsafeMaximum()
        {
            // Fixed Exposure protection requires additional argument
            m_args.Add("--saturation-value-unsafe-maximum");
        }
    }
}
