using FenteRia;

using Mango.Data;

namespace Lego.Data
{
    /// <summary>
    /// Definitions of fixed image positions on FocusTarget slides 
    /// </summary>
    public static class GridSlideInfo
    {

        //p4006 locations - these are not relative to the label, but are in absolute position
        public static SizeD CheckerBoard1Location { get { return new SizeD(15500, 40000); } }
        /// <summary>
        /// These are absolute stage positions, not offsets from the label.
        /// </summary>
        public static SizeD CheckerBoard2Location { get { return new SizeD(12000, 40000); } }
        public static SizeD CheckerBoard3Location { get { return new SizeD(7500, 40000); } }
        public static SizeD CheckerBoard4Location { get { return new SizeD(8000, 27000); } }
        public static SizeD CrossHairSmallLocation { get { return new SizeD(19000, 40000); } }
        public static SizeD CrossHairLargeLocation { get { return new SizeD(18000, 27000); } }
    }
}
