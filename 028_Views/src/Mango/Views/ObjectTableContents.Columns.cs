using Cyvirel.ImageMath;

namespace Mango.Views
{
    /// <summary>
    /// The row properties of the object table. Each property is named by the index label its
    /// column is built with (ViewText and the component labels "Min0", "Mean0", ...), and reads
    /// its value from the row's statistics provider.
    /// </summary>
    internal abstract partial class ObjectTableContents
    {
        protected ObjectTableContents(StatisticNameProvider statistics, SharedRowData data)
            : base(data)
        {
            Statistics = statistics;
        }

        protected StatisticNameProvider Statistics { get; private set; }

        public string Class => Statistics.GetContainingClassName();
        public string ID => Statistics.GetRegionIdName();
        public string Col_CellCount => Statistics.GetCellCount();
        public string Col_GlobalArea => Statistics.GetTissueArea();
        public string Col_Density => Statistics.GetDensity();

        public string PositionX => Statistics.GetPositionX();
        public string PositionY => Statistics.GetPositionY();
        public string ProcessRegionId => Statistics.GetProcessRegionId();
        public string DistanceToProcessRegionEdge => Statistics.GetDistanceToProcessRegionEdge();
        public string CategoryRegionId => Statistics.GetCategoryRegionId();
        public string DistanceToCategoryRegionEdge => Statistics.GetDistanceToCategoryRegionEdge();

        public string AreaPixels => Statistics.GetAreaString();
        public string AreaInPercent => Statistics.GetAreaInPercent();
        public string Compactness => Statistics.GetCompactness();
        public string MajorAxis => Statistics.GetMajorAxis();
        public string MinorAxis => Statistics.GetMinorAxis();
        public string AxisRatio => Statistics.GetAxisRatio();

        private string Component(STAT stat, int id)
        {
            return SharedData != null && SharedData.IdToComponent.ContainsKey(id) ? Statistics.FormatStatistic(stat, id) : string.Empty;
        }

