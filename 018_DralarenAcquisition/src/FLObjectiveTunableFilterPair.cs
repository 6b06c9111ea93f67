/*
 * Pairs an objective with a flag for whether the tunable filter is engaged, and gives the pair a
 * display label made from both.
 */
using Mango.Data;

namespace Dralaren.Acquisition
{
    public class FLObjectiveTunableFilterPair : IObjectiveTunableFilterPair
    {
        public Objective Objective { get; private set; }
        public bool TunableFilterEngaged { get; private set; }

        public FLObjectiveTunableFilterPair(Objective objective, bool tunableFilterEngaged)
        {
            Objective = objective;
            TunableFilterEngaged = tunableFilterEngaged;
        }
        public string DisplayName
        {
            get
            {
                string depolarizerStr = this.TunableFilterEngaged ? "(depolarized)" : "(not depolarized)";
                // Example: an objective shown as "X" with the filter engaged gives "X
                // (depolarized)", and without it gives "X (not depolarized)".
                return string.Format("{0} {1}", Objective.DisplayName, depolarizerStr); //-V3067
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

    }
}
