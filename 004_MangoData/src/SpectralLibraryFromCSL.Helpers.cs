using System.Linq;

namespace Mango.Data
{
  public partial class SpectralLibraryFromCSL
  {
    /// <summary>For the serializer.</summary>
    protected SpectralLibraryFromCSL() { }

    /// <summary>Key under which version 1 files stored the element array.</summary>
    const string SpectralLibKey = "SpectralLibrary";

    /// <summary>True for the nominal blue, green, red wavelengths that RGB images are given.</summary>
    static bool WavelengthsAreRGB(float[] wavelengths)
    {
      return wavelengths != null && wavelengths.SequenceEqual(CubeReader.HumanBGRSpectra);
    }
  }
}
