/*
 * Declares an objective's chromatic correction at a given wavelength, plus a scanner's
 * focus-correction wavelength, chosen either by protocol or by imaging mode and filter ID.
 */
using Mango.Data;
using Scanner.Acquisition;

namespace Scanner.Data
{
    public interface IChromaticFocusHelper
    {
        double ChromaticCorrection(Objective o, double wavelength);

        float FocusCorrectionWavelength(IVectorizedSlideScanner scanner, Protocol p);

        float FocusCorrectionWavelength(IVectorizedSlideScanner scanner, EImagingMode mode, string focusFilterID);
    }
}
