namespace Mango.Data
{
	public static partial class NameHelpers
	{
		/// <summary>Name the brightfield excitation filter had in older files.</summary>
		public const string OldBrightName = "Bright Field";

		/// <summary>Name the brightfield excitation band has now.</summary>
		public const string NewBrightName = "Brightfield";
	}
}
