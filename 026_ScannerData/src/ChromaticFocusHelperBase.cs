using System.Linq;
using FenteRia;
using Mango;
using Mango.Data;

namespace Scanner.Data
{
    /// <summary>
    /// A base class that helps implementing FocusCorrectionWavelength from
    /// the IChromaticFocusHelper interface.  Moving these implementations from
    /// to this class will help make the Scanner code appear a lot closer to its Batch
    /// counterpart, which may invest a lot more effort into actually implementing these.
    /// </summary>
    public abstract class ChromaticFocusHelperBase : IChromaticFocusHelper
    {

        public abstract double ChromaticCorrection(Mango.Data.Objective o, double wavelength);

        /// <summary>
        /// Determines the best wavelength to use for updating (not finding) the z focus.
        /// </summary>
        public float FocusCorrectionWavelength(Scanner.Acquisition.IVectorizedSlideScanner scanner, Protocol p)
        {
            // Uses the protocol's own imaging mode and focus band, so a scan reproduces the
            // protocol's choice.
            return FocusCorrectionWavelength(scanner, p.ImagingMode, p.ScanFocusBand);
        }

        /// <summary>
        /// Determines the best wavelength to use for updating (not finding) the z focus 
        /// given an arbitory imaging mode and focus band (used for loading old scan data)
        /// </summary>
        /// <param name="scanner">scanner to use</param>
        /// <param name="imagingMode">the imaging mode</param>
        /// <param name="focusFilterID">the scan focus ID</param>
        public float FocusCorrectionWavelength(Scanner.Acquisition.IVectorizedSlideScanner scanner, Mango.Data.EImagingMode imagingMode, string focusFilterID)
        {
            // Only used in the non-color branch; the color path returns before it is set.
            int msi=0;
            if (imagingMode == EImagingMode.im_Brightfield)
            {  
                // In color mode the focus filter ID is a color name rather than an excited-filter
                // ID.
                var w=DataUtilitiesBase.GetColorByName(focusFilterID);
                    return getColorWavelength(w);
            }
            else
            {
                // The filter ID must resolve against this scanner's filters; for old scan data the
                // filter must still exist on it.
                Mango.Data.ExcitedFilterPair focus=DataExtensionHelper.GetExcitedFilterByID(scanner, focusFilterID);
                // The true argument is passed through to the default MSI index lookup for this
                // filter pair.
                msi = DataExtensionHelper.DefaultMsiIndex(focus, true);
                // The home wavelength of the segment at that MSI index becomes the focus
                // wavelength.
                return new SpectralSegmentRules(focus, msi, false).HomeWavelength;
            }

        }


        private float getColorWavelength(Dralaren.Acquisition.ColorWheelColor color)
        {
            switch (color)
            {
                // Fixed nominal wavelengths in nm: green 550, red 620, blue 450.
                case Dralaren.Acquisition.ColorWheelColor.Green: return 550;
                case Dralaren.Acquisition.ColorWheelColor.Red: return 620;
                case Dralaren.Acquisition.ColorWheelColor.Blue: return 450;
                default:
                    // Any other wheel color, including ones added to the enum later, throws rather
                    // than guessing a wavelength.
                    throw EnumUtils.UnrecognizedException(color, "Unknown color type");
            }
        }
        

    }
}
