/*
 * Holds a slide's sample overview image, label image, label text and a slide-present flag, all set
 * only in the constructor and exposed read-only.
 */
using Mango.Data;

namespace Lego.Acquisition
{
    public class SlideOverview
    {
        /// <summary>
        /// The slide-present flag defaults to true when omitted; none of the arguments is checked
        /// for null.
        /// </summary>
        public SlideOverview(RgbImageWithExtent label, RgbImageWithExtent sample, string labelText, bool slidePresent = true)
        {
            sampleBfOverview = sample;
            _label = label;
            _slidePresent = slidePresent;
            _identifierText = labelText;
        }

        public RgbImageWithExtent SampleBfOverview
        {
            get { return sampleBfOverview; }
        }
        private RgbImageWithExtent sampleBfOverview;

        public RgbImageWithExtent Label
        {
            get { return _label; }
        }
        private RgbImageWithExtent _label;


        public bool SlidePresent
        {
            get { return _slidePresent; }
        }
        private bool _slidePresent;

        public string IdentifierText
        {
            get { return _identifierText; }
        }
        private string _identifierText;
    }
}
