using Lego.Data;
using Dralaren.Acquisition;

namespace Lego.Acquisition
{
	public partial class OverviewFlowCellAcquirer
	{
		/// <summary>Flow-cell overview binned by 2, RGB overview by 10, darkfield offset from the configured step.</summary>
		public OverviewFlowCellAcquirer(ILegoSlideScanner scanner, double coverslipThicknessMicrons, StageRegionType sampleRegionType, StageRegionType labelRegionType, int slot)
			: this(scanner, coverslipThicknessMicrons, sampleRegionType, labelRegionType, slot, 2, 10, ConfigHelper.OverviewFlowCellStepMicrons)
		{
		}
	}
}
