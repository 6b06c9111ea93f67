using System.Collections.Generic;
using System.Text;
using Prinera.Fluidics;

namespace Lego.Widgets
{
    /// <summary>
    /// The bottle check of the preflight routine: each supply bottle on the weight station must
    /// hold more than the run will draw from it. The liquid in a bottle is its net weight (grams)
    /// over the liquid's density.
    /// </summary>
    public class BottleStatus
    {
        private readonly IInstrument m_instrument;
        private readonly IDictionary<ReagentBottle, double> m_mlRequired;

        public BottleStatus(IInstrument instrument, IDictionary<ReagentBottle, double> mlRequired)
        {
            m_instrument = instrument;
            m_mlRequired = mlRequired;
        }

        /// <summary>
        /// One line per bottle that was short at the last check; empty after a passing check.
        /// </summary>
        public string FailureReasons { get; private set; } = string.Empty;

        public bool CheckBottles()
        {
            var reasons = new StringBuilder();
            foreach (KeyValuePair<ReagentBottle, double> required in m_mlRequired)
            {
                double availableMl = m_instrument.NetWeight(required.Key) / required.Key.DensityInGramsPerCm3;
                if (availableMl <= required.Value)
                {
                    reasons.AppendLine($"{required.Key.Name}: {availableMl:0} mL available, {required.Value:0} mL needed.");
                }
            }

            FailureReasons = reasons.ToString();
            return reasons.Length == 0;
        }
    }
}
