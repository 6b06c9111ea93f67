/*
 * Holds four public, mutable settings fields with default values that callers can change.
 */
using System;

namespace Mango.Data
{
    public class AdaptLibraryParameters
    {
        public int Iterations = 3;
        public Single IgnoreBright = 0.0005f;
        public Single NormalizedThresholdSignal = 0.05f;
        public Single IncludeMaxPopulation = 0.98f;
    }
}
