/*
 * Extension methods that list and choose acquisition resolutions for a scanner. The FL list pairs
 * each of the 10x and 20x objectives with third arguments 2 and 1. The BF list looks objectives up
 * by name in ScopeInfo and uses 1 only. Every default uses the 10x objective with 1, and the BF
 * MSI default simply returns the BF scan default.
 */
using System.Collections.Generic;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Hardware
{
    public static partial class LegoResolutionHelper
    {
        public static IEnumerable<AcqResolution> GetAvailableFLAcqResolutions(this ILegoSlideScanner scanner)
        {
            var retval = new List<AcqResolution>();
            // Yields four entries in order: 10x with 2, 10x with 1, 20x with 2, 20x with 1.
            foreach (var o in new List<Objective> { scanner.Get10xObjective(), scanner.Get20xObjective() })
            {
                retval.Add(new AcqResolution(o.Name, o.NominalMag, 2));
                retval.Add(new AcqResolution(o.Name, o.NominalMag, 1));
            }
            return retval;
        }

        public static AcqResolution GetDefaultFLScanResolution(this ILegoSlideScanner scanner)
        {
            var obj = scanner.Get10xObjective();
            return new AcqResolution(obj.Name, obj.NominalMag, 1);
        }

        public static AcqResolution GetDefaultFLMsiResolution(this ILegoSlideScanner scanner)
        {
            var obj = scanner.Get10xObjective();
            return new AcqResolution(obj.Name, obj.NominalMag, 1);
        }

        public static IEnumerable<AcqResolution> GetAvailableBFAcqResolutions(this ILegoSlideScanner scanner)
        {
            // Unlike the FL methods, this looks objectives up by name rather than through
            // Get10xObjective.
            var obj10X = scanner.ScopeInfo.GetObjectiveByName(Objective10XName);
            var obj20x = scanner.ScopeInfo.GetObjectiveByName(Objective20XName);
            return new List<AcqResolution>()
            {
                new AcqResolution(obj10X.Name, obj10X.NominalMag, 1),
                new AcqResolution(obj20x.Name, obj20x.NominalMag, 1)
            };
        }

        public static AcqResolution GetDefaultBFScanResolution(this ILegoSlideScanner scanner)
        {
            return new AcqResolution(scanner.Get10xObjective().Name, scanner.Get10xObjective().NominalMag, 1);
        }

        public static AcqResolution GetDefaultBFMsiResolution(this ILegoSlideScanner scanner)
        {
            // Changing the BF scan default therefore also changes the BF MSI default.
            return GetDefaultBFScanResolution(scanner);
        }
    }
}
