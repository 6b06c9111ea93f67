/*
 * Task item that resolves where a snapshot is written: the override if one is set, otherwise a
 * path that depends on the task type.
 */
namespace Scanner.Data
{
	public class SnapshotTaskItem : TaskItemBase
	{
		public string SnapToPath
		{
			get
			{
				// Assigning null or empty clears the override.
				if (!string.IsNullOrEmpty(this.m_snapToPathOverride))
				{
					return this.m_snapToPathOverride;
				}
				if (base.Task == TaskType.AcquireMsiRegionsOnly)
				{
					return TaskUtilities.GetMsiSnapshotPath(this);
				}
				return TaskUtilities.GetScanPath(this);
			}
			set
			{
				this.m_snapToPathOverride = value;
			}
		}

		public override void Dispose()
		{
		}

		private string m_snapToPathOverride;
	}
}
