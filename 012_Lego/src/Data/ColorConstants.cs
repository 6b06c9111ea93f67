namespace Lego.Data
{
    public static class ColorConstants
    {
        /// <summary>Channel (dye) names of the fluorescence filters.</summary>
        public static class OmFilterFactory
        {
            public const string Fitc = FilterInfo.FITC;
            public const string AF488 = "AF488";
            public const string AF546 = "AF546";
            public const string AF647 = "AF647";
            public const string AF750 = FilterInfo.AF750;
        }
    }
}
