using System;
using FenteRia;
using Mango.Data;

namespace Lego.Data
{
    public partial class DataUtilities
    {
        /// <summary>Version of this build, read once from the Lego assembly.</summary>
        private static readonly Lazy<VersionInfo> GeneratedVersionInfo =
            new Lazy<VersionInfo>(() => new VersionInfo(AssemblyUtil.AssemblyVersion(typeof(DataUtilities).Assembly)));

        private sealed class VersionInfo
        {
            public VersionInfo(string version) { Version = version; }
            public string Version { get; }
        }

        /// <summary>
        /// The narrow brightfield band (one plane each for the blue, green and red colour planes)
        /// that BFMsiRules adds to the brightfield filter when the filter lacks it. Made once; the
        /// same band is returned after that.
        /// </summary>
        private static Band GetDefaultFilterBand()
        {
            if (DefaultFilterBand == null)
            {
                DefaultFilterBand = new Band(540.0f,
                    new WavelengthGroup(BrightfieldReferenceTunableFilterBandwidth, new float[] { 460.0f, 540.0f, 620.0f }),
                    AutoExposeType.Manual, "Brightfield_Narrow", true);
            }
            return DefaultFilterBand;
        }
    }
}
