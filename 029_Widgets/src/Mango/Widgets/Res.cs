namespace Mango.Widgets
{
	/// <summary>Texts of the selection strategy widget.</summary>
	internal static class Res
	{
		public static string GridSize20x { get { return "20x"; } }
		public static string GridSize21x { get { return "21x"; } }
		public static string GridSize30x { get { return "30x"; } }
		public static string GridSize31x { get { return "31x"; } }
		public static string GridSize32x { get { return "32x"; } }
		public static string ExBadStrategyType { get { return "Unknown selection strategy type."; } }
		public static string ExUnexpectedSelectionMethod { get { return "No selection method is chosen."; } }
	}
}