        public string Min0 => Component(STAT.MIN, 0);
        public string Min1 => Component(STAT.MIN, 1);
        public string Min2 => Component(STAT.MIN, 2);
        public string Min3 => Component(STAT.MIN, 3);
        public string Min4 => Component(STAT.MIN, 4);
        public string Min5 => Component(STAT.MIN, 5);
        public string Min6 => Component(STAT.MIN, 6);
        public string Min7 => Component(STAT.MIN, 7);
        public string Min8 => Component(STAT.MIN, 8);
        public string Min9 => Component(STAT.MIN, 9);
        public string Min10 => Component(STAT.MIN, 10);
        public string Min11 => Component(STAT.MIN, 11);
        public string Min12 => Component(STAT.MIN, 12);
        public string Min13 => Component(STAT.MIN, 13);
        public string Min14 => Component(STAT.MIN, 14);
        public string Min15 => Component(STAT.MIN, 15);
        public string Min16 => Component(STAT.MIN, 16);
        public string Min17 => Component(STAT.MIN, 17);
        public string Min18 => Component(STAT.MIN, 18);
        public string Min19 => Component(STAT.MIN, 19);
        public string Min20 => Component(STAT.MIN, 20);
        public string Min21 => Component(STAT.MIN, 21);
        public string Min22 => Component(STAT.MIN, 22);
        public string Min23 => Component(STAT.MIN, 23);
        public string Min24 => Component(STAT.MIN, 24);
        public string Min25 => Component(STAT.MIN, 25);
        public string Min26 => Component(STAT.MIN, 26);
        public string Min27 => Component(STAT.MIN, 27);
        public string Min28 => Component(STAT.MIN, 28);
        public string Min29 => Component(STAT.MIN, 29);
        public string Min30 => Component(STAT.MIN, 30);
        public string Min31 => Component(STAT.MIN, 31);
        public string Min32 => Component(STAT.MIN, 32);
        public string Min33 => Component(STAT.MIN, 33);
        public string Min34 => Component(STAT.MIN, 34);
        public string Min35 => Component(STAT.MIN, 35);
        public string Min36 => Component(STAT.MIN, 36);
        public string Min37 => Component(STAT.MIN, 37);
        public string Min38 => Component(STAT.MIN, 38);
        public string Min39 => Component(STAT.MIN, 39);
        public string Min40 => Component(STAT.MIN, 40);
        public string Min41 => Component(STAT.MIN, 41);
        public string Min42 => Component(STAT.MIN, 42);
        public string Min43 => Component(STAT.MIN, 43);
        public string Min44 => Component(STAT.MIN, 44);
        public string Min45 => Component(STAT.MIN, 45);
        public string Min46 => Component(STAT.MIN, 46);
        public string Min47 => Component(STAT.MIN, 47);
        public string Min48 => Component(STAT.MIN, 48);
        public string Min49 => Component(STAT.MIN, 49);
        public string Mean0 => Component(STAT.MEAN, 0);
        public string Mean1 => Component(STAT.MEAN, 1);
        public string Mean2 => Component(STAT.MEAN, 2);
        public string Mean3 => Component(STAT.MEAN, 3);
        public string Mean4 => Component(STAT.MEAN, 4);
        public string Mean5 => Component(STAT.MEAN, 5);
        public string Mean6 => Component(STAT.MEAN, 6);
        public string Mean7 => Component(STAT.MEAN, 7);
        public string Mean8 => Component(STAT.MEAN, 8);
        public string Mean9 => Component(STAT.MEAN, 9);
        public string Mean10 => Component(STAT.MEAN, 10);
        public string Mean11 => Component(STAT.MEAN, 11);
        public string Mean12 => Component(STAT.MEAN, 12);
        public string Mean13 => Component(STAT.MEAN, 13);
        public string Mean14 => Component(STAT.MEAN, 14);
        public string Mean15 => Component(STAT.MEAN, 15);
        public string Mean16 => Component(STAT.MEAN, 16);
        public string Mean17 => Component(STAT.MEAN, 17);
        public string Mean18 => Component(STAT.MEAN, 18);
        public string Mean19 => Component(STAT.MEAN, 19);
        public string Mean20 => Component(STAT.MEAN, 20);
        public string Mean21 => Component(STAT.MEAN, 21);
        public string Mean22 => Component(STAT.MEAN, 22);
        public string Mean23 => Component(STAT.MEAN, 23);
        public string Mean24 => Component(STAT.MEAN, 24);
        public string Mean25 => Component(STAT.MEAN, 25);
        public string Mean26 => Component(STAT.MEAN, 26);
        public string Mean27 => Component(STAT.MEAN, 27);
        public string Mean28 => Component(STAT.MEAN, 28);
        public string Mean29 => Component(STAT.MEAN, 29);
        public string Mean30 => Component(STAT.MEAN, 30);
        public string Mean31 => Component(STAT.MEAN, 31);
        public string Mean32 => Component(STAT.MEAN, 32);
        public string Mean33 => Component(STAT.MEAN, 33);
        public string Mean34 => Component(STAT.MEAN, 34);
        public string Mean35 => Component(STAT.MEAN, 35);
        public string Mean36 => Component(STAT.MEAN, 36);
        public string Mean37 => Component(STAT.MEAN, 37);
        public string Mean38 => Component(STAT.MEAN, 38);
        public string Mean39 => Component(STAT.MEAN, 39);
        public string Mean40 => Component(STAT.MEAN, 40);
        public string Mean41 => Component(STAT.MEAN, 41);
        public string Mean42 => Component(STAT.MEAN, 42);
        public string Mean43 => Component(STAT.MEAN, 43);
        public string Mean44 => Component(STAT.MEAN, 44);
        public string Mean45 => Component(STAT.MEAN, 45);
        public string Mean46 => Component(STAT.MEAN, 46);
        public string Mean47 => Component(STAT.MEAN, 47);
        public string Mean48 => Component(STAT.MEAN, 48);
        public string Mean49 => Component(STAT.MEAN, 49);
        public string Max0 => Component(STAT.MAX, 0);
        public string Max1 => Component(STAT.MAX, 1);
        public string Max2 => Component(STAT.MAX, 2);
        public string Max3 => Component(STAT.MAX, 3);
        public string Max4 => Component(STAT.MAX, 4);
        public string Max5 => Component(STAT.MAX, 5);
        public string Max6 => Component(STAT.MAX, 6);
        public string Max7 => Component(STAT.MAX, 7);
        public string Max8 => Component(STAT.MAX, 8);
        public string Max9 => Component(STAT.MAX, 9);
        public string Max10 => Component(STAT.MAX, 10);
        public string Max11 => Component(STAT.MAX, 11);
        public string Max12 => Component(STAT.MAX, 12);
        public string Max13 => Component(STAT.MAX, 13);
        public string Max14 => Component(STAT.MAX, 14);
        public string Max15 => Component(STAT.MAX, 15);
        public string Max16 => Component(STAT.MAX, 16);
        public string Max17 => Component(STAT.MAX, 17);
        public string Max18 => Component(STAT.MAX, 18);
        public string Max19 => Component(STAT.MAX, 19);
        public string Max20 => Component(STAT.MAX, 20);
        public string Max21 => Component(STAT.MAX, 21);
        public string Max22 => Component(STAT.MAX, 22);
        public string Max23 => Component(STAT.MAX, 23);
        public string Max24 => Component(STAT.MAX, 24);
        public string Max25 => Component(STAT.MAX, 25);
        public string Max26 => Component(STAT.MAX, 26);
        public string Max27 => Component(STAT.MAX, 27);
        public string Max28 => Component(STAT.MAX, 28);
        public string Max29 => Component(STAT.MAX, 29);
        public string Max30 => Component(STAT.MAX, 30);
        public string Max31 => Component(STAT.MAX, 31);
        public string Max32 => Component(STAT.MAX, 32);
        public string Max33 => Component(STAT.MAX, 33);
        public string Max34 => Component(STAT.MAX, 34);
        public string Max35 => Component(STAT.MAX, 35);
        public string Max36 => Component(STAT.MAX, 36);
        public string Max37 => Component(STAT.MAX, 37);
        public string Max38 => Component(STAT.MAX, 38);
        public string Max39 => Component(STAT.MAX, 39);
        public string Max40 => Component(STAT.MAX, 40);
        public string Max41 => Component(STAT.MAX, 41);
        public string Max42 => Component(STAT.MAX, 42);
        public string Max43 => Component(STAT.MAX, 43);
        public string Max44 => Component(STAT.MAX, 44);
        public string Max45 => Component(STAT.MAX, 45);
        public string Max46 => Component(STAT.MAX, 46);
        public string Max47 => Component(STAT.MAX, 47);
        public string Max48 => Component(STAT.MAX, 48);
        public string Max49 => Component(STAT.MAX, 49);
        public string StdDev0 => Component(STAT.STD, 0);
        public string StdDev1 => Component(STAT.STD, 1);
        public string StdDev2 => Component(STAT.STD, 2);
        public string StdDev3 => Component(STAT.STD, 3);
        public string StdDev4 => Component(STAT.STD, 4);
        public string StdDev5 => Component(STAT.STD, 5);
        public string StdDev6 => Component(STAT.STD, 6);
        public string StdDev7 => Component(STAT.STD, 7);
        public string StdDev8 => Component(STAT.STD, 8);
        public string StdDev9 => Component(STAT.STD, 9);
        public string StdDev10 => Component(STAT.STD, 10);
        public string StdDev11 => Component(STAT.STD, 11);
        public string StdDev12 => Component(STAT.STD, 12);
        public string StdDev13 => Component(STAT.STD, 13);
        public string StdDev14 => Component(STAT.STD, 14);
        public string StdDev15 => Component(STAT.STD, 15);
        public string StdDev16 => Component(STAT.STD, 16);
        public string StdDev17 => Component(STAT.STD, 17);
        public string StdDev18 => Component(STAT.STD, 18);
        public string StdDev19 => Component(STAT.STD, 19);
        public string StdDev20 => Component(STAT.STD, 20);
        public string StdDev21 => Component(STAT.STD, 21);
        public string StdDev22 => Component(STAT.STD, 22);
        public string StdDev23 => Component(STAT.STD, 23);
        public string StdDev24 => Component(STAT.STD, 24);
        public string StdDev25 => Component(STAT.STD, 25);
        public string StdDev26 => Component(STAT.STD, 26);
        public string StdDev27 => Component(STAT.STD, 27);
        public string StdDev28 => Component(STAT.STD, 28);
        public string StdDev29 => Component(STAT.STD, 29);
        public string StdDev30 => Component(STAT.STD, 30);
        public string StdDev31 => Component(STAT.STD, 31);
        public string StdDev32 => Component(STAT.STD, 32);
        public string StdDev33 => Component(STAT.STD, 33);
        public string StdDev34 => Component(STAT.STD, 34);
        public string StdDev35 => Component(STAT.STD, 35);
        public string StdDev36 => Component(STAT.STD, 36);
        public string StdDev37 => Component(STAT.STD, 37);
        public string StdDev38 => Component(STAT.STD, 38);
        public string StdDev39 => Component(STAT.STD, 39);
        public string StdDev40 => Component(STAT.STD, 40);
        public string StdDev41 => Component(STAT.STD, 41);
        public string StdDev42 => Component(STAT.STD, 42);
        public string StdDev43 => Component(STAT.STD, 43);
        public string StdDev44 => Component(STAT.STD, 44);
        public string StdDev45 => Component(STAT.STD, 45);
        public string StdDev46 => Component(STAT.STD, 46);
        public string StdDev47 => Component(STAT.STD, 47);
        public string StdDev48 => Component(STAT.STD, 48);
        public string StdDev49 => Component(STAT.STD, 49);
        public string Total0 => Component(STAT.TOTAL, 0);
        public string Total1 => Component(STAT.TOTAL, 1);
        public string Total2 => Component(STAT.TOTAL, 2);
        public string Total3 => Component(STAT.TOTAL, 3);
        public string Total4 => Component(STAT.TOTAL, 4);
        public string Total5 => Component(STAT.TOTAL, 5);
        public string Total6 => Component(STAT.TOTAL, 6);
        public string Total7 => Component(STAT.TOTAL, 7);
        public string Total8 => Component(STAT.TOTAL, 8);
        public string Total9 => Component(STAT.TOTAL, 9);
        public string Total10 => Component(STAT.TOTAL, 10);
        public string Total11 => Component(STAT.TOTAL, 11);
        public string Total12 => Component(STAT.TOTAL, 12);
        public string Total13 => Component(STAT.TOTAL, 13);
        public string Total14 => Component(STAT.TOTAL, 14);
        public string Total15 => Component(STAT.TOTAL, 15);
        public string Total16 => Component(STAT.TOTAL, 16);
        public string Total17 => Component(STAT.TOTAL, 17);
        public string Total18 => Component(STAT.TOTAL, 18);
        public string Total19 => Component(STAT.TOTAL, 19);
        public string Total20 => Component(STAT.TOTAL, 20);
        public string Total21 => Component(STAT.TOTAL, 21);
        public string Total22 => Component(STAT.TOTAL, 22);
        public string Total23 => Component(STAT.TOTAL, 23);
        public string Total24 => Component(STAT.TOTAL, 24);
        public string Total25 => Component(STAT.TOTAL, 25);
        public string Total26 => Component(STAT.TOTAL, 26);
        public string Total27 => Component(STAT.TOTAL, 27);
        public string Total28 => Component(STAT.TOTAL, 28);
        public string Total29 => Component(STAT.TOTAL, 29);
        public string Total30 => Component(STAT.TOTAL, 30);
        public string Total31 => Component(STAT.TOTAL, 31);
        public string Total32 => Component(STAT.TOTAL, 32);
        public string Total33 => Component(STAT.TOTAL, 33);
        public string Total34 => Component(STAT.TOTAL, 34);
        public string Total35 => Component(STAT.TOTAL, 35);
        public string Total36 => Component(STAT.TOTAL, 36);
        public string Total37 => Component(STAT.TOTAL, 37);
        public string Total38 => Component(STAT.TOTAL, 38);
        public string Total39 => Component(STAT.TOTAL, 39);
        public string Total40 => Component(STAT.TOTAL, 40);
        public string Total41 => Component(STAT.TOTAL, 41);
        public string Total42 => Component(STAT.TOTAL, 42);
        public string Total43 => Component(STAT.TOTAL, 43);
        public string Total44 => Component(STAT.TOTAL, 44);
        public string Total45 => Component(STAT.TOTAL, 45);
        public string Total46 => Component(STAT.TOTAL, 46);
        public string Total47 => Component(STAT.TOTAL, 47);
        public string Total48 => Component(STAT.TOTAL, 48);
        public string Total49 => Component(STAT.TOTAL, 49);
    }

    /// <summary>One object of the table.</summary>
    internal sealed class SingleObjectTableContents : ObjectTableContents
    {
        public SingleObjectTableContents(Mango.Data.RegionWrapper region, SharedRowData data)
            : base(new RegionInfoRow(region, data), data)
        {
        }
    }

    /// <summary>The summary of the objects of one class.</summary>
    internal sealed class SummaryObjectTableContents : ObjectTableContents
    {
        public SummaryObjectTableContents(string className, SharedRowData data)
            : base(new ClassObjectRegionFilter(className, data), data)
        {
        }
    }
}
