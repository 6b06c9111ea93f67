namespace Dralaren.Acquisition
{
	public partial class StageRegionWithOrigin
	{
		// Names of the fields in the saved stage file.
		private const string V3_40 = "Version";
		private const string RegionStageOriginSN = "RegionStageOrigin";
		private const string UserLimitsSN = "UserLimits";
		private const string TypeSN = "Type";
		private const string SerializedName = "StageRegionWithOrigin";
	}
}
