/*
 * Produces display labels for objectives from twice their nominal magnification. A doubled value
 * of exactly 8 is labelled with the "16x" overview string. The progress-page variant then swaps
 * any "16x" text for "Overview FL".
 */
using FenteRia;
using Dralaren.Acquisition;
using System;

namespace Scanner.Data
{
    public static class FLObjectiveNameUtils
    {
        internal static string resForObjOverview = "16x";

        public static string GetDescription(IObjectiveTunableFilterPair pair)
        {
            string tunableFilterInfo =
                           pair.TunableFilterEngaged ? " with filter" : " no filter";
            string objectiveRes = GetResolution(pair.Objective);

            return string.Format("Nikon Eclipse Ti, {0}, {1}", objectiveRes, tunableFilterInfo);
        }

        /// <summary>
        /// Replaces the overview objective resolution with "Overview FL" in the details of the acq-progress page.
        /// </summary>
        public static string GetFLReferencesAcqProgressRes(Mango.Data.Objective objective)
        {
            string res = GetResolution(objective);
            // This is a substring test, so a doubled magnification of 16 also yields "16x" and is
            // renamed the same way.
            if (res.Contains(resForObjOverview))
            {
                res = res.Replace(resForObjOverview, "Overview FL");
            }

            return res;
        }

        public static string GetResolution(Mango.Data.Objective objective)
        {
            int magValue = GetMagValue(objective);
            if (magValue != 8)
                return string.Format("{0}x", magValue);
            else
                return resForObjOverview;
        }

        private static int GetMagValue(Mango.Data.Objective Objective)
        {
            // The cast truncates the doubled value: a nominal 4 gives 8, which becomes the
            // overview label, and a nominal 10 gives 20, shown as "20x".
            return (int)(Objective.NominalMag * 2);
        }
    }
}
