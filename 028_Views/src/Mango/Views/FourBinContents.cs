/*
 * Supplies per-row values and column definitions for a four-bin histogram score table. The static
 * constructor fills four string arrays from resources once, and it runs before any static member
 * is first used, so GetColumns always sees filled arrays. Headers and index labels are paired by
 * array position, so each header array must match its property array in order and length. The
 * per-row getters read scores and thresholds by index from the base class. The H-score getter
 * returns text only when the settings select the four-bin histogram and the strategy is a
 * single-histogram one.
 */
using Mango.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mango.Views
{
    class FourBinContents : SingleCompartmentScoreContents
    {
        public FourBinContents(SharedRowData data, ScoreViewSettings settings) : base(data, settings) { }

        /// <summary>
        /// One header for each of the four bins; entry i is paired with BinPropertyNames[i] when
        /// BuildColumns runs.
        /// </summary>
        public static string[] BinColumnHeaderNames;
        private static string[] BinPropertyNames;
        /// <summary>
        /// Three threshold headers, paired by position with ThresholdPropertyNames; one fewer than
        /// the bin headers, matching Threshold0 to Threshold2.
        /// </summary>
        public static string[] ThresholdColumnHeaderNames;
        private static string[] ThresholdPropertyNames;

        static FourBinContents()
        {
            BinColumnHeaderNames = new string[] {
                StringResources.GetString(311636724),
                StringResources.GetString(311635064),
                StringResources.GetString(311635043),
                StringResources.GetString(311635050)
            };

            BinPropertyNames = new string[] {
                StringResources.GetString(311635029),
                StringResources.GetString(311635038),
                StringResources.GetString(311635019),
                StringResources.GetString(311634996)
            };

            ThresholdColumnHeaderNames = new string[] {
                StringResources.GetString(311634977),
                StringResources.GetString(311634964),
                StringResources.GetString(311634954)
            };

            ThresholdPropertyNames = new string[] {
                StringResources.GetString(311635168),
                StringResources.GetString(311635155),
                StringResources.GetString(311635138)
            };
        }

        public string Bin0
        {
            get
            {
                return this.GetScoreStringAt(0);
            }
        }

        public string Bin1
        {
            get
            {
                return this.GetScoreStringAt(1);
            }
        }

        public string Bin2
        {
            get
            {
                return this.GetScoreStringAt(2);
            }
        }

        public string Bin3
        {
            get
            {
                return this.GetScoreStringAt(3);
            }
        }

        public string HScore
        {
            get
            {
                return GetHScore();
            }
        }

        public string Threshold0
        {
            get
            {
                return this.GetThresholdString(0);
            }
        }

        public string Threshold1
        {
            get
            {
                return this.GetThresholdString(1);
            }
        }

        public string Threshold2
        {
            get
            {
                return this.GetThresholdString(2);
            }
        }

        protected override bool SettingsValid
        {
            get
            {
                return (Settings != null) && (Settings.ScoreType == ScoreViewSettings.Histograms.FourBin);
            }
        }

        /// <summary>
        /// Returns an empty string unless the settings are the four-bin type and Strategy is a
        /// SingleHistogramCalculationStrategy. A negative score also yields an empty cell: for
        /// example, -1 gives "" while 150 gives "150".
        /// </summary>
        private string GetHScore()
        {
            SingleHistogramCalculationStrategy scorer = Strategy as SingleHistogramCalculationStrategy;
            string result = string.Empty;

            if (SettingsValid && (scorer != null))
            {
                if (scorer.GetHScore() >= 0)
                {
                    result = scorer.GetHScore().ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the columns in a fixed order: scoring info, the four bins, H-score, general
        /// columns, thresholds, slide info, annotation ID, then TMA. Reordering these calls
        /// reorders the table's columns.
        /// </summary>
        public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
        {
            List<TableContentIdentification> columns = new List<TableContentIdentification>();

            columns.AddRange(BuildScoringInformationColumnInfo(sharedData));
            columns.AddRange(BuildScoreColumns());
            columns.Add(BuildHScoreColumn());
            columns.AddRange(BuildGeneralColumnInfo(sharedData));
            columns.AddRange(BuildThresholdColumns());
            columns.AddRange(BuildSlideInfoColumns());
            columns.AddRange(BuildAnnotationIDColumn(sharedData));
            columns.AddRange(BuildTMAColumns());

            return columns;
        }

        private static IEnumerable<TableContentIdentification> BuildScoreColumns()
        {
            return BuildColumns(BinColumnHeaderNames, BinPropertyNames);
        }

        private static TableContentIdentification BuildHScoreColumn()
        {
            // Header text and the first identifier come from the same resource; the index label is
            // set from a separate resource.
            TableContentIdentification column = new TableContentIdentification(StringResources.GetString(311635125), StringResources.GetString(311635125));
            column.SetIndexLabel(StringResources.GetString(311635107));
            return column;
        }

        private static IEnumerable<TableContentIdentification> BuildThresholdColumns()
        {
            return BuildColumns(ThresholdColumnHeaderNames, ThresholdPropertyNames);
        }

        /// <summary>
        /// Loops over headers.Length and indexes properties with the same counter, so properties
        /// must be at least as long as headers. A shorter array throws IndexOutOfRangeException,
        /// and any extra entries are ignored.
        /// </summary>
        private static IEnumerable<TableContentIdentification> BuildColumns(string[] headers, string[] properties)
        {
            List<TableContentIdentification> columns = new List<TableContentIdentification>();

            for (int ii = 0; ii < headers.Length; ii++)
            {
                TableContentIdentification column = new TableContentIdentification(headers[ii], headers[ii]);
                column.SetIndexLabel(properties[ii]);
                columns.Add(column);
            }

            return columns;
        }
    }
}
