namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        /// <summary>
        ///     Gets the cell component total text for component 25.
        /// </summary>
        public string CellTotalComponent25 => GetCellComponentTotalString(25);

        /// <summary>
        ///     Gets the cell component total text for component 26.
        /// </summary>
        public string CellTotalComponent26 => GetCellComponentTotalString(26);

        /// <summary>
        ///     Gets the cell component total text for component 27.
        /// </summary>
        public string CellTotalComponent27 => GetCellComponentTotalString(27);

        /// <summary>
        ///     Gets the cell component total text for component 28.
        /// </summary>
        public string CellTotalComponent28 => GetCellComponentTotalString(28);

        /// <summary>
        ///     Gets the cell component total text for component 29.
        /// </summary>
        public string CellTotalComponent29 => GetCellComponentTotalString(29);

        /// <summary>
        ///     Gets the cell component total text for component 30.
        /// </summary>
        public string CellTotalComponent30 => GetCellComponentTotalString(30);

        /// <summary>
        ///     Gets the cell component total text for component 31.
        /// </summary>
        public string CellTotalComponent31 => GetCellComponentTotalString(31);

        /// <summary>
        ///     Gets the cell component total text for component 32.
        /// </summary>
        public string CellTotalComponent32 => GetCellComponentTotalString(32);

        /// <summary>
        ///     Gets the cell component total text for component 33.
        /// </summary>
        public string CellTotalComponent33 => GetCellComponentTotalString(33);

        /// <summary>
        ///     Gets the cell component total text for component 34.
        /// </summary>
        public string CellTotalComponent34 => GetCellComponentTotalString(34);

        /// <summary>
        ///     Gets the cell component total text for component 35.
        /// </summary>
        public string CellTotalComponent35 => GetCellComponentTotalString(35);

        /// <summary>
        ///     Gets the cell component total text for component 36.
        /// </summary>
        public string CellTotalComponent36 => GetCellComponentTotalString(36);

        /// <summary>
        ///     Gets the cell component total text for component 37.
        /// </summary>
        public string CellTotalComponent37 => GetCellComponentTotalString(37);

        /// <summary>
        ///     Gets the cell component total text for component 38.
        /// </summary>
        public string CellTotalComponent38 => GetCellComponentTotalString(38);

        /// <summary>
        ///     Gets the cell component total text for component 39.
        /// </summary>
        public string CellTotalComponent39 => GetCellComponentTotalString(39);

        /// <summary>
        ///     Gets the cell component total text for component 40.
        /// </summary>
        public string CellTotalComponent40 => GetCellComponentTotalString(40);

        /// <summary>
        ///     Gets the cell component total text for component 41.
        /// </summary>
        public string CellTotalComponent41 => GetCellComponentTotalString(41);

        /// <summary>
        ///     Gets the cell component total text for component 42.
        /// </summary>
        public string CellTotalComponent42 => GetCellComponentTotalString(42);

        /// <summary>
        ///     Gets the cell component total text for component 43.
        /// </summary>
        public string CellTotalComponent43 => GetCellComponentTotalString(43);

        /// <summary>
        ///     Gets the cell component total text for component 44.
        /// </summary>
        public string CellTotalComponent44 => GetCellComponentTotalString(44);

        /// <summary>
        ///     Gets the cell component total text for component 45.
        /// </summary>
        public string CellTotalComponent45 => GetCellComponentTotalString(45);

        /// <summary>
        ///     Gets the cell component total text for component 46.
        /// </summary>
        public string CellTotalComponent46 => GetCellComponentTotalString(46);

        /// <summary>
        ///     Gets the cell component total text for component 47.
        /// </summary>
        public string CellTotalComponent47 => GetCellComponentTotalString(47);

        /// <summary>
        ///     Gets the cell component total text for component 48.
        /// </summary>
        public string CellTotalComponent48 => GetCellComponentTotalString(48);

        /// <summary>
        ///     Gets the cell component total text for component 49.
        /// </summary>
        public string CellTotalComponent49 => GetCellComponentTotalString(49);

        /// <summary>
        ///     Gets the phenotype text for index 0.
        /// </summary>
        public string Phenotype0 => GetPhenotype(0);

        /// <summary>
        ///     Gets the phenotype text for index 1.
        /// </summary>
        public string Phenotype1 => GetPhenotype(1);

        /// <summary>
        ///     Gets the phenotype text for index 2.
        /// </summary>
        public string Phenotype2 => GetPhenotype(2);

        /// <summary>
        ///     Gets the phenotype text for index 3.
        /// </summary>
        public string Phenotype3 => GetPhenotype(3);

        /// <summary>
        ///     Gets the phenotype text for index 4.
        /// </summary>
        public string Phenotype4 => GetPhenotype(4);

        /// <summary>
        ///     Gets the phenotype text for index 5.
        /// </summary>
        public string Phenotype5 => GetPhenotype(5);

        /// <summary>
        ///     Gets the phenotype text for index 6.
        /// </summary>
        public string Phenotype6 => GetPhenotype(6);

        /// <summary>
        ///     Gets the phenotype text for index 7.
        /// </summary>
        public string Phenotype7 => GetPhenotype(7);

        /// <summary>
        ///     Gets the phenotype text for index 8.
        /// </summary>
        public string Phenotype8 => GetPhenotype(8);

        /// <summary>
        ///     Gets the phenotype text for index 9.
        /// </summary>
        public string Phenotype9 => GetPhenotype(9);

        /// <summary>
        ///     Gets the phenotype text for index 10.
        /// </summary>
        public string Phenotype10 => GetPhenotype(10);

        /// <summary>
        ///     Gets the phenotype text for index 11.
        /// </summary>
        public string Phenotype11 => GetPhenotype(11);

        /// <summary>
        ///     Gets the phenotype text for index 12.
        /// </summary>
        public string Phenotype12 => GetPhenotype(12);

        /// <summary>
        ///     Gets the phenotype text for index 13.
        /// </summary>
        public string Phenotype13 => GetPhenotype(13);

        /// <summary>
        ///     Gets the phenotype text for index 14.
        /// </summary>
        public string Phenotype14 => GetPhenotype(14);

        /// <summary>
        ///     Gets the phenotype text for index 15.
        /// </summary>
        public string Phenotype15 => GetPhenotype(15);

        /// <summary>
        ///     Gets the phenotype text for index 16.
        /// </summary>
        public string Phenotype16 => GetPhenotype(16);

        /// <summary>
        ///     Gets the phenotype text for index 17.
        /// </summary>
        public string Phenotype17 => GetPhenotype(17);

        /// <summary>
        ///     Gets the phenotype text for index 18.
        /// </summary>
        public string Phenotype18 => GetPhenotype(18);

        /// <summary>
        ///     Gets the phenotype text for index 19.
        /// </summary>
        public string Phenotype19 => GetPhenotype(19);

        /// <summary>
        ///     Gets the phenotype text for index 20.
        /// </summary>
        public string Phenotype20 => GetPhenotype(20);

        /// <summary>
        ///     Gets the phenotype text for index 21.
        /// </summary>
        public string Phenotype21 => GetPhenotype(21);

        /// <summary>
        ///     Gets the phenotype text for index 22.
        /// </summary>
        public string Phenotype22 => GetPhenotype(22);

        /// <summary>
        ///     Gets the phenotype text for index 23.
        /// </summary>
        public string Phenotype23 => GetPhenotype(23);

        /// <summary>
        ///     Gets the phenotype text for index 24.
        /// </summary>
        public string Phenotype24 => GetPhenotype(24);

        /// <summary>
        ///     Gets the phenotype text for index 25.
        /// </summary>
        public string Phenotype25 => GetPhenotype(25);

        /// <summary>
        ///     Gets the phenotype text for index 26.
        /// </summary>
        public string Phenotype26 => GetPhenotype(26);

        /// <summary>
        ///     Gets the phenotype text for index 27.
        /// </summary>
        public string Phenotype27 => GetPhenotype(27);

        /// <summary>
        ///     Gets the phenotype text for index 28.
        /// </summary>
        public string Phenotype28 => GetPhenotype(28);

        /// <summary>
        ///     Gets the phenotype text for index 29.
        /// </summary>
        public string Phenotype29 => GetPhenotype(29);

        /// <summary>
        ///     Gets the phenotype text for index 30.
        /// </summary>
        public string Phenotype30 => GetPhenotype(30);

        /// <summary>
        ///     Gets the phenotype text for index 31.
        /// </summary>
        public string Phenotype31 => GetPhenotype(31);

        /// <summary>
        ///     Gets the phenotype text for index 32.
        /// </summary>
        public string Phenotype32 => GetPhenotype(32);

        /// <summary>
        ///     Gets the phenotype text for index 33.
        /// </summary>
        public string Phenotype33 => GetPhenotype(33);

        /// <summary>
        ///     Gets the phenotype text for index 34.
        /// </summary>
        public string Phenotype34 => GetPhenotype(34);

        /// <summary>
        ///     Gets the phenotype text for index 35.
        /// </summary>
        public string Phenotype35 => GetPhenotype(35);

        /// <summary>
        ///     Gets the phenotype text for index 36.
        /// </summary>
        public string Phenotype36 => GetPhenotype(36);

        /// <summary>
        ///     Gets the phenotype text for index 37.
        /// </summary>
        public string Phenotype37 => GetPhenotype(37);

        /// <summary>
        ///     Gets the phenotype text for index 38.
        /// </summary>
        public string Phenotype38 => GetPhenotype(38);

        /// <summary>
        ///     Gets the phenotype text for index 39.
        /// </summary>
        public string Phenotype39 => GetPhenotype(39);

        /// <summary>
        ///     Gets the phenotype text for index 40.
        /// </summary>
        public string Phenotype40 => GetPhenotype(40);

        /// <summary>
        ///     Gets the phenotype text for index 41.
        /// </summary>
        public string Phenotype41 => GetPhenotype(41);

        /// <summary>
        ///     Gets the phenotype text for index 42.
        /// </summary>
        public string Phenotype42 => GetPhenotype(42);

        /// <summary>
        ///     Gets the phenotype text for index 43.
        /// </summary>
        public string Phenotype43 => GetPhenotype(43);

        /// <summary>
        ///     Gets the phenotype text for index 44.
        /// </summary>
        public string Phenotype44 => GetPhenotype(44);

        /// <summary>
        ///     Gets the phenotype text for index 45.
        /// </summary>
        public string Phenotype45 => GetPhenotype(45);

        /// <summary>
        ///     Gets the phenotype text for index 46.
        /// </summary>
        public string Phenotype46 => GetPhenotype(46);

        /// <summary>
        ///     Gets the phenotype text for index 47.
        /// </summary>
        public string Phenotype47 => GetPhenotype(47);

        /// <summary>
        ///     Gets the phenotype text for index 48.
        /// </summary>
        public string Phenotype48 => GetPhenotype(48);

        /// <summary>
        ///     Gets the phenotype text for index 49.
        /// </summary>
        public string Phenotype49 => GetPhenotype(49);

        /// <summary>
        ///     Gets the confidence text for index 0.
        /// </summary>
        public string Confidence0 => GetConfidence(0);

        /// <summary>
        ///     Gets the confidence text for index 1.
        /// </summary>
        public string Confidence1 => GetConfidence(1);

        /// <summary>
        ///     Gets the confidence text for index 2.
        /// </summary>
        public string Confidence2 => GetConfidence(2);

        /// <summary>
        ///     Gets the confidence text for index 3.
        /// </summary>
        public string Confidence3 => GetConfidence(3);

        /// <summary>
        ///     Gets the confidence text for index 4.
        /// </summary>
        public string Confidence4 => GetConfidence(4);

        /// <summary>
        ///     Gets the confidence text for index 5.
        /// </summary>
        public string Confidence5 => GetConfidence(5);

        /// <summary>
        ///     Gets the confidence text for index 6.
        /// </summary>
        public string Confidence6 => GetConfidence(6);

        /// <summary>
        ///     Gets the confidence text for index 7.
        /// </summary>
        public string Confidence7 => GetConfidence(7);

        /// <summary>
        ///     Gets the confidence text for index 8.
        /// </summary>
        public string Confidence8 => GetConfidence(8);

        /// <summary>
        ///     Gets the confidence text for index 9.
        /// </summary>
        public string Confidence9 => GetConfidence(9);

        /// <summary>
        ///     Gets the confidence text for index 10.
        /// </summary>
        public string Confidence10 => GetConfidence(10);

        /// <summary>
        ///     Gets the confidence text for index 11.
        /// </summary>
        public string Confidence11 => GetConfidence(11);

        /// <summary>
        ///     Gets the confidence text for index 12.
        /// </summary>
        public string Confidence12 => GetConfidence(12);

        /// <summary>
        ///     Gets the confidence text for index 13.
        /// </summary>
        public string Confidence13 => GetConfidence(13);

        /// <summary>
        ///     Gets the confidence text for index 14.
        /// </summary>
        public string Confidence14 => GetConfidence(14);

        /// <summary>
        ///     Gets the confidence text for index 15.
        /// </summary>
        public string Confidence15 => GetConfidence(15);

        /// <summary>
        ///     Gets the confidence text for index 16.
        /// </summary>
        public string Confidence16 => GetConfidence(16);

        /// <summary>
        ///     Gets the confidence text for index 17.
        /// </summary>
        public string Confidence17 => GetConfidence(17);

        /// <summary>
        ///     Gets the confidence text for index 18.
        /// </summary>
        public string Confidence18 => GetConfidence(18);

        /// <summary>
        ///     Gets the confidence text for index 19.
        /// </summary>
        public string Confidence19 => GetConfidence(19);

        /// <summary>
        ///     Gets the confidence text for index 20.
        /// </summary>
        public string Confidence20 => GetConfidence(20);

        /// <summary>
        ///     Gets the confidence text for index 21.
        /// </summary>
        public string Confidence21 => GetConfidence(21);

        /// <summary>
        ///     Gets the confidence text for index 22.
        /// </summary>
        public string Confidence22 => GetConfidence(22);

        /// <summary>
        ///     Gets the confidence text for index 23.
        /// </summary>
        public string Confidence23 => GetConfidence(23);

        /// <summary>
        ///     Gets the confidence text for index 24.
        /// </summary>
        public string Confidence24 => GetConfidence(24);

        /// <summary>
        ///     Gets the confidence text for index 25.
        /// </summary>
        public string Confidence25 => GetConfidence(25);

        /// <summary>
        ///     Gets the confidence text for index 26.
        /// </summary>
        public string Confidence26 => GetConfidence(26);

        /// <summary>
        ///     Gets the confidence text for index 27.
        /// </summary>
        public string Confidence27 => GetConfidence(27);

        /// <summary>
        ///     Gets the confidence text for index 28.
        /// </summary>
        public string Confidence28 => GetConfidence(28);

        /// <summary>
        ///     Gets the confidence text for index 29.
        /// </summary>
        public string Confidence29 => GetConfidence(29);

        /// <summary>
        ///     Gets the confidence text for index 30.
        /// </summary>
        public string Confidence30 => GetConfidence(30);

        /// <summary>
        ///     Gets the confidence text for index 31.
        /// </summary>
        public string Confidence31 => GetConfidence(31);

        /// <summary>
        ///     Gets the confidence text for index 32.
        /// </summary>
        public string Confidence32 => GetConfidence(32);

        /// <summary>
        ///     Gets the confidence text for index 33.
        /// </summary>
        public string Confidence33 => GetConfidence(33);

        /// <summary>
        ///     Gets the confidence text for index 34.
        /// </summary>
        public string Confidence34 => GetConfidence(34);

        /// <summary>
        ///     Gets the confidence text for index 35.
        /// </summary>
        public string Confidence35 => GetConfidence(35);

        /// <summary>
        ///     Gets the confidence text for index 36.
        /// </summary>
        public string Confidence36 => GetConfidence(36);

        /// <summary>
        ///     Gets the confidence text for index 37.
        /// </summary>
        public string Confidence37 => GetConfidence(37);

        /// <summary>
        ///     Gets the confidence text for index 38.
        /// </summary>
        public string Confidence38 => GetConfidence(38);

        /// <summary>
        ///     Gets the confidence text for index 39.
        /// </summary>
        public string Confidence39 => GetConfidence(39);

        /// <summary>
        ///     Gets the confidence text for index 40.
        /// </summary>
        public string Confidence40 => GetConfidence(40);

        /// <summary>
        ///     Gets the confidence text for index 41.
        /// </summary>
        public string Confidence41 => GetConfidence(41);

        /// <summary>
        ///     Gets the confidence text for index 42.
        /// </summary>
        public string Confidence42 => GetConfidence(42);

        /// <summary>
        ///     Gets the confidence text for index 43.
        /// </summary>
        public string Confidence43 => GetConfidence(43);

        /// <summary>
        ///     Gets the confidence text for index 44.
        /// </summary>
        public string Confidence44 => GetConfidence(44);

        /// <summary>
        ///     Gets the confidence text for index 45.
        /// </summary>
        public string Confidence45 => GetConfidence(45);

        /// <summary>
        ///     Gets the confidence text for index 46.
        /// </summary>
        public string Confidence46 => GetConfidence(46);

        /// <summary>
        ///     Gets the confidence text for index 47.
        /// </summary>
        public string Confidence47 => GetConfidence(47);
    }
}
