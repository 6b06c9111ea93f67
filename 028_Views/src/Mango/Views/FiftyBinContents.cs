namespace Mango.Views {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Single compartment score contents to display 50-bin histogram score information.
	/// </summary>
	class FiftyBinContents : SingleCompartmentScoreContents {
		public FiftyBinContents(SharedRowData data, ScoreViewSettings settings) : base(data, settings) { }

		/// <summary>
		/// Number of histogram bins.
		/// </summary>
		private const int m_numBins = 50;

		/// <summary>
		/// Get the title the type of score.
		/// </summary>
		public static string Title = "Score";

		/// <summary>
		/// Are our settings valid?
		/// </summary>
		protected override bool SettingsValid {
			// The view counts as valid only when settings exist and their score type is the
			// fifty-bin histogram, so contents built for another score type are never treated as
			// valid here.
			get { return Settings != null && ScoreViewSettings.Histograms.FiftyBin == Settings.ScoreType; }
		}

		/// <summary>
		/// Get the string for bin 0.
		/// </summary>
		public string Bin0 { get { return GetScoreStringAt(0); } }

		/// <summary>
		/// Get the string for bin 1.
		/// </summary>
		public string Bin1 { get { return GetScoreStringAt(1); } }

		/// <summary>
		/// Get the string for bin 2.
		/// </summary>
		public string Bin2 { get { return GetScoreStringAt(2); } }

		/// <summary>
		/// Get the string for bin 3.
		/// </summary>
		public string Bin3 { get { return GetScoreStringAt(3); } }

		/// <summary>
		/// Get the string for bin 4.
		/// </summary>
		public string Bin4 { get { return GetScoreStringAt(4); } }

		/// <summary>
		/// Get the string for bin 5.
		/// </summary>
		public string Bin5 { get { return GetScoreStringAt(5); } }

		/// <summary>
		/// Get the string for bin 6.
		/// </summary>
		public string Bin6 { get { return GetScoreStringAt(6); } }

		/// <summary>
		/// Get the string for bin 7.
		/// </summary>
		public string Bin7 { get { return GetScoreStringAt(7); } }

		/// <summary>
		/// Get the string for bin 8.
		/// </summary>
		public string Bin8 { get { return GetScoreStringAt(8); } }

		/// <summary>
		/// Get the string for bin 9.
		/// </summary>
		public string Bin9 { get { return GetScoreStringAt(9); } }

		/// <summary>
		/// Get the string for bin 10.
		/// </summary>
		public string Bin10 { get { return GetScoreStringAt(10); } }

		/// <summary>
		/// Get the string for bin 11.
		/// </summary>
		public string Bin11 { get { return GetScoreStringAt(11); } }

		/// <summary>
		/// Get the string for bin 12.
		/// </summary>
		public string Bin12 { get { return GetScoreStringAt(12); } }

		/// <summary>
		/// Get the string for bin 13.
		/// </summary>
		public string Bin13 { get { return GetScoreStringAt(13); } }

		/// <summary>
		/// Get the string for bin 14.
		/// </summary>
		public string Bin14 { get { return GetScoreStringAt(14); } }

		/// <summary>
		/// Get the string for bin 15.
		/// </summary>
		public string Bin15 { get { return GetScoreStringAt(15); } }

		/// <summary>
		/// Get the string for bin 16.
		/// </summary>
		public string Bin16 { get { return GetScoreStringAt(16); } }

		/// <summary>
		/// Get the string for bin 17.
		/// </summary>
		public string Bin17 { get { return GetScoreStringAt(17); } }

		/// <summary>
		/// Get the string for bin 18.
		/// </summary>
		public string Bin18 { get { return GetScoreStringAt(18); } }

		/// <summary>
		/// Get the string for bin 19.
		/// </summary>
		public string Bin19 { get { return GetScoreStringAt(19); } }

		/// <summary>
		/// Get the string for bin 20.
		/// </summary>
		public string Bin20 { get { return GetScoreStringAt(20); } }

		/// <summary>
		/// Get the string for bin 21.
		/// </summary>
		public string Bin21 { get { return GetScoreStringAt(21); } }

		/// <summary>
		/// Get the string for bin 22.
		/// </summary>
		public string Bin22 { get { return GetScoreStringAt(22); } }

		/// <summary>
		/// Get the string for bin 23.
		/// </summary>
		public string Bin23 { get { return GetScoreStringAt(23); } }

		/// <summary>
		/// Get the string for bin 24.
		/// </summary>
		public string Bin24 { get { return GetScoreStringAt(24); } }

		/// <summary>
		/// Get the string for bin 25.
		/// </summary>
		public string Bin25 { get { return GetScoreStringAt(25); } }

		/// <summary>
		/// Get the string for bin 26.
		/// </summary>
		public string Bin26 { get { return GetScoreStringAt(26); } }

		/// <summary>
		/// Get the string for bin 27.
		/// </summary>
		public string Bin27 { get { return GetScoreStringAt(27); } }

		/// <summary>
		/// Get the string for bin 28.
		/// </summary>
		public string Bin28 { get { return GetScoreStringAt(28); } }

		/// <summary>
		/// Get the string for bin 29.
		/// </summary>
		public string Bin29 { get { return GetScoreStringAt(29); } }

		/// <summary>
		/// Get the string for bin 30.
		/// </summary>
		public string Bin30 { get { return GetScoreStringAt(30); } }

		/// <summary>
		/// Get the string for bin 31.
		/// </summary>
		public string Bin31 { get { return GetScoreStringAt(31); } }

		/// <summary>
		/// Get the string for bin 32.
		/// </summary>
		public string Bin32 { get { return GetScoreStringAt(32); } }

		/// <summary>
		/// Get the string for bin 33.
		/// </summary>
		public string Bin33 { get { return GetScoreStringAt(33); } }

		/// <summary>
		/// Get the string for bin 34.
		/// </summary>
		public string Bin34 { get { return GetScoreStringAt(34); } }

		/// <summary>
		/// Get the string for bin 35.
		/// </summary>
		public string Bin35 { get { return GetScoreStringAt(35); } }

		/// <summary>
		/// Get the string for bin 36.
		/// </summary>
		public string Bin36 { get { return GetScoreStringAt(36); } }

		/// <summary>
		/// Get the string for bin 37.
		/// </summary>
		public string Bin37 { get { return GetScoreStringAt(37); } }

		/// <summary>
		/// Get the string for bin 38.
		/// </summary>
		public string Bin38 { get { return GetScoreStringAt(38); } }

		/// <summary>
		/// Get the string for bin 39.
		/// </summary>
		public string Bin39 { get { return GetScoreStringAt(39); } }

		/// <summary>
		/// Get the string for bin 40.
		/// </summary>
		public string Bin40 { get { return GetScoreStringAt(40); } }

		/// <summary>
		/// Get the string for bin 41.
		/// </summary>
		public string Bin41 { get { return GetScoreStringAt(41); } }

		/// <summary>
		/// Get the string for bin 42.
		/// </summary>
		public string Bin42 { get { return GetScoreStringAt(42); } }

		/// <summary>
		/// Get the string for bin 43.
		/// </summary>
		public string Bin43 { get { return GetScoreStringAt(43); } }

		/// <summary>
		/// Get the string for bin 44.
		/// </summary>
		public string Bin44 { get { return GetScoreStringAt(44); } }

		/// <summary>
		/// Get the string for bin 45.
		/// </summary>
		public string Bin45 { get { return GetScoreStringAt(45); } }

		/// <summary>
		/// Get the string for bin 46.
		/// </summary>
		public string Bin46 { get { return GetScoreStringAt(46); } }

		/// <summary>
		/// Get the string for bin 47.
		/// </summary>
		public string Bin47 { get { return GetScoreStringAt(47); } }

		/// <summary>
		/// Get the string for bin 48.
		/// </summary>
		public string Bin48 { get { return GetScoreStringAt(48); } }

		/// <summary>
		/// Get the string for bin 49.
		/// </summary>
		public string Bin49 { get { return GetScoreStringAt(49); } }

		/// <summary>
		/// Get the string for bin size.
		/// </summary>
		public string BinSize { get { return GetThresholdString(0); } }

		/// <summary>
		/// Build a list of column IDs.
		/// </summary>
		/// <param name="sharedData">Shared row data.</param>
		/// <returns>List of column ID descriptors.</returns>
		public new static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData) {
			// Column order in the table follows the order of these calls: scoring info, then the
			// 50 bin columns, general info, bin size, slide info, annotation ID and TMA columns.
			// Reordering the calls reorders the table columns.
			List<TableContentIdentification> retVal = new List<TableContentIdentification>();
			retVal.AddRange(BuildScoringInformationColumnInfo(sharedData));
			retVal.AddRange(BuildScoreColumns());
			retVal.AddRange(BuildGeneralColumnInfo(sharedData));
			retVal.AddRange(BuildThresholdColumns());
			retVal.AddRange(BuildSlideInfoColumns());
			retVal.AddRange(BuildAnnotationIDColumn(sharedData));
			retVal.AddRange(BuildTMAColumns());
			return retVal;
		}

		/// <summary>
		/// Build the 50 column descriptors.
		/// </summary>
		/// <returns>Column IDs for our score columns.</returns>
		private static IEnumerable<TableContentIdentification> BuildScoreColumns() {
			// Array to hold column ID descriptors.
			List<TableContentIdentification> retVal = new List<TableContentIdentification>();

			// Loop over each bin.
			for (int i = 0; i < m_numBins; i++) {
				// The same header text is used for both arguments of the column descriptor, so
				// each bin column's identity and caption are identical.
				string columnHeader = GetColumnHeaderForBin(i);
				TableContentIdentification id = new TableContentIdentification(columnHeader, columnHeader);
				// The index label is zero-based while the header is one-based, so bin 0 gets the
				// header "Score Bin 1" and the label "Bin0".
				id.SetIndexLabel(GetPropertyNameForBin(i));
				retVal.Add(id);
			}

			// The list always holds exactly m_numBins entries, one per bin, in ascending bin
			// order.
			return retVal;
		}

		/// <summary>
		/// Build a column ID for the threshold column.
		/// </summary>
		/// <returns>Column ID for the threshold column.</returns>
		private static IEnumerable<TableContentIdentification> BuildThresholdColumns() {
			// There is a single bin-size column, labelled "BinSize" to match the BinSize property
			// name.
			TableContentIdentification id = new TableContentIdentification("Bin Size", "Bin Size");
			id.SetIndexLabel("BinSize");
			return new List<TableContentIdentification> { id };
		}

		/// <summary>
		/// Generate a column header for the specified bin index.
		/// </summary>
		/// <param name="index">Index of the bin.</param>
		/// <returns>Column header for the bin.</returns>
		private static string GetColumnHeaderForBin(int index) {
			// Headers are shown one-based, for example index 0 gives "Score Bin 1" and index 49
			// gives "Score Bin 50".
			return string.Format("{0} Bin {1}", Title, index + 1);
		}

		/// <summary>
		/// Generate the binding property name for specified bin index.
		/// </summary>
		/// <param name="index">Index of the bin.</param>
		/// <returns>Property name for the bin.</returns>
		private static string GetPropertyNameForBin(int index) {
			// Labels match the BinN property names, so changing Title, which is a public mutable
			// static, changes every header but no generated label.
			return string.Format("Bin{0}", index);
		}
	}
}
