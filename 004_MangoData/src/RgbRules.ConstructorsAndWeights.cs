namespace Mango.Data
{
    public partial class EqualRgbRules
    {
        /// <summary>Rules that split the bands into three equal wavelength ranges for blue, green and red.</summary>
        public EqualRgbRules() : base("Equal RGB") { }

        /// <summary>Monochrome data: every band feeds red, green and blue equally (each channel's
        /// weights sum to 1).</summary>
        private static double[,] getMonochromeWeights(uint numBands)
        {
            var weights = new double[3, numBands];
            for (int rgb = 0; rgb < 3; rgb++)
                for (int b = 0; b < numBands; b++)
                    weights[rgb, b] = 1.0 / numBands;
            return weights;
        }
    }

    public partial class HumanEyeRgbRules
    {
        /// <summary>Rules that weight the bands by the colour response of the human eye.</summary>
        public HumanEyeRgbRules() : base("Human Eye") { }
    }
}
