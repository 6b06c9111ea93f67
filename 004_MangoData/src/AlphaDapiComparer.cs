/*
 * Two string comparers for ordering names. AlphaDapiComparer puts names containing "dapi" first.
 * AlphaDapiAFComparer also puts names containing "af" or "autofluorescence" last. Within each
 * group, string.Compare orders the names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mango.Data
{
	public class AlphaDapiAFComparer : IComparer<string>
	{
		static Regex m_TriVersion = new Regex("^.*(af|autofluorescence).*$");
		public int Compare(string a, string b)
		{
			if (m_TriVersion.IsMatch(a.ToLowerInvariant()))
			{
				if (m_TriVersion.IsMatch(b.ToLowerInvariant()))
					return string.Compare(a, b);
				else
					return 1;
			}
			if (m_TriVersion.IsMatch(b.ToLowerInvariant()))
				return -1;
			// Neither name matches the pattern here, so the dapi rule decides. For example, AF,
			// FITC, DAPI sorts as DAPI, FITC, AF.
			return AlphaDapiComparer.CompareImpl(a, b);
		}
	}
	public class AlphaDapiComparer : IComparer<string>
    {
		#region IComparer<string> Members

		public int Compare(string a, string b)
		{
			return CompareImpl(a, b);
		}

		internal static int CompareImpl(string a, string b)
		{
			if (a.ToLowerInvariant().Contains("dapi"))
			{
				if (b.ToLowerInvariant().Contains("dapi"))
					return string.Compare(a, b);
				else
					return -1;
			}
			if (b.ToLowerInvariant().Contains("dapi"))
				return 1;
			return string.Compare(a, b);
		}

		#endregion
	}
}
