using Acapella;
using FenteRia;
using Dralaren.Acquisition;

namespace Lego.Acquisition
{
    public partial class SlideScanAcquirer
    {
        /// <summary>Slide scan with the scanner's LED power and no extra focus search depth, as the Codex scan.</summary>
        public SlideScanAcquirer(ILegoSlideScanner scanner, AcapellaEngine engine, ArrayPool<byte> arrayPool)
            : base(scanner, engine, FLPowerSelection.eNoAPF, 0.0, arrayPool, "SlideScanAcquirer", "Acquires a slide scan.")
        {
        }
    }
}
