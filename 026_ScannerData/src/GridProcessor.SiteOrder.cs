using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Data
{
	public abstract partial class GridProcessor
	{
		/// <summary>How a list of site arrays is laid out: one array per row or per column.</summary>
		public enum SiteOrder
		{
			Rows,
			Columns
		}

		/// <summary>
		/// Checks that sites are laid out in the given order: in row order each array holds one row
		/// (one Y, X rising) and the rows rise in Y; in column order each array holds one column
		/// (one X, Y rising) and the columns rise in X. Throws ArgumentException otherwise.
		/// </summary>
		internal static void ValidateSites(List<ImageSite[]> sites, SiteOrder order)
		{
			Func<ImageSite, double> along = order == SiteOrder.Rows ? s => s.Location.X : s => s.Location.Y;
			Func<ImageSite, double> across = order == SiteOrder.Rows ? s => s.Location.Y : s => s.Location.X;

			for (int i = 0; i < sites.Count; i++)
			{
				var line = sites[i];
				for (int j = 1; j < line.Length; j++)
				{
					if (across(line[j]) != across(line[0]) || along(line[j]) <= along(line[j - 1]))
						throw new ArgumentException(string.Format("Sites are not in {0} order at {1}, {2}.", order, i, j));
				}
				if (i > 0 && line.Length > 0 && sites[i - 1].Length > 0 && across(line[0]) <= across(sites[i - 1][0]))
					throw new ArgumentException(string.Format("Sites are not in {0} order at {1}.", order, i));
			}
		}

		/// <summary>
		/// Puts rows of sites in row order: each row by rising X, the rows by rising Y.
		/// </summary>
		protected static void SortImageSiteRows(List<ImageSite[]> imageSites)
		{
			foreach (var row in imageSites)
				Array.Sort(row, (a, b) => a.Location.X.CompareTo(b.Location.X));
			imageSites.Sort((a, b) => (a.Length == 0 ? 0 : a[0].Location.Y).CompareTo(b.Length == 0 ? 0 : b[0].Location.Y));
		}
	}
}
