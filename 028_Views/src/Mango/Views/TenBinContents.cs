/*
 * Supplies one row of a ten-bin histogram score table. Bin0 to Bin9 fetch score strings by bin
 * index and BinSize fetches the first threshold, all through the base class. GetColumns builds the
 * column list in a fixed order, and each score or threshold column carries an index label that
 * names the property supplying its value.
 */
using System.Collections.Generic;
using Mango.Data;

namespace Mango.Views
{
	internal class TenBinContents : SingleCompartmentScoreContents
	{
		public TenBinContents(SharedRowData data, ScoreViewSettings settings) : base(data, settings) { }

		/// <summary>
		/// Must match the number of BinN properties below, because BuildScoreColumns makes one
		/// column for each index from 0 to this value minus 1.
		/// </summary>
		private const int m_numBins = 10;
		public static string Title = "Histogram";

		protected override bool SettingsValid
		{
			// Rows count as valid only when the settings exist and select the TenBin histogram.
			get { return Settings != null && Settings.ScoreType == ScoreViewSettings.Histograms.TenBin; }
		}
		#region Public Instance Properties
		public string Bin0 { get { return GetScoreStringAt( 0 ); } }
		public string Bin1 { get { return GetScoreStringAt( 1 ); } }
		public string Bin2 { get { return GetScoreStringAt( 2 ); } }
		public string Bin3 { get { return GetScoreStringAt( 3 ); } }
		public string Bin4 { get { return GetScoreStringAt( 4 ); } }
		public string Bin5 { get { return GetScoreStringAt( 5 ); } }
		public string Bin6 { get { return GetScoreStringAt( 6 ); } }
		public string Bin7 { get { return GetScoreStringAt( 7 ); } }
		public string Bin8 { get { return GetScoreStringAt( 8 ); } }
		public string Bin9 { get { return GetScoreStringAt( 9 ); } }
		/// <summary>
		/// Displayed under the "Cuts" column added by BuildThresholdColumns.
		/// </summary>
		public string BinSize { get { return GetThresholdString( 0 ); } }
		#endregion

		#region Static Methods
		/// <summary>
		/// The order of these AddRange calls sets the left-to-right order of the table columns.
		/// </summary>
		public static IEnumerable<TableContentIdentification> GetColumns( SharedRowData sharedData )
		{
			List<TableContentIdentification> columns = new List<TableContentIdentification>();
			columns.AddRange( SingleCompartmentScoreContents.BuildScoringInformationColumnInfo( sharedData ) );
			columns.AddRange( BuildScoreColumns() );
			columns.AddRange( SingleCompartmentScoreContents.BuildGeneralColumnInfo( sharedData ) );
			columns.AddRange( BuildThresholdColumns() );
			columns.AddRange( BuildSlideInfoColumns() );
			columns.AddRange( BuildAnnotationIDColumn( sharedData ) );
			columns.AddRange( BuildTMAColumns() );
			
			return columns;
		}

		private static IEnumerable<TableContentIdentification> BuildScoreColumns()
		{
			List<TableContentIdentification> ret = new List<TableContentIdentification>();
			for( int i=0; i<m_numBins; i++ )
			{
				// For i = 0 the header is "> Histogram 1" and the label is "Bin0", so the header
				// numbers run one ahead of the property names.
				string headerText = GetColumnHeaderForBin( i );
				var tci = new TableContentIdentification( headerText, headerText );
				tci.SetIndexLabel( GetPropertyNameForBin( i ) );
				ret.Add( tci );
			}
			return ret;
		}

		private static IEnumerable<TableContentIdentification> BuildThresholdColumns()
		{
			// The header text is fixed, and the index label ties this column to the BinSize
			// property.
			TableContentIdentification threshold = new TableContentIdentification( "Cuts", "Cuts" );
			threshold.SetIndexLabel( "BinSize" );
			return new List<TableContentIdentification>()
				{
					threshold
				};
		}
		#endregion

		private static string GetColumnHeaderForBin( int index )
		{
			// Title is a static field that can be reassigned, and doing so changes every header;
			// index 9 gives "> Histogram 10".
			return string.Format( "> {0} {1}", Title, index + 1 );
		}

		private static string GetPropertyNameForBin( int index )
		{
			// Index labels count from zero and name the BinN properties, e.g. index 3 gives "Bin3".
			return string.Format( "Bin{0}", index );
		}
	}
}
