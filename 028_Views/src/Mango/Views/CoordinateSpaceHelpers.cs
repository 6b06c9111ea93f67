/*
 * Extension methods giving a CoordinateSpace's unit labels as a pair: the current space's label
 * first, the other space's second, with every value other than Microns treated as pixels.
 */
using FenteRia;
using Mango.Data;

namespace Mango.Views {
    public static class CoordinateSpaceHelpers {
        internal static Pair<string, string> GetUnitLabels(this CoordinateSpace s) {
            if (s == CoordinateSpace.Microns) {
                return new Pair<string, string>("μm", "px");
            }
            return new Pair<string, string>("px", "μm");
        }

        /// <summary>
        /// Differs from GetUnitLabels only in using the squared-pixel label for pixels.
        /// </summary>
        internal static Pair<string, string> GetAltUnitLabels(this CoordinateSpace s) {
            if (s == CoordinateSpace.Microns) {
                return new Pair<string, string>("μm", "px²");
            }
            return new Pair<string, string>("px²", "μm");
        }

        internal static Pair<string, string> GetScaleUnitLabels(this CoordinateSpace s) {
            if (s == CoordinateSpace.Microns) {
                return new Pair<string, string>("Microns", "Pixels");
            }
            return new Pair<string, string>("Pixels", "Microns");
        }
    }
}
