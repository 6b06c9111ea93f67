/*
 * Builds the command-line arguments for an image-registration post-processing run: the image,
 * reference and output paths, and the band to register on. Band subtraction is added only for a
 * nonzero amount.
 */
namespace Lego.Core
{
    public class RegisterPostProcessingTask : PostProcessingTaskBase
    {
        public RegisterPostProcessingTask(string refPath, string imPath, string toPath,
            string registerBand,
            double subtractAmount, string[] subtractBands,
            string execPath = null)
            : base(execPath, "Registering Images", "Registering acquisition images.",
            "Overlaying acquisiton images to a reference image by registering to a particular band.")
        {
            UpdateEstimatedRunTime(600);

            m_args.Add("-register");
            m_args.Add(QuoteEncapsulate(imPath));
            m_args.Add("-r");
            m_args.Add(QuoteEncapsulate(refPath));

            m_args.Add("-o");
            m_args.Add(QuoteEncapsulate(toPath));
            m_args.Add("-rb");
            m_args.Add(QuoteEncapsulate(registerBand));

            // With an amount of 1.5 and bands A and B this appends -sub, -subamt, "1.50", then
            // both quoted bands. Here subtractBands must not be null, or the foreach throws.
            if (subtractAmount != 0)
            {
                m_args.Add("-sub");
                m_args.Add("-subamt");
                m_args.Add(subtractAmount.ToString("F2"));
                foreach (string band in subtractBands)
                    m_args.Add(QuoteEncapsulate(band));
            }
        }
    }
}
