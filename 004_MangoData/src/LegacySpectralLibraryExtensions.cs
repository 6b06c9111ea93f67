/*
 * Splits a sorted wavelength list into runs that share a constant step. A single wavelength forms
 * one group. Lists of four or fewer with uneven steps become one group per wavelength.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data {
    public static class LegacySpectralLibraryExtensions {

        //Returns groups of (arithmetic) wavelengths.
        public static IEnumerable<float[]> GroupWavelengths(this float[] wavelengths) {
            var retVal = new List<float[]>();
            var cur = new List<float>();
            if (wavelengths.Length == 0) return retVal;
            if (wavelengths.Length == 1) {
                cur.Add(wavelengths[0]);
                retVal.Add(cur.ToArray());
                return retVal;
            }
            // Exact float equality is used, so steps must match bit for bit.
            var delta = wavelengths[1] - wavelengths[0];
            // With four or fewer values every step must be equal, or nothing is grouped.
            if (wavelengths.Length <= 4) //This is a small number of wavelengths, too few to say anything.
                for (var i = 2; i < wavelengths.Length; i++) {
                    if (wavelengths[i] - wavelengths[i - 1] != delta) //There is no meaningful progression.
                        return wavelengths.Select(w => new[] { w });
                }

            for (var i = 0; i < wavelengths.Length; i++) {
                if (cur.Count == 0 || wavelengths[i] - cur[cur.Count - 1] == delta) {
                    cur.Add(wavelengths[i]);
                    continue;
                }
                retVal.Add(cur.ToArray());
                // The step is reset from the next pair. For 500, 510, 520, 600 and 610, the run
                // 500 to 520 closes at 600, the new step is 10, and 600 and 610 form a second
                // group.
                if (i + 1 < wavelengths.Length) delta = wavelengths[i + 1] - wavelengths[i];
                cur = new List<float> { wavelengths[i] };
            }
            retVal.Add(cur.ToArray());

            return retVal;
        }
    }
}
