namespace Mango.Views
{
	public partial class TableViewSettings
	{
		/// <summary>
		/// Used by the serializer, which then reads the shared settings.
		/// </summary>
		private TableViewSettings()
			: this( new SharedViewSettings() )
		{
		}

		public TableViewSettings( SharedViewSettings sharedSettings )
			: base( AreEqual, (StatisticsTableType)( -1 ), sharedSettings )
		{
		}

		private static bool AreEqual( StatisticsTableType left, StatisticsTableType right )
		{
			return left == right;
		}
	}
}
