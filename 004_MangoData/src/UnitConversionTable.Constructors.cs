using Cyvirel.ImageMath;

namespace Mango.Data
{
    public partial class UnitConversionTable
    {
        /// <summary>A table holding a single conversion, to the given units.</summary>
        public UnitConversionTable(EPixelUnitType units, ILinearScaleInfo<double> conversion) : this()
        {
            this[units] = conversion;
        }
    }
}
