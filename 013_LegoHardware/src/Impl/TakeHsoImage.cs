/*
 * Static helpers supply the HSO filter's ID string and a resolution. The string is built from
 * FilterInfo.HSO_FILTER with 0 as the second argument. The resolution uses the objective found by
 * ConfigHelperBase.HsoObjectiveNumber, with 1.
 */
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using Mango.Data;
using Lego.Data;

namespace Lego.Hardware.Impl
{
    //===========================
    //TakeHsoImage definition
    //===========================
    internal partial class TakeHsoImage : TakeFluorescentZSeries
    {
        //===========================
        //GetHsoFilterString
        //===========================
        private static string GetHsoFilterString()
        {
            return new ExcitedFilterPair(Lego.Data.FilterInfo.HSO_FILTER,
                0).IDString;
        }

        //===========================
        //GetHsoResolution
        //===========================
        private static AcqResolution GetHsoResolution(LegoSlideScanner scanner)
        {
            // GetObjectiveByName is given the objective number setting as its name argument.
            return new AcqResolution(scanner.ScopeInfo.GetObjectiveByName(
                ConfigHelperBase.HsoObjectiveNumber), 1);
        }
    }
}
