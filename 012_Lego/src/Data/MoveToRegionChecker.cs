/*
 * Decides whether a move needs magnification reset, based only on the current objective; the
 * region index is ignored.
 */
using Scanner.Data;

namespace Lego.Data
{
    /// <summary>
    /// Prevents high magnification from being used.
    /// </summary>
    public class MoveToRegionChecker : Scanner.Data.MoveToRegionChecker
    {
        public MoveToRegionChecker(Scanner.Acquisition.IVectorizedSlideScanner scanner) : base(scanner) { }

        public override MoveToRegionAction GetActionforMoveTo(int regionIndex)
        {
            // No objective, or one at 10x or below, needs no action; for example a 20x objective
            // yields ResetMagnification.
            if (this.m_scanner.ScopeInfo.CurrentObjective == null
                || this.m_scanner.ScopeInfo.CurrentObjective.NominalMag <= 10)
                return MoveToRegionAction.None;
            else
                return MoveToRegionAction.ResetMagnification;
        }
    }
}
