/*
 * Gives the focus offset between green and another wavelength for the supported objectives by
 * interpolating a per-objective table over four wavelengths. One objective needs no correction,
 * and unknown names throw.
 */
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Lego.Data
{
  public class ChromaticFocusHelper : ChromaticFocusHelperBase
  {
    /// <summary>
    /// Wavelengths in nm, in ascending order; each y table holds one offset per entry, starting at
    /// 0 for 522 nm.
    /// </summary>
    readonly double[] m_xChromaticWavelength = new double[] { 522.0, 540.0, 660.0, 778.0 };
    readonly double[] m_y4X = new double[] { 0.0, -65.0, -65.0, -69.0 };
    readonly double[] m_y10X = new double[] { 0.0, -61.0, -60.0, -64.0 };
    readonly double[] m_y20X = new double[] { 0.0, -64.0, -63.0, -67.0 }; 

    /// <summary>
    /// Returns the delta in perpendicular motor steps (from focus) between in-focus (Green) and PPSF
    /// </summary>
    public override double ChromaticCorrection(Objective o, double wavelength)
    {
      var name = o.Name;
      if (name == TextLookup.GetKeyString(-824910289))
        return 0;
      if (name == TextLookup.GetKeyString(-824910248))
        return InterpolateAscendingX.Linear(m_xChromaticWavelength, m_y4X, wavelength);
      if (name == TextLookup.GetKeyString(-824910270))
        return InterpolateAscendingX.Linear(m_xChromaticWavelength, m_y10X, wavelength);
      if (name == TextLookup.GetKeyString(-824910260))
        return InterpolateAscendingX.Linear(m_xChromaticWavelength, m_y20X, wavelength);
      throw new System.ArgumentException(TextLookup.GetKeyString(-824910215) + name + TextLookup.GetKeyString(-824910230));
    }
  }
}
